/*
 * Decodes a fast-load status reply into a FastLoadInfo that is created on the first accepted reply
 * and overwritten in place by every later one, so anyone holding the reference sees fresh values.
 * Fixed fields come from bytes 12 to 42, then 49-byte maps start every 50 bytes from offset 62.
 * The last three maps are read only when the reply is long enough. OnlineCount and UpdatedCount
 * are the number of set bits in their maps.
 */
using System.Net;

namespace MelteLor.Callbacks
{
    public class GetFastLoadStatusCallbackObject : CallbackObject
    {
        #region Constructors
        public GetFastLoadStatusCallbackObject() :base() { }
        #endregion Constructors

        #region Properties
        public FastLoadInfo FastLoadInfo { get; set; }
        public override byte Header_1 { get; set; } = 0;
        /// <summary>
        /// 0xce is 206, so a reply is matched by 206 at byte 9 and 0 at byte 10.
        /// </summary>
        public override byte Header_0 { get; set; } = 0xce;
        #endregion Properties

        public override void ParseData(byte[] data)
        {
            base.ParseData(data);
        }

        public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
        {
            base.ParseData(data,ipEndPoint);
            // 211 bytes is exactly the end of OnlineMap (162 + 49).
            if(data.Length < 211) { return; }
            if (!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length)) { return; }
            if(data[9] != Header_0) { return; }
            if(data[10] != Header_1) { return; }

            if(this.FastLoadInfo == null)
            {
                this.FastLoadInfo = new FastLoadInfo();
            }
            this.FastLoadInfo.UpdateOnModules = ExtractLittleEndianFromByteArray(data, 12);
            this.FastLoadInfo.UpdateOn8BitFiles = data[14];
            this.FastLoadInfo.RunningLoopCounter = data[15];
            this.FastLoadInfo.Timestamp = ExtractTimestampFromByteArray(data, 16);
            this.FastLoadInfo.CurrentRegistry = ExtractLittleEndianFromByteArray(data, 22);
            this.FastLoadInfo.TotalRegistries = ExtractLittleEndianFromByteArray(data, 24);
            // Byte 26 is cast straight to the enum; a value with no named member is kept as is.
            this.FastLoadInfo.Status = (FastLoadInfo.FastLoadInfoStatus)data[26];
            this.FastLoadInfo.ACNETAddress = ExtractLittleEndianFromByteArray(data, 32);
            this.FastLoadInfo.DeviceID = data[34];
            this.FastLoadInfo.CurrentRegistryCallNumber = data[35];
            this.FastLoadInfo.CurrentRegistryTotalCallNumber = data[36];
            this.FastLoadInfo.IRUpdateAddress = ExtractLittleEndianFromByteArray(data, 37);
            this.FastLoadInfo.IRFileTransferedBytes = ExtractLittleEndianFromByteArray(data, 39);
            this.FastLoadInfo.IRFileTotalBytes = ExtractLittleEndianFromByteArray(data, 41);
            this.FastLoadInfo.CRCCapabilityMap = ExtractByteDataFromByteArray(data, 62, 49);
            this.FastLoadInfo.UpdatedMap = ExtractByteDataFromByteArray(data, 112, 49);
            this.FastLoadInfo.OnlineMap = ExtractByteDataFromByteArray(data, 162, 49);
            if(data.Length > 212)
            {
                // Once set, these flags stay true on the reused object even if a later reply is
                // shorter.
                this.FastLoadInfo.HasIROkMap = true;
                this.FastLoadInfo.IROKMap = ExtractByteDataFromByteArray(data, 212, 49);
            }
            if (data.Length > 262)
            {
                this.FastLoadInfo.HasIRErrorMap = true;
                this.FastLoadInfo.IRErrorMap = ExtractByteDataFromByteArray(data, 262, 49);
            }
            if (data.Length > 312)
            {
                this.FastLoadInfo.HasIRConnectedMap = true;
                this.FastLoadInfo.ConnectedMap = ExtractByteDataFromByteArray(data, 312, 49);
            }
            this.FastLoadInfo.OnlineCount = 0;
            // Counts set bits: each byte adds its eight bits, e.g. 0x0B adds 3. With 49 bytes the
            // count is at most 392.
            for (int i = 0; i < this.FastLoadInfo.OnlineMap.Length; i++)
            {
                var currentByte = this.FastLoadInfo.OnlineMap[i];
                this.FastLoadInfo.OnlineCount += ((currentByte & 0x01)) +
                                                 ((currentByte & 0x02) >> 1) +
                                                 ((currentByte & 0x04) >> 2) +
                                                 ((currentByte & 0x08) >> 3) +
                                                 ((currentByte & 0x10) >> 4) +
                                                 ((currentByte & 0x20) >> 5) +
                                                 ((currentByte & 0x40) >> 6) +
                                                 ((currentByte & 0x80) >> 7);
            }
            this.FastLoadInfo.UpdatedCount = 0;
            for (int i = 0; i < this.FastLoadInfo.UpdatedMap.Length; i++)
            {
                var currentByte = this.FastLoadInfo.UpdatedMap[i];
                this.FastLoadInfo.UpdatedCount += ((currentByte & 0x01)) +
                                                 ((currentByte & 0x02) >> 1) +
                                                 ((currentByte & 0x04) >> 2) +
                                                 ((currentByte & 0x08) >> 3) +
                                                 ((currentByte & 0x10) >> 4) +
                                                 ((currentByte & 0x20) >> 5) +
                                                 ((currentByte & 0x40) >> 6) +
                                                 ((currentByte & 0x80) >> 7);
            }

            // Completed but still retained, the same pairing GetBIOSVersionCallbackObject uses.
            this.RetainedRequest = true;
            this.CallCompleted = true;
        }
    }
}
