/*
 * Streams the lines of a FirmwareFile to the bootloader as a series of packets. Each
 * GetNextDataBlock call packs up to 11 lines behind the command byte 0x03, appends the CRC low and
 * high bytes, frames the packet, and advances FilePointer. HasNextQuery keeps the caller sending
 * until FilePointer passes the last line. Progress, when set, is reported only when the
 * whole-percent value rises.
 */
using BootloaderLibrary.File;
using BootloaderLibrary.Manager;
using BootloaderLibrary.Network.Message;
using BootloaderLibrary.Network.Response;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace BootloaderLibrary.Network.Message
{
    public class UDPMessageBootSendFirmwareData : UDPMessage
    {
        private int mMaxRetries = 3;
        private int mTimeout = 2000;
        private FirmwareFile mFile;
        /// <summary>
        /// This is the index of the next line to send. It is shared by GetNextDataBlock and
        /// HasNextQuery, so resetting it to 0 restarts the transfer.
        /// </summary>
        public int FilePointer = 0;
        /// <summary>
        /// Starts at -1 so that the first packet always reports, even at 0 percent.
        /// </summary>
        private int mPercentDone = -1;
        private IProgress<BootloaderStatus> mProgress;
        public override int MaxRetries { get => mMaxRetries; set => mMaxRetries = value; }
        public override int Timeout { get => mTimeout; set => mTimeout = value; }
        public FirmwareFile File { get => mFile; set => mFile = value; }
        public IProgress<BootloaderStatus> Progress { get => mProgress; set => mProgress = value; }

        public UDPMessageBootSendFirmwareData() : base()
        {
        }

        public override byte[] GetNextDataBlock()
        {
            byte[] command = new byte[1];
            command[0] = 0x03;

            int packedLineCount = 0;
            byte[] packedLines = new byte[0];

            while (packedLineCount <= 10 && mFile.Lines.Count > FilePointer)
            {
                packedLineCount++;
                packedLines = CombineByteArray(packedLines, mFile.Lines[FilePointer++]);
            }

            dataBuffer = CombineByteArray(command, packedLines);

            // The CRC covers the command byte and all packed line bytes, before escaping.
            ushort calcCrc = CRCCalculator.CalculateCRC(dataBuffer);
            command = new byte[2];
            command[0] = (byte)calcCrc;
            command[1] = (byte)(calcCrc >> 8);

            dataBuffer = CombineByteArray(dataBuffer, command);

            dataBuffer = InsertSOH_EOT_DLE_ByteOnPackage(dataBuffer);

            if (Progress != null)
            {
                // This uses lines sent so far, after the advance. After the first packet of 25
                // lines, 11/25 gives 44.
                int newProcentDone = (int)(((float)FilePointer / mFile.Lines.Count) * 100f);
                if (newProcentDone > mPercentDone)
                {
                    mPercentDone = newProcentDone;
                    Progress.Report(new BootloaderStatus(BootloaderStatus.BootloaderStatusEnum.TRANSFERING_FIRMWARE, String.Empty, newProcentDone));
                }
            }
            return dataBuffer;   
        }

        /// <summary>
        /// Returns true while unsent lines remain.
        /// </summary>
        public override bool HasNextQuery(ref UDPMessage message)
        {
            //Check if we have reached end of firmware file to be transfered
            if (FilePointer < mFile.Lines.Count)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
