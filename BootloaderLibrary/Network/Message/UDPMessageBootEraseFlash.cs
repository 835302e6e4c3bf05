/*
 * Builds the erase-flash packet. It sends the command byte 0x02 followed by its 16-bit CRC, low
 * byte first, and then frames and escapes the three bytes with SOH, DLE and EOT.
 */
using BootloaderLibrary.Manager;
using BootloaderLibrary.Network.Response;
using System;

namespace BootloaderLibrary.Network.Message
{
    public class UDPMessageBootEraseFlash : UDPMessage
    {
        private int mMaxRetries = 3;

        public override int MaxRetries { get => mMaxRetries; set => mMaxRetries = value; }

        public UDPMessageBootEraseFlash() : base()
        {
        }

        public override byte[] GetNextDataBlock()
        {
            byte[] command = new byte[1];
            dataBuffer = new byte[3];

            command[0] = 0x02;

            // The CRC covers only the command byte. The low byte goes first, then the high byte.
            ushort crc = CRCCalculator.CalculateCRC(command);
            dataBuffer[0] = command[0];
            dataBuffer[1] = (byte)crc;
            dataBuffer[2] = (byte)(crc >> 8);

            dataBuffer = InsertSOH_EOT_DLE_ByteOnPackage(dataBuffer);

            Console.WriteLine("Direct Erase Flash Debug");

            return dataBuffer;
        }
    }
}
