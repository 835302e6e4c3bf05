namespace BootloaderLibrary
{
    /// <summary>
    /// The bootloader's CRC, used for its frames and for the flash verify: CRC-16/XMODEM
    /// (polynomial 0x1021, initial value 0, MSB first, no final XOR).
    /// </summary>
    public static class CRCCalculator
    {
        public static ushort CalculateCRC(byte[] data)
        {
            ushort crc = 0;

            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }

            return crc;
        }
    }
}
