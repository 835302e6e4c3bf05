/*
 * Builds the query sent to the bootloader, with the command byte 0x01 followed by its CRC, framed
 * and escaped. It sets defaults of 10 retries and a 250 timeout.
 */
using BootloaderLibrary.Manager;
using BootloaderLibrary.Network.Response;

namespace BootloaderLibrary.Network.Message
{
    public class UDPMessageQueryBootInfo : UDPMessage
    {
        private int mMaxRetries = 10;
        private int mTimeout = 250;

        public override int MaxRetries { get => mMaxRetries; set => mMaxRetries = value; }
        public override int Timeout { get => mTimeout; set => mTimeout = value; }

        public UDPMessageQueryBootInfo() : base()
        {
        }

        public override byte[] GetNextDataBlock()
        {
            byte[] command = new byte[1];
            dataBuffer = new byte[3];

            command[0] = 0x01;

            ushort crc = CRCCalculator.CalculateCRC(command);
            dataBuffer[0] = command[0];
            dataBuffer[1] = (byte)crc;
            dataBuffer[2] = (byte)(crc >> 8);

            dataBuffer = InsertSOH_EOT_DLE_ByteOnPackage(dataBuffer);

            return dataBuffer;
        }
    }
}
