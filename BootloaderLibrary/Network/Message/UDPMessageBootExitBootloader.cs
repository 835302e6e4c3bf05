/*
 * Builds the packet that leaves the bootloader. Its single command byte is JUMP_TO_APP, which is
 * 5, followed by the CRC low and high bytes, and it is framed like the other bootloader packets.
 * It lowers the timeout default to 3333.
 */
using BootloaderLibrary.Manager;
using BootloaderLibrary.Network.Response;

namespace BootloaderLibrary.Network.Message
{
    public class UDPMessageBootExitBootloader : UDPMessage
    {
        private int mMaxRetries = 3;
        private int mTimeout = 3333;

        public override int MaxRetries { get => mMaxRetries; set => mMaxRetries = value; }
        public override int Timeout { get => mTimeout; set => mTimeout = value; }

        public UDPMessageBootExitBootloader() : base()
        {
        }

        public override byte[] GetNextDataBlock()
        {
            byte[] command = new byte[1];
            dataBuffer = new byte[3];

            // The byte comes from the enum position (5), not from a literal like the other
            // bootloader commands.
            command[0] = (byte)UDPMessageTypeEnum.JUMP_TO_APP;

            ushort crc = CRCCalculator.CalculateCRC(command);
            dataBuffer[0] = command[0];
            dataBuffer[1] = (byte)crc;
            dataBuffer[2] = (byte)(crc >> 8);

            dataBuffer = InsertSOH_EOT_DLE_ByteOnPackage(dataBuffer);


            return dataBuffer;
        }
    }
}
