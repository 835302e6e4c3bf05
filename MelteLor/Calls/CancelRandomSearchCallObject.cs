/*
 * Builds the 13-byte cancel-random-search request: CallObject.DEFAULT_HEADER, command byte 207,
 * Header_1 (0 unless set), then a zero. The final byte is not written and stays zero from
 * allocation.
 */
namespace MelteLor.Calls
{
	public class CancelRandomSearchCallObject : CallObject
	{
		public override byte Header_1 { get; set; }

		public override byte Header_0 { get; set; } = 207;

		public CancelRandomSearchCallObject()
			: base()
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
