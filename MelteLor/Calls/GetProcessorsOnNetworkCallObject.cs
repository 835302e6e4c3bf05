/*
 * Builds the 13-byte processor discovery request: the header, then 3 and three zeros. These bytes
 * are literals, so Header_0 and Header_1 have no effect on it. The constructor clears
 * timeoutEnable on the base.
 */
namespace MelteLor.Calls
{
	public class GetProcessorsOnNetworkCallObject : CallObject
	{
		public override byte Header_1 { get; set; }

		public override byte Header_0 { get; set; } = 3;

		public GetProcessorsOnNetworkCallObject()
			: base()
		{
			this.timeoutEnable = false;
		}

		public override byte[] GetNextDataBlock()
		{
			int i = 0;
			this.dataBuffer = new byte[13];
			for (i = 0; i < CallObject.DEFAULT_HEADER.Length; ++i)
			{
				this.dataBuffer[i] = CallObject.DEFAULT_HEADER[i];
			}
			this.dataBuffer[i++] = 3;
			this.dataBuffer[i++] = 0;
			this.dataBuffer[i++] = 0;
			this.dataBuffer[i++] = 0;
			return this.dataBuffer;
		}
	}
}
