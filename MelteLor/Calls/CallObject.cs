using System.Text;

namespace MelteLor.Calls
{
	/// <summary>
	/// Base of every request sent to a processor: the 9-byte header, the two command bytes and the
	/// call's own fields, built by GetNextDataBlock.
	/// </summary>
	public abstract class CallObject
	{
		/// <summary>
		/// The same 9 bytes that every reply starts with (CallbackObject.DEFAULT_HEADER).
		/// </summary>
		public static readonly byte[] DEFAULT_HEADER = new byte[9] { 72, 83, 78, 95, 83, 45, 85, 68, 80 };

		protected byte[] dataBuffer = new byte[0];

		protected bool timeoutEnable = true;

		protected long retriggerableDelayMillis;

		public virtual byte Header_0 { get; set; }

		public virtual byte Header_1 { get; set; }

		public bool TimeoutEnable
		{
			get
			{
				return this.timeoutEnable;
			}
			set
			{
				this.timeoutEnable = value;
			}
		}

		public bool RetriggerableCall { get; set; }

		public long RetriggerableDelayMillis
		{
			get
			{
				return this.retriggerableDelayMillis;
			}
			set
			{
				this.retriggerableDelayMillis = value;
			}
		}

		public long RetriggerableCountDownMillis { get; set; }

		public bool HasExpectedCallBack { get; set; }

		/// <summary>
		/// The callback that the reply to this call goes to.
		/// </summary>
		public MelteLor.Callbacks.CallbackObject ExpectedeCallBack { get; set; }

		public abstract byte[] GetNextDataBlock();

		/// <summary>
		/// The text's ASCII bytes, with no terminator: the zero-filled packet buffer ends the string.
		/// </summary>
		public static byte[] ExtractC_StringByteArrayFromString(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}
	}
}
