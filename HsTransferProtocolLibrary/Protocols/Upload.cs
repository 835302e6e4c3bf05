using System.Net;
using System.Net.Sockets;

namespace HsTransferProtocolLibrary.Protocols
{
    /// <summary>
    /// The upload half of the transfer protocol. A subclass fills TxDataBlock one 4096-byte block at
    /// a time, sends it in chunks with SendSmartData, asks the processor to confirm it with
    /// SendCommand(1, block) and ends the upload with SendCommand(4, block).
    /// Every packet goes to port 2006 as the 9-byte header, 10, 0 for a chunk or 1 for a command, 0
    /// and the data type. A chunk goes on with the block, offset and length (low byte first) and its
    /// bytes; a command with the command byte and the block (low byte first). The processor answers
    /// with the packet's first 11 bytes and a status byte at offset 12: 1 for done, 0 for a block
    /// that arrived incomplete.
    /// </summary>
    public abstract class Upload
    {
        public enum SendDataType
        {
            SMARTHUB = 0
        }

        private const int PORT = 2006;
        private const int ANSWER_TIMEOUT_MILLIS = 1000;
        private const int MAX_RESENDS = 3;
        private const int CHUNK_PACKET = 0;
        private const int COMMAND_PACKET = 1;
        private const int CONFIRM_BLOCK_COMMAND = 1;

        // Smarthub UDP Header: H S N _ S - U D P
        private static readonly byte[] DEFAULT_HEADER = { 0x48, 0x53, 0x4E, 0x5F, 0x53, 0x2d, 0x55, 0x44, 0x50 };

        private UdpClient udpSocket;
        private IPEndPoint endPoint;
        /// <summary>
        /// The file that confirmed blocks are appended to, or null when they are not written.
        /// </summary>
        private string imageFile;
        private byte[] nextPacket;
        private bool sending;

        protected int BlockIdx { get; set; }
        protected int ucHSBlocoInicio;
        protected int ucHSBlocosEnvio;
        /// <summary>
        /// Offset in TxDataBlock of the next chunk.
        /// </summary>
        protected int DataPos { get; set; }
        protected byte[] TxDataBlock = new byte[4096];
        /// <summary>
        /// True while a block that is being sent again is not yet confirmed.
        /// </summary>
        protected bool blcrcv;
        protected SendDataType DataType { get; set; }

        /// <summary>
        /// With writeToFile, every block that the processor confirms is also appended to
        /// "&lt;ip&gt;.bin" in the working folder, which starts empty.
        /// </summary>
        protected Upload(ref UdpClient udpSocket, IPAddress ipAddress, bool writeToFile)
        {
            this.udpSocket = udpSocket;
            endPoint = new IPEndPoint(ipAddress, PORT);
            if (writeToFile)
            {
                imageFile = ipAddress + ".bin";
                System.IO.File.WriteAllBytes(imageFile, new byte[0]);
            }
        }

        /// <summary>
        /// Starts the upload at the given block and returns once it has ended.
        /// </summary>
        public abstract void Start(int blockIdx);

        /// <summary>
        /// Called when a chunk is answered: sends the next chunk, or the confirm command.
        /// </summary>
        public abstract void SendNextUploadData();

        /// <summary>
        /// Called when a block is confirmed: loads and sends the next block, or ends the upload.
        /// </summary>
        public abstract void LoadNextDataBlockId();

        /// <summary>
        /// Called when a block arrived incomplete: sends it again from offset 0.
        /// </summary>
        public virtual void ReSendBlock()
        {
            DataPos = 0;
            SendNextUploadData();
        }

        protected void SendSmartData(int offset, int length)
        {
            byte[] packet = NewPacket(CHUNK_PACKET, 6 + length);
            packet[13] = (byte)BlockIdx;
            packet[14] = (byte)(BlockIdx >> 8);
            packet[15] = (byte)offset;
            packet[16] = (byte)(offset >> 8);
            packet[17] = (byte)length;
            packet[18] = (byte)(length >> 8);
            Array.Copy(TxDataBlock, offset, packet, 19, length);
            DataPos = offset + length;
            Send(packet);
        }

        protected void SendCommand(int command, int blockIdx)
        {
            byte[] packet = NewPacket(COMMAND_PACKET, 3);
            packet[13] = (byte)command;
            packet[14] = (byte)blockIdx;
            packet[15] = (byte)(blockIdx >> 8);
            Send(packet);
        }

        private byte[] NewPacket(int kind, int bodyLength)
        {
            byte[] packet = new byte[13 + bodyLength];
            Array.Copy(DEFAULT_HEADER, packet, DEFAULT_HEADER.Length);
            packet[9] = 10;
            packet[10] = (byte)kind;
            packet[11] = 0;
            packet[12] = (byte)DataType;
            return packet;
        }

        /// <summary>
        /// The first packet sent runs the whole upload: each answer calls the subclass, whose next
        /// packet is queued and sent by this loop, until an answer queues none.
        /// </summary>
        private void Send(byte[] packet)
        {
            nextPacket = packet;
            if (sending)
                return;

            sending = true;
            try
            {
                while (nextPacket != null)
                {
                    byte[] sent = nextPacket;
                    nextPacket = null;
                    Answered(sent, Exchange(sent));
                }
            }
            finally
            {
                sending = false;
            }
        }

        private void Answered(byte[] sent, byte status)
        {
            if (sent[10] == CHUNK_PACKET)
            {
                SendNextUploadData();
            }
            else if (sent[13] == CONFIRM_BLOCK_COMMAND)
            {
                if (status == 1)
                {
                    blcrcv = false;
                    if (imageFile != null)
                    {
                        using (FileStream file = new FileStream(imageFile, FileMode.Append))
                            file.Write(TxDataBlock, 0, TxDataBlock.Length);
                    }
                    LoadNextDataBlockId();
                }
                else
                {
                    ReSendBlock();
                }
            }
            // Any other command answered, the end command among them, ends the upload.
        }

        /// <summary>
        /// Sends the packet and returns the status of its answer. A packet unanswered for a second
        /// is sent again, three times at most.
        /// </summary>
        private byte Exchange(byte[] packet)
        {
            for (int attempt = 0; attempt <= MAX_RESENDS; attempt++)
            {
                udpSocket.Send(packet, packet.Length, endPoint);
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(ANSWER_TIMEOUT_MILLIS);
                try
                {
                    while (DateTime.UtcNow < deadline)
                    {
                        udpSocket.Client.ReceiveTimeout = Math.Max(1, (int)(deadline - DateTime.UtcNow).TotalMilliseconds);
                        IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        byte[] answer = udpSocket.Receive(ref from);
                        if (answer.Length > 12 && answer.AsSpan(0, 11).SequenceEqual(packet.AsSpan(0, 11)))
                            return answer[12];
                    }
                }
                catch (SocketException)
                {
                    // No answer in time: the packet is sent again.
                }
            }
            throw new TimeoutException($"Upload: {endPoint} did not answer block {BlockIdx} after {MAX_RESENDS + 1} tries.");
        }
    }
}
