/*
 * Builds a fixed 13-byte packet from DEFAULT_HEADER followed by 0x02, 0x01, 0x00, 0xFF. It has no
 * CRC or SOH/EOT framing. It sets defaults of 10 retries and a 250 timeout.
 */
using BootloaderLibrary.Network.Response;

namespace BootloaderLibrary.Network.Message
{
    public class UDPMessageRebootSmarthub : UDPMessage
    {
        private int mMaxRetries = 10;
        private int mTimeout = 250;

        public override int MaxRetries { get => mMaxRetries; set => mMaxRetries = value; }
        public override int Timeout { get => mTimeout; set => mTimeout = value; }

        public UDPMessageRebootSmarthub() : base()
        {
        }

        public override byte[] GetNextDataBlock()
        {
            dataBuffer = new byte[13];
            
            int n = 0;
            for (; n < DEFAULT_HEADER.Length; n++)
            {
                dataBuffer[n] = DEFAULT_HEADER[n];
            }

            dataBuffer[n++] = 0x02;
            dataBuffer[n++] = 0x01;
            dataBuffer[n++] = 0x00;
            dataBuffer[n++] = 0xFF;

            return dataBuffer;
        }
    }
}
