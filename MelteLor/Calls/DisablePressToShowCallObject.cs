/*
 * Builds the 13-byte disable-press-to-show request: CallObject.DEFAULT_HEADER, command bytes 207
 * and 4, then a zero. The final byte stays zero from allocation.
 */
namespace MelteLor.Calls
{
	public class DisablePressToShowCallObject : CallObject
	{
		public override byte Header_0 { get; set; } = 207;

		public override byte Header_1 { get; set; } = 4;

		public DisablePressToShowCallObject()
		{
		}

		public override byte[] GetNextDataBlock()
		{
			int i = 0;
			this.dataBuffer = new byte[13];
			for (i = 0; i < CallObject.DEFAULT_HEADER.Length; ++i)
			{
				this.dataBuffer[i] = CallObject.DEFAULT_HEADER[i];
			}
			this.dataBuffer[i++] = this.Header_0;
			this.dataBuffer[i++] = this.Header_1;
			this.dataBuffer[i++] = 0;
			return this.dataBuffer;
		}
	}
}
