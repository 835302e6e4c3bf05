/*
 * Recognises the reply to the change-address call. A buffer of at least 12 bytes that starts with
 * DEFAULT_HEADER and has 207 and 5 at bytes 9 and 10 marks the call complete. A null or
 * non-matching buffer leaves both flags untouched.
 */
using System.Net;

namespace MelteLor.Callbacks
{
	public class ChangeDeviceAddressCallbackObject : CallbackObject
	{
		public override byte Header_0 { get; set; } = 207;

		public override byte Header_1 { get; set; } = 5;

		public ChangeDeviceAddressCallbackObject()
			: base()
		{
		}

		public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
		{
			if (data != null)
			{
				// A reply shorter than 12 bytes cannot be this call's reply.
				if (data.Length < 12)
				{
					return;
				}
				if (!CallbackObject.ByteArrayCompare(data, CallbackObject.DEFAULT_HEADER, 0, 0, CallbackObject.DEFAULT_HEADER.Length))
				{
					return;
				}
				if (data[9] != this.Header_0)
				{
					return;
				}
				if (data[10] != this.Header_1)
				{
					return;
				}
				this.RetainedRequest = false;
				this.CallCompleted = true;
			}
		}
	}
}
