/*
 * Builds a 28-byte request that targets one module by its six-byte serial number, ending with a
 * flag byte taken from piscaLedsBeep. The constructor keeps the caller's array, sets
 * RetriggerableCall to false and sets retriggerableDelayMillis to 300.
 */
namespace MelteLor.Calls
{
	public class IdentifyModuleBySerialNumberCallObject : CallObject
	{
		private bool PiscaLedsBeep = false;

		public override byte Header_0 { get; set; } = 1;

		public override byte Header_1 { get; set; } = 1;

		private byte[] SerialNumber { get; set; } = new byte[6];

		public IdentifyModuleBySerialNumberCallObject(byte[] serialNumber, bool piscaLedsBeep)
			: base()
		{
			this.SerialNumber = serialNumber;
			this.PiscaLedsBeep = piscaLedsBeep;
			this.RetriggerableCall = false;
			this.retriggerableDelayMillis = 300L;
		}

		public override byte[] GetNextDataBlock()
		{
			int i = 0;
			this.dataBuffer = new byte[28];
			for (i = 0; i < CallObject.DEFAULT_HEADER.Length; ++i)
			{
				this.dataBuffer[i] = CallObject.DEFAULT_HEADER[i];
			}
			this.dataBuffer[i++] = this.Header_0;
			this.dataBuffer[i++] = this.Header_1;
			this.dataBuffer[i++] = 0;
			// Layout after the command bytes and the zero: fixed bytes 16, 125, 1, 255, 0 at
			// offsets 12–16, the serial number at 17–22, fixed bytes 4, 238, 0, 0 at 23–26, and
			// the flag at 27.
			this.dataBuffer[i++] = 16;
			this.dataBuffer[i++] = 125;
			this.dataBuffer[i++] = 1;
			this.dataBuffer[i++] = byte.MaxValue;
			this.dataBuffer[i++] = 0;
			// The serial array must have at least six bytes, and only the first six are sent.
			for (int j = 0; j < 6; j++)
			{
				this.dataBuffer[i++] = this.SerialNumber[j];
			}
			this.dataBuffer[i++] = 4;
			this.dataBuffer[i++] = 238;
			this.dataBuffer[i++] = 0;
			this.dataBuffer[i++] = 0;
			this.dataBuffer[i++] = (byte)(this.PiscaLedsBeep ? 1 : 0);
			return this.dataBuffer;
		}
	}
}
