/*
 * Builds a 14-byte query for the learnable lights in a group. It writes the header, command bytes
 * 205 and 1 and a zero, then the group id and the read position, each cut to one byte.
 */
namespace MelteLor.Calls
{
	public class GetLearnableLightsCallObject : CallObject
	{
		private int IdGrupo { get; set; }

		private int ReadPosition { get; set; }

		public override byte Header_0 { get; set; } = 205;

		public override byte Header_1 { get; set; } = 1;

		public GetLearnableLightsCallObject(int idGrupo)
			: base()
		{
			this.IdGrupo = idGrupo;
		}

		public GetLearnableLightsCallObject(int idGrupo, int readPosition)
			: base()
		{
			this.IdGrupo = idGrupo;
			// The one-argument constructor leaves ReadPosition at 0.
			this.ReadPosition = readPosition;
		}

		public override byte[] GetNextDataBlock()
		{
			int i = 0;
			this.dataBuffer = new byte[14];
			for (i = 0; i < CallObject.DEFAULT_HEADER.Length; ++i)
			{
				this.dataBuffer[i] = CallObject.DEFAULT_HEADER[i];
			}
			this.dataBuffer[i++] = 205;
			this.dataBuffer[i++] = 1;
			this.dataBuffer[i++] = 0;
			this.dataBuffer[i++] = (byte)this.IdGrupo;
			this.dataBuffer[i++] = (byte)this.ReadPosition;
			return this.dataBuffer;
		}
	}
}
