using Newtonsoft.Json.Linq;

namespace HsTransferProtocolLibrary.Parsers
{
	/// <summary>
	/// Parses the compiled HVAC fast-load image JSON: the image as base64 in "FileDataBuff" and its
	/// number of 4096-byte blocks in "TotalBlocos".
	/// </summary>
	public class HVACFastLoaderParser
	{
		private JObject Jhvac;
		private byte[] fileDataBuff;

		public HVACFastLoaderParser(string json)
		{
			Jhvac = JObject.Parse(json);
			JToken aux = Jhvac.SelectToken("FileDataBuff");
			FileDataBuff = aux.ToObject<byte[]>();
		}

		public byte[] FileDataBuff
		{
			get
			{
				return fileDataBuff;
			}
			set
			{
				fileDataBuff = value;
			}
		}
		public int TotalBlocos
		{
			get
			{
				return (int)Jhvac.SelectToken("TotalBlocos");
			}
		}
	}
}
