/*
 * Downloads a project stored on a processor, one slice per reply. Each reply's payload starts at
 * byte 16. The first 1024 bytes received form a metadata header collected in dataRXHeader, and
 * later bytes are copied into ProjectInfo.fileBuffer until ProjectSize bytes are held. dataSize
 * counts all bytes received so far and decides which phase a reply belongs to. After each
 * non-final reply the object keeps the request open and sets NextCall to fetch the next slice or,
 * after slice 7, to prepare the next block.
 */
using MelteLor.Calls;
using System;
using System.Net;

namespace MelteLor.Callbacks
{
    public class GetDownloadPackgeSliceCallbackObject : CallbackObject
    {
        #region Constants
        /// <summary>
        /// Number of callbacks expected to retrieve the metadata of the licensing project
        /// </summary>
        public const int HEADER_CALLBACK_COUNT = 2;
        #endregion Constants

        #region Constructors
        /// <summary>
        /// headerCall selects the metadata-only mode, which stops as soon as the 1024-byte header
        /// is complete.
        /// </summary>
        public GetDownloadPackgeSliceCallbackObject(bool headerCall, int blockID) : base()
        {
            this.HeaderCall = headerCall;
            this.BlockID = blockID;
        }
        public GetDownloadPackgeSliceCallbackObject() :base()
        {

        }
        #endregion Constructors

        #region Properties
        public bool HeaderCall { get; set; }
        public int BlockID { get; set; }
        public ProjectInfos ProjectInfo { get; private set; }
        public override byte Header_0 { get; set; } = 10;
        public override byte Header_1 { get; set; } = 2;
        #endregion Properties

        /// <summary>
        /// Total bytes taken in, header first. A value of 1024 or more means the header is done and
        /// later bytes belong to the file.
        /// </summary>
        public int dataSize;
        public byte[] dataRXHeader = new byte[1024];
        public int Addr; // data sequence

        public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
        {
            if (data == null) { return; }
            if (data.Length < 16) { return; }
            //check to see if the header is correct for this call object and call number
            if (!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length)) { return; }
            if (data[9] != Header_0) { return; }
            if (data[10] != Header_1) { return; }

            // Bytes 12–13 are a little-endian byte offset turned into a 512-byte slice index, e.g.
            // 0x00, 0x04 gives 1024 / 512 = 2.
            Addr = (data[13] << 8 | data[12]) / 512;
            int packetSize = (data[15] << 8 | data[14]);
            // Clamps the declared size to what actually arrived, e.g. 512 declared in a 400-byte
            // reply gives 384.
            packetSize = Math.Min(packetSize, data.Length - 16);

            // if it is a header call
            if (HeaderCall)
            {
                ExtractDataHeader(data, packetSize);
                // Progress here is reported against the 1024-byte header size.
                CallbackStatusFeedBackDelegate?.Invoke(dataSize, 1024);
                if (dataSize >= 1024)
                {
                    ExtractProjectInfo(ipEndPoint);
                    // header event completed
                    CallCompleted = true;
                    RetainedRequest = false;
                    HasNextCall = false;
                    return;
                }

                HasNextCall = true;
                Addr = Addr + 1;
                NextCall = new GetDownloadPackageSliceCallObject(Addr);
            }
            else
            {
                if (dataSize >= 1024)
                // extrais  os dados do arquivo
                {
                    // For example, dataSize 1536 means 512 file bytes are already stored, so the
                    // next copy starts at fileBuffer[512].
                    int localFileDataSize = dataSize - 1024; //uses the data size to calculate the offset the frame data receiver will use to write to the reserved byte array
                    if(localFileDataSize == 0)
                    {
                        // On the first file slice the header is decoded here, creating the
                        // ProjectInfo and fileBuffer that the loop below writes into.
                        ExtractProjectInfo(ipEndPoint);
                    }
                    for (int i = 0; i < packetSize; i++)
                    {
                        // Bytes past ProjectSize or past the buffer are dropped, but dataSize
                        // still grows by the full packetSize.
                        if (localFileDataSize < ProjectInfo.ProjectSize && localFileDataSize < ProjectInfo.fileBuffer.Length)
                        {
                            ProjectInfo.fileBuffer[localFileDataSize++] = data[i + 16];
                        }
                    }
                    
                    CallbackStatusFeedBackDelegate?.Invoke(localFileDataSize, ProjectInfo.ProjectSize);
                    dataSize += packetSize;


                    if (localFileDataSize == ProjectInfo.ProjectSize)
                    {
                        //download event ended
                        CallCompleted = true;
                        RetainedRequest = false;
                        HasNextCall = false;
                        return;
                    }
                }
                else
                {
                    ExtractDataHeader(data, packetSize);
                }

                Addr = Addr + 1;
                // Slices 0 to 7 are read within one block. A reply for slice 7 makes Addr 8, so
                // BlockID advances and a prepare call for the new block is issued instead.
                if (Addr < 8)
                {
                    HasNextCall = true;
                    this.NextCall = new GetDownloadPackageSliceCallObject(Addr);
                }
                else
                {
                    HasNextCall = true;
                    BlockID = BlockID + 1;
                    this.NextCall = new PrepareDownloadProjectFromProcessorCallObject(BlockID);
                }
            }

            // keeps the connection alive to receive all the data
            CallCompleted = false;
            RetainedRequest = true;
        }

        #region Utils
        void ExtractDataHeader(byte[] data, int size)
        {
            // Stops at the requested size, at 1024 header bytes, or at the end of the reply. Bytes
            // beyond the 1024th are not kept anywhere.
            for (int i = 0; i < size && dataSize < dataRXHeader.Length && i + 16 < data.Length; i++)
            {
                dataRXHeader[dataSize++] = data[i + 16];
            }
        }

        void ExtractProjectInfo(IPEndPoint ipEndPoint)
        {
            ProjectInfo = new ProjectInfos();
            // Little-endian in header bytes 1 to 4, e.g. 00 10 00 00 gives 4096.
            ProjectInfo.ProjectSize = dataRXHeader[4] << 24 | dataRXHeader[3] << 16 | dataRXHeader[2] << 8 | dataRXHeader[1];
            ProjectInfo.ProjectName = ExtractC_UTF8StringFromByteArray(dataRXHeader, 6);
            ProjectInfo.ProjectVersion = dataRXHeader[57];
            long tstamp = 0;
            for (int i = 0; i < 8; i++)
            {
                // Eight bytes from offset 58, least significant first, are passed to
                // DateTime.FromBinary, which also takes the Kind from the top two bits.
                tstamp |= (((long)dataRXHeader[i + 58]) << (i * 8));
            }
            ProjectInfo.ProjectLastUpload = DateTime.FromBinary(tstamp);
            // The machine, user and client names are UTF-8 C strings starting 50 bytes apart.
            ProjectInfo.MachineName = ExtractC_UTF8StringFromByteArray(dataRXHeader, 66);
            ProjectInfo.UserName = ExtractC_UTF8StringFromByteArray(dataRXHeader, 116);
            ProjectInfo.ClientName = ExtractC_UTF8StringFromByteArray(dataRXHeader, 166);
            ProjectInfo.IpAddress = ipEndPoint.Address.ToString();
        }
        #endregion Utils
    }

    /// <summary>
    /// Each instance allocates a 524288-byte fileBuffer, and ExtractProjectInfo creates a fresh
    /// instance every time it runs.
    /// </summary>
    public class ProjectInfos
    {
        public int ProjectSize { get; set; }
        public string ProjectName { get; set; }
        public int ProjectVersion { get; set; }
        public DateTime ProjectLastUpload { get; set; }
        public string MachineName { get; set; }
        public string UserName { get; set; }
        public string ClientName { get; set; }
        public string IpAddress { get; set; }
        ///with plenty of space to update the whole project
        public byte[] fileBuffer = new byte[524288];
    }
}
