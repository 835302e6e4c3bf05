/*
 * Decodes a reply that carries one table entry. Byte 12 sets ReadOrWrite, byte 13 the table
 * position, and bytes from 14 on are kept raw for StringValue and GuidValue to decode on demand.
 * Header_1 has no initializer, so it is 0 unless a caller sets it.
 */
using System;
using System.Net;

namespace MelteLor.Callbacks
{
    public class CloudDataCallbackObject : CallbackObject
    {
        #region Constructors
        public CloudDataCallbackObject() : base() { }
        #endregion Constructors

        #region Properties
        public bool ReadOrWrite { get; private set; }
        public int TablePosition { get; private set; }
        public string StringValue
        {
            get
            {
                // When ReadOrWrite is true (byte 12 was 1), no string is decoded.
                if (ReadOrWrite) { return null; }
                return ExtractC_StringFromByteArray(returnedData, 0);
            }
        }
        public Guid GuidValue
        {
            get
            {
                if (ReadOrWrite) { return Guid.Empty; }
                try
                {
                    // Takes up to 32 characters for the Guid constructor, which accepts 32 hex
                    // digits without dashes. Any failure yields Guid.Empty.
                    return new Guid(ExtractC_StringFromByteArray(returnedData, 0, 32));
                }
                catch { return Guid.Empty; }
            }
        }
        private byte[] returnedData;
        public override byte Header_1 { get; set; }
        public override byte Header_0 { get; set; } = 211;
        #endregion Properties


        public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
        {
            if (data == null) { return; }

            // Header bytes are checked only when the array is longer than 12 bytes.
            if (data.Length > 12)
            {
                //check to see if the header is correct for this call object and call number
                if (!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length)) { return; }
                if (data[9] != this.Header_0) { return; }
                if (data[10] != this.Header_1) { return; }
            }

            if (data.Length >= 14)
            {
                ReadOrWrite = data[12] == 1 ? true : false;
                TablePosition = data[13];
            }
            // 46 is the 14 prefix bytes plus 32, enough for the GUID text. Shorter replies leave
            // returnedData as it was.
            if (data.Length >= 46)
                returnedData = ExtractByteDataFromByteArray(data, 14, data.Length - 14);

            RetainedRequest = false;
            CallCompleted = true;
        }
    }
}
