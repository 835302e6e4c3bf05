using System;
using Newtonsoft.Json.Linq;

namespace HsTransferProtocolLibrary.Parsers
{
	/// <summary>
	/// Classe responsável por parsear compilação do SmatrtHub em um objeto JSon e desparsear objeto JSon em Bytes para ser
	/// salvar no Smarthub.
	/// </summary>
	internal class SmartHubParser
	{
		private byte[] uploadImage;
		private JObject Jsmart;

		public SmartHubParser(string json)
		{
			// Both "UploadImage" and the other keys are required. A missing "UploadImage" throws
			// on the next line.
			Jsmart = JObject.Parse(json);
			JToken aux = Jsmart.SelectToken("UploadImage");
			UploadImage = aux.ToObject<byte[]>();
		}

		public Guid ProjectGuid
		{
			get
			{
				JToken aux = Jsmart.SelectToken("ProjectGuid");
				// ToObject throws if the string is not a GUID.
				return aux.ToObject<Guid>();
			}
		}
		public DateTime CompileTime
		{
			get
			{
				return (DateTime)Jsmart.SelectToken("CompileTime");
			}
		}

		public byte[] UploadImage
		{
			get
			{
				return uploadImage;
			}
			set
			{
				uploadImage = value;
			}
		}

		public int totalBlocos
		{
			get
			{
				// The key here is lower-case "totalBlocos", unlike the other parsers.
				return (int)Jsmart.SelectToken("totalBlocos");
			}
		}
	}
}
