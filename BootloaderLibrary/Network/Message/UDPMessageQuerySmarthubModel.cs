/*
 * Builds a fixed 13-byte query: DEFAULT_HEADER followed by 0x03, 0x00, 0x00, 0x00. It is not
 * framed or CRC-protected, unlike the bootloader packets.
 */
using BootloaderLibrary.Network.Response;

namespace BootloaderLibrary.Network.Message
{
    public class UDPMessageQuerySmarthubModel : UDPMessage
    {
        public UDPMessageQuerySmarthubModel() : base()
        {
        }

        public override byte[] GetNextDataBlock()
        {
            // 13 = 9 header bytes + 4 command bytes.
            dataBuffer = new byte[13];
            
            int n = 0;
            for (; n < DEFAULT_HEADER.Length; n++)
            {
                dataBuffer[n] = DEFAULT_HEADER[n];
            }

            dataBuffer[n++] = 0x03;
            dataBuffer[n++] = 0x00;
            dataBuffer[n++] = 0x00;
            dataBuffer[n++] = 0x00;

            return dataBuffer;
        }
    }
}
