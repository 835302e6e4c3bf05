/*
 * Builds a 16-byte request for one 512-byte slice of a download, chosen by StateRx. The command
 * bytes come from GP_PACKAGE and GP_DOWNLOAD, not from the Header properties. The slice offset and
 * the block size follow, each low byte first.
 */
namespace MelteLor.Calls
{
	public class GetDownloadPackageSliceCallObject : CallObject
	{
		private static int GP_PACKAGE = 10;

		private static int GP_DOWNLOAD = 2;

		private static int GP_BLOCK = 512;

		private int stsRx = 0;

		public override byte Header_0 { get; set; } = 10;

		public override byte Header_1 { get; set; } = 2;

		public GetDownloadPackageSliceCallObject(int Staterx)
			: base()
		{
			this.StateRx = Staterx;
		}

		public GetDownloadPackageSliceCallObject(int Staterx, bool ExpectedCallBack, MelteLor.Callbacks.CallbackObject callbackObject)
			: this(Staterx)
		{
			// Stores the expected-callback flag and object on the base.
			HasExpectedCallBack = ExpectedCallBack;
			ExpectedeCallBack = callbackObject;
		}

		public int StateRx
		{
			get
			{
				return this.stsRx;
			}
			set
			{
				this.stsRx = value;
			}
		}

		public override byte[] GetNextDataBlock()
		{
			int i = 0;
			this.dataBuffer = new byte[16];
			for (i = 0; i < CallObject.DEFAULT_HEADER.Length; ++i)
			{
				this.dataBuffer[i] = CallObject.DEFAULT_HEADER[i];
			}
			this.dataBuffer[i++] = (byte)GetDownloadPackageSliceCallObject.GP_PACKAGE;
			this.dataBuffer[i++] = (byte)GetDownloadPackageSliceCallObject.GP_DOWNLOAD;
			this.dataBuffer[i++] = 0;
			// The offset is StateRx × 512, cut to 16 bits. StateRx 3 gives 1536, sent as 0x00,
			// 0x06. StateRx 128 gives 65536, sent as 0, 0.
			this.dataBuffer[i++] = (byte)(this.stsRx * GetDownloadPackageSliceCallObject.GP_BLOCK);
			this.dataBuffer[i++] = (byte)(this.stsRx * GetDownloadPackageSliceCallObject.GP_BLOCK >> 8);
			this.dataBuffer[i++] = (byte)GetDownloadPackageSliceCallObject.GP_BLOCK;
			this.dataBuffer[i++] = (byte)(GetDownloadPackageSliceCallObject.GP_BLOCK >> 8);
			return this.dataBuffer;
		}
	}
}
