/*
 * Builds a one-command bootloader packet whose byte is READ_CRC (7). It appends the CRC low and
 * high bytes and then frames and escapes the result.
 */
using BootloaderLibrary.Manager;
using BootloaderLibrary.Network.Response;

namespace BootloaderLibrary.Network.Message
{
    public class UDPMessageBootReadDeviceModel : UDPMessage
    {
        private int mMaxRetries = 3;

        public override int MaxRetries { get => mMaxRetries; set => mMaxRetries = value; }

        public UDPMessageBootReadDeviceModel() : base()
        {
        }

        public override byte[] GetNextDataBlock()
        {
            byte[] command = new byte[1];
            dataBuffer = new byte[3];

            command[0] = (byte)UDPMessageTypeEnum.READ_CRC;

            ushort crc = CRCCalculator.CalculateCRC(command);
            dataBuffer[0] = command[0];
            dataBuffer[1] = (byte)crc;
            dataBuffer[2] = (byte)(crc >> 8);

            dataBuffer = InsertSOH_EOT_DLE_ByteOnPackage(dataBuffer);

            return dataBuffer;
        }
    }
}
