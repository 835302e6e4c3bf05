/*
 * Builds a request that reads or writes one slot of a table, addressed by a one-byte position.
 * WriteDataToTable or ReadFromTable sets the direction and the position before GetNextDataBlock
 * runs. A write carries a zero-padded 32- or 512-byte payload, made from text or a Guid with the
 * dashes removed.
 */
using System;

namespace MelteLor.Calls
{
	public class CloudDataCallObject : CallObject
	{
		/// <summary>
		/// True for a write. It is sent as byte 13: 1 for a write, 0 for a read.
		/// </summary>
		private bool readWrite = false;

		private byte[] dataToWrite = new byte[32];

		public int tablePosition = 0;

		public override byte Header_1 { get; set; }

		public override byte Header_0 { get; set; } = 211;

		public CloudDataCallObject()
			: base()
		{
		}

		public void WriteDataToTable(int tablePosition, string data)
		{
			this.readWrite = true;
			this.tablePosition = tablePosition;
			this.ConvertFromStringToDataToWrite(data.Replace("-", ""));
		}

		public void WriteDataToTable(int tablePosition, Guid guid)
		{
			this.readWrite = true;
			this.tablePosition = tablePosition;
			this.ConvertFromStringToDataToWrite(guid.ToString().Replace("-", ""));
		}

		public void ReadFromTable(int tablePosition)
		{
			this.readWrite = false;
			this.tablePosition = tablePosition;
		}

		private void ConvertFromStringToDataToWrite(string data)
		{
			byte[] dataToConvert = CallObject.ExtractC_StringByteArrayFromString(data);
			// Payloads above 512 bytes are rejected. Up to 32 bytes get a 32-byte block, and 33 to
			// 512 bytes get a 512-byte block, with the tail filled with zeros. Example: 40 bytes
			// go into a 512-byte block followed by 472 zero bytes.
			if (dataToConvert.Length > 512)
			{
				throw new Exception("Dado maior que a capacidade de envio");
			}
			if (dataToConvert.Length <= 32)
			{
				this.dataToWrite = new byte[32];
			}
			else
			{
				this.dataToWrite = new byte[512];
			}
			for (int i = 0; i < this.dataToWrite.Length; i++)
			{
				if (i < dataToConvert.Length)
				{
					this.dataToWrite[i] = dataToConvert[i];
				}
				else
				{
					this.dataToWrite[i] = 0;
				}
			}
		}

		public override byte[] GetNextDataBlock()
		{
			if (this.readWrite)
			{
				// A write is 14 bytes of header and parameters plus the payload, so 46 or 526
				// bytes. A read uses 46 bytes, and everything after offset 13 stays zero.
				this.dataBuffer = new byte[14 + this.dataToWrite.Length];
			}
			else
			{
				this.dataBuffer = new byte[46];
			}
			int i = 0;
			while (i < CallObject.DEFAULT_HEADER.Length)
			{
				this.dataBuffer[i] = CallObject.DEFAULT_HEADER[i];
				i++;
			}
			this.dataBuffer[i++] = this.Header_0;
			this.dataBuffer[i++] = this.Header_1;
			this.dataBuffer[i++] = 0;
			this.dataBuffer[i++] = (byte)(this.readWrite ? 1 : 0);
			// Only the low byte is sent, so position 256 goes out as 0.
			this.dataBuffer[i++] = (byte)this.tablePosition;
			if (this.readWrite)
			{
				for (int b = 0; b < this.dataToWrite.Length; b++)
				{
					this.dataBuffer[i++] = this.dataToWrite[b];
				}
			}
			return this.dataBuffer;
		}
	}
}
