/*
 * Builds the verify packet. It asks the bootloader to check a flash region against a known CRC.
 * The region's start address, length and file CRC are set through the properties before
 * GetNextDataBlock runs.
 */
using BootloaderLibrary.Manager;
using BootloaderLibrary.Network.Response;

namespace BootloaderLibrary.Network.Message
{
    public class UDPMessageBootVerifyFlash : UDPMessage
    {
        private int mMaxRetries = 3;

        public override int MaxRetries { get => mMaxRetries; set => mMaxRetries = value; }

        public UDPMessageBootVerifyFlash() : base()
        {
        }

        private uint fileStartAddress;
        public uint FileStartAddress { get => fileStartAddress; set => fileStartAddress = value; }
        private uint fileLenght;
        public uint FileLenght { get => fileLenght; set => fileLenght = value; }
        private ushort fileCRC;
        public ushort FileCRC { get => fileCRC; set => fileCRC = value; }


        /// <summary>
        /// The 11-byte command is 0x04, then the address as 4 bytes, the length as 4 bytes and the
        /// file CRC as 2 bytes, all little-endian. For example, an address of 0x00001000 becomes 00
        /// 10 00 00. The CRC of those 11 bytes is then appended to make 13 bytes before framing.
        /// </summary>
        public override byte[] GetNextDataBlock()
        {
            byte[] command = new byte[11];
            dataBuffer = new byte[13];

            command[0] = 0x04;
            command[1] = (byte)(FileStartAddress);
            command[2] = (byte)(FileStartAddress >> 8);
            command[3] = (byte)(FileStartAddress >> 16);
            command[4] = (byte)(FileStartAddress >> 24);
            command[5] = (byte)(FileLenght);
            command[6] = (byte)(FileLenght >> 8);
            command[7] = (byte)(FileLenght >> 16);
            command[8] = (byte)(FileLenght >> 24);
            command[9] = (byte)(FileCRC);
            command[10] = (byte)(FileCRC >> 8);

            // This is the packet CRC over the command bytes. It is separate from FileCRC, which is
            // the expected value for the flash contents.
            ushort crc = CRCCalculator.CalculateCRC(command);
            dataBuffer[0] = command[0];
            dataBuffer[1] = command[1];
            dataBuffer[2] = command[2];
            dataBuffer[3] = command[3];
            dataBuffer[4] = command[4];
            dataBuffer[5] = command[5];
            dataBuffer[6] = command[6];
            dataBuffer[7] = command[7];
            dataBuffer[8] = command[8];
            dataBuffer[9] = command[9];
            dataBuffer[10] = command[10];
            dataBuffer[11] = (byte)crc;
            dataBuffer[12] = (byte)(crc >> 8);

            dataBuffer = InsertSOH_EOT_DLE_ByteOnPackage(dataBuffer);

            return dataBuffer;
        }
    }
}
