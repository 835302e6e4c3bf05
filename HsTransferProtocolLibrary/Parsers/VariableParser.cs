using Newtonsoft.Json.Linq;

namespace HsTransferProtocolLibrary.Parsers
{
	/// <summary>
	/// Classe responsável por parsear compilação do variable em um objeto JSon e desparsear objeto JSon em Bytes para ser
	/// salvar no Smarthub.
	/// </summary>
	internal class VariableParser
	{
		private JObject Jvariable;
		private byte[] varBuff;
		/// <summary>
		/// Construtor
		/// </summary>
		/// <param name="json"></param>
		public VariableParser(string json)
		{
			// Throws JsonReaderException on malformed JSON.
			Jvariable = JObject.Parse(json);
			JToken aux = Jvariable.SelectToken("VarBuff");
			// "VarBuff" is decoded from base64. A missing key makes aux null and throws.
			VarBuff = aux.ToObject<byte[]>();
		}

		public byte[] VarBuff
		{
			get
			{
				return varBuff;
			}
			set
			{
				varBuff = value;
			}
		}
		public int TotalBlocos
		{
			get
			{
				return (int)Jvariable.SelectToken("TotalBlocos");
			}
		}
	}
}
