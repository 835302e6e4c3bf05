/*
 * Builds a 15-byte request that prepares a project download starting at a block address. Addr
 * defaults to 0. The blockId constructor sets Addr after the parameterless constructor has set the
 * retrigger fields.
 */
using System;

namespace MelteLor.Calls
{
	public class PrepareDownloadProjectFromProcessorCallObject : CallObject
	{
		private static int GP_PACKAGE = 10;

		private static int GP_DOWNLOAD = 3;

		private int addr = 0;

		public override byte Header_0 { get; set; } = 10;

		public override byte Header_1 { get; set; } = 3;

		public PrepareDownloadProjectFromProcessorCallObject()
			: base()
		{
			this.RetriggerableCall = false;
			this.RetriggerableDelayMillis = 500L;
			this.RetriggerableCountDownMillis = 0L;
		}

		public PrepareDownloadProjectFromProcessorCallObject(int blockId)
			: this()
		{
			this.Addr = blockId;
		}

		public int Addr
		{
			get
			{
				return this.addr;
			}
			set
			{
				this.addr = value;
			}
		}

		public override byte[] GetNextDataBlock()
		{
			int i = 0;
			this.dataBuffer = new byte[15];
			// A negative Addr throws before any header byte is written.
			if (this.Addr < 0)
			{
				throw new Exception("Endereço para leitura de memória flash não informado!: DownloadProjectFromProcessorCallObject");
			}
			for (i = 0; i < CallObject.DEFAULT_HEADER.Length; ++i)
			{
				this.dataBuffer[i] = CallObject.DEFAULT_HEADER[i];
			}
			// The command bytes come from the static GP_ constants (10 and 3), not from Header_0
			// or Header_1.
			this.dataBuffer[i++] = (byte)PrepareDownloadProjectFromProcessorCallObject.GP_PACKAGE;
			this.dataBuffer[i++] = (byte)PrepareDownloadProjectFromProcessorCallObject.GP_DOWNLOAD;
			this.dataBuffer[i++] = 0;
			// Writes a literal 2, then Addr as 16 bits, low byte first; for example, block 300
			// goes out as 0x2C, 0x01.
			this.dataBuffer[i++] = 2;
			this.dataBuffer[i++] = (byte)this.addr;
			this.dataBuffer[i++] = (byte)(this.addr >> 8);
			return this.dataBuffer;
		}
	}
}
