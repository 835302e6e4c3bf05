/*
 * Builds the 15-byte restart-network request: the header, command bytes 1 and 7, a zero, then the
 * fixed parameter bytes 1, 3, 0. The constructor clears TimeoutEnable on the base.
 */
namespace MelteLor.Calls
{
	public class RestartNetworkCallObject : CallObject
	{
		public override byte Header_0 { get; set; } = 1;

		public override byte Header_1 { get; set; } = 7;

		public RestartNetworkCallObject()
			: base()
		{
			this.TimeoutEnable = false;
		}

		public override byte[] GetNextDataBlock()
		{
			int i = 0;
			this.dataBuffer = new byte[15];
			for (i = 0; i < CallObject.DEFAULT_HEADER.Length; ++i)
			{
				this.dataBuffer[i] = CallObject.DEFAULT_HEADER[i];
			}
			this.dataBuffer[i++] = this.Header_0;
			this.dataBuffer[i++] = this.Header_1;
			this.dataBuffer[i++] = 0;
			this.dataBuffer[i++] = 1;
			this.dataBuffer[i++] = 3;
			this.dataBuffer[i++] = 0;
			return this.dataBuffer;
		}
	}
}
