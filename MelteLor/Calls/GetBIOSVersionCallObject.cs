/*
 * Builds the 13-byte BIOS-version query: the header, then command bytes 4 and 9, then zeros to the
 * end. The command bytes are written as literals, not taken from Header_0 or Header_1.
 */
namespace MelteLor.Calls
{
	public class GetBIOSVersionCallObject : CallObject
	{
		public override byte Header_0 { get; set; } = 4;

		public override byte Header_1 { get; set; } = 9;

		public GetBIOSVersionCallObject()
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
			this.dataBuffer[i++] = 4;
			this.dataBuffer[i++] = 9;
			this.dataBuffer[i++] = 0;
			return this.dataBuffer;
		}
	}
}
