using Newtonsoft.Json.Linq;

namespace HsTransferProtocolLibrary.Parsers
{
	/// <summary>
	/// Classe responsável por parsear compilação de TP em um objeto JSon e desparsear objeto JSon em Bytes para ser
	/// salvar no Smarthub.
	/// </summary>
	internal class ScriptParser
	{
		private byte[] code;
		private JObject JScript;
		/// <summary>
		/// Construtor
		/// </summary>
		/// <param name="json"></param>
		public ScriptParser(string json)
		{
			// Throws JsonReaderException on malformed input.
			JScript = JObject.Parse(json);
			JToken aux = JScript.SelectToken("Code");
			// "Code" is decoded from base64. A missing key throws NullReferenceException here.
			Code = aux.ToObject<byte[]>();
		}

		public byte[] Code
		{
			get
			{
				return code;
			}
			set
			{
				code = value;
			}
		}
		public int TotalBlocos
		{
			get
			{
				return (int)JScript.SelectToken("TotalBlocos");
			}
		}
	}
}
