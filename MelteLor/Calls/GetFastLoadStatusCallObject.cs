/*
 * Builds the 12-byte fast-load-status query: the header, command byte 206, Header_1 (0 unless
 * set), then a zero. The constructor sets RetriggerableCall to true and RetriggerableDelayMillis
 * to 100.
 */
namespace MelteLor.Calls
{
	public class GetFastLoadStatusCallObject : CallObject
	{
		private static int IdGrupo { get; set; }

		public override byte Header_1 { get; set; }

		public override byte Header_0 { get; set; } = 206;

		public GetFastLoadStatusCallObject()
			: base()
		{
			this.RetriggerableCall = true;
			this.RetriggerableDelayMillis = 100L;
		}

		public override byte[] GetNextDataBlock()
		{
			int i = 0;
			this.dataBuffer = new byte[12];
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
