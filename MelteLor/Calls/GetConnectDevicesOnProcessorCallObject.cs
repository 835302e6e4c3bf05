/*
 * Builds a 14-byte query for the devices connected to a processor, paged by ReadIndex. After the
 * header and command bytes 100 and 1, the index goes out as 16 bits, low byte first, followed by a
 * zero. For example, index 258 is sent as 2, 1.
 */
namespace MelteLor.Calls
{
	public class GetConnectDevicesOnProcessorCallObject : CallObject
	{
		public int ReadIndex { get; set; }

		public override byte Header_0 { get; set; } = 100;

		public override byte Header_1 { get; set; } = 1;

		public GetConnectDevicesOnProcessorCallObject()
			: base()
		{
			this.ReadIndex = 0;
		}

		public GetConnectDevicesOnProcessorCallObject(int readIndex)
			: base()
		{
			this.ReadIndex = readIndex;
		}

		public override byte[] GetNextDataBlock()
		{
			int i = 0;
			this.dataBuffer = new byte[14];
			for (i = 0; i < CallObject.DEFAULT_HEADER.Length; ++i)
			{
				this.dataBuffer[i] = CallObject.DEFAULT_HEADER[i];
			}
			this.dataBuffer[i++] = 100;
			this.dataBuffer[i++] = 1;
			this.dataBuffer[i++] = (byte)this.ReadIndex;
			this.dataBuffer[i++] = (byte)(this.ReadIndex >> 8);
			this.dataBuffer[i++] = 0;
			return this.dataBuffer;
		}
	}
}
