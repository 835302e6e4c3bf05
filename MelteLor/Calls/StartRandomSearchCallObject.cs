/*
 * Builds a 15-byte start-random-search request. It writes the header, command bytes 207 and 1 and
 * a zero, then LoopCount and SignalModule cut to one byte each, and StayPolling as 1 or 0.
 */
namespace MelteLor.Calls
{
	public class StartRandomSearchCallObject : CallObject
	{
		public int LoopCount { get; set; }

		public int SignalModule { get; set; }

		public bool StayPolling { get; set; }

		public override byte Header_0 { get; set; } = 207;

		public override byte Header_1 { get; set; } = 1;

		/// <summary>
		/// A call with no arguments binds to this constructor, not to the one with optional
		/// parameters, so StayPolling starts false here. Passing any argument selects the other
		/// constructor, where StayPolling defaults to true.
		/// </summary>
		public StartRandomSearchCallObject()
			: base()
		{
		}

		public StartRandomSearchCallObject(int LoopCount = 0, int SignalModule = 0, bool StayPolling = true)
			: base()
		{
			this.LoopCount = LoopCount;
			this.SignalModule = SignalModule;
			this.StayPolling = StayPolling;
		}

		public override byte[] GetNextDataBlock()
		{
			int i = 0;
			this.dataBuffer = new byte[15];
			for (i = 0; i < CallObject.DEFAULT_HEADER.Length; ++i)
			{
				this.dataBuffer[i] = CallObject.DEFAULT_HEADER[i];
			}
			this.dataBuffer[i++] = this.Header_0;
			this.dataBuffer[i++] = this.Header_1;
			this.dataBuffer[i++] = 0;
			this.dataBuffer[i++] = (byte)this.LoopCount;
			this.dataBuffer[i++] = (byte)this.SignalModule;
			this.dataBuffer[i++] = (byte)(this.StayPolling ? 1 : 0);
			return this.dataBuffer;
		}
	}
}
