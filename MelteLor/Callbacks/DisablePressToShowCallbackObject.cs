/*
 * Acknowledges a disable request. A reply of at least 12 bytes with the shared prefix, 207 at byte
 * 9 and 4 at byte 10 marks the call completed and releases it. Anything else, including null,
 * leaves both flags untouched, and no payload is read.
 */
using MelteLor.Calls;
using System.Net;

namespace MelteLor.Callbacks
{
    public class DisablePressToShowCallbackObject : CallbackObject
    {
        #region Constructors
        public DisablePressToShowCallbackObject() : base() { }
        #endregion Constructors

        #region Properties
        public override byte Header_0 { get; set; } = 207;
        public override byte Header_1 { get; set; } = 4;
        #endregion Properties

        public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
        {
            if(data != null)
            {
                if (data.Length < 12) { return; }
                //check to see if the header is correct for this call object and call number
                if (!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length)) { return; }
                if (data[9] != Header_0) { return; }
                if (data[10] != Header_1) { return; }
                RetainedRequest = false;
                CallCompleted = true;
            }
        }
    }
}
