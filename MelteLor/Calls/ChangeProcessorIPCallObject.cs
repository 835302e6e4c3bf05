/*
 * Builds a 44-byte request that addresses a processor by its serial-number text. The request gives
 * the processor a new IPv4 address, mask and gateway, along with its current address. The
 * constructor parses the four strings once into four-byte arrays. GetNextDataBlock writes the
 * header, the command bytes, the serial text from offset 12 and the sixteen address bytes from
 * offset 28.
 */
using System.Net;
using System.Text;

namespace MelteLor.Calls
{
	public class ChangeProcessorIPCallObject : CallObject
	{
		private string SerialNumber { get; set; }

		public override byte Header_0 { get; set; } = 3;

		public override byte Header_1 { get; set; } = 123;

		private byte[] CurrentIP { get; set; } = new byte[4];

		private byte[] NewIP { get; set; } = new byte[4];

		private byte[] NewIPMask { get; set; } = new byte[4];

		private byte[] NewGateway { get; set; } = new byte[4];

		public ChangeProcessorIPCallObject(string serialNumber, string currentIP, string newIP, string newIPMask, string newGateway)
		{
			this.SerialNumber = serialNumber;
			IPAddress currentIp;
			// On a parse failure the out value is null, so the array keeps its zero default and is
			// sent as 0.0.0.0.
			IPAddress.TryParse(currentIP, out currentIp);
			if (currentIp != null)
			{
				this.CurrentIP[0] = currentIp.GetAddressBytes()[0];
				this.CurrentIP[1] = currentIp.GetAddressBytes()[1];
				this.CurrentIP[2] = currentIp.GetAddressBytes()[2];
				this.CurrentIP[3] = currentIp.GetAddressBytes()[3];
			}
			IPAddress ip;
			IPAddress.TryParse(newIP, out ip);
			if (ip != null)
			{
				this.NewIP[0] = ip.GetAddressBytes()[0];
				this.NewIP[1] = ip.GetAddressBytes()[1];
				this.NewIP[2] = ip.GetAddressBytes()[2];
				this.NewIP[3] = ip.GetAddressBytes()[3];
			}
			IPAddress ipMask;
			IPAddress.TryParse(newIPMask, out ipMask);
			if (ipMask != null)
			{
				this.NewIPMask[0] = ipMask.GetAddressBytes()[0];
				this.NewIPMask[1] = ipMask.GetAddressBytes()[1];
				this.NewIPMask[2] = ipMask.GetAddressBytes()[2];
				this.NewIPMask[3] = ipMask.GetAddressBytes()[3];
			}
			IPAddress gw;
			IPAddress.TryParse(newGateway, out gw);
			if (gw != null)
			{
				this.NewGateway[0] = gw.GetAddressBytes()[0];
				this.NewGateway[1] = gw.GetAddressBytes()[1];
				this.NewGateway[2] = gw.GetAddressBytes()[2];
				this.NewGateway[3] = gw.GetAddressBytes()[3];
			}
		}

		public override byte[] GetNextDataBlock()
		{
			int i = 0;
			this.dataBuffer = new byte[44];
			while (i < CallObject.DEFAULT_HEADER.Length)
			{
				this.dataBuffer[i] = CallObject.DEFAULT_HEADER[i];
				i++;
			}
			// Writes 3 and 123 as literals instead of Header_0 and Header_1, so changing those
			// properties does not change this packet.
			this.dataBuffer[i++] = 3;
			this.dataBuffer[i++] = 123;
			this.dataBuffer[i++] = 0;
			// The serial text is written as ASCII starting at offset 12. Offsets 12–27 give it 16
			// bytes, and shorter text leaves the rest zero.
			byte[] _sn = ASCIIEncoding.ASCII.GetBytes(this.SerialNumber);
			for (int j = 0; j < _sn.Length; j++)
			{
				this.dataBuffer[i++] = _sn[j];
			}
			// Jumps to the fixed address area whatever the serial length. The current IP goes at
			// 28–31, the new IP at 32–35, the mask at 36–39 and the gateway at 40–43.
			i = 28;
			this.dataBuffer[i++] = this.CurrentIP[0];
			this.dataBuffer[i++] = this.CurrentIP[1];
			this.dataBuffer[i++] = this.CurrentIP[2];
			this.dataBuffer[i++] = this.CurrentIP[3];
			this.dataBuffer[i++] = this.NewIP[0];
			this.dataBuffer[i++] = this.NewIP[1];
			this.dataBuffer[i++] = this.NewIP[2];
			this.dataBuffer[i++] = this.NewIP[3];
			this.dataBuffer[i++] = this.NewIPMask[0];
			this.dataBuffer[i++] = this.NewIPMask[1];
			this.dataBuffer[i++] = this.NewIPMask[2];
			this.dataBuffer[i++] = this.NewIPMask[3];
			this.dataBuffer[i++] = this.NewGateway[0];
			this.dataBuffer[i++] = this.NewGateway[1];
			this.dataBuffer[i++] = this.NewGateway[2];
			this.dataBuffer[i++] = this.NewGateway[3];
			return this.dataBuffer;
		}
	}
}
