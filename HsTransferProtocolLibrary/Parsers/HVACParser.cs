/*
 * Wraps an HVAC configuration JSON document. The constructor parses it once with Json.NET and
 * copies the CompressData token into a byte array held in a field. Every other property re-reads
 * its key from the kept JObject on each access. The numeric and boolean getters cast the token
 * directly, so each needs its key present with a value of a matching type. The string getters
 * return null when their key is absent.
 */
using Newtonsoft.Json.Linq;

namespace HsTransferProtocolLibrary.Parsers
{
	/// <summary>
	/// Classe responsável por parsear compilação do HVAC em um objeto JSon e desparsear objeto JSon em Bytes para ser
	/// salvar no Smarthub.
	/// </summary>
	public class HVACParser
	{
		/// <summary>
		/// Parsed document kept for the life of the object; the getters below query it on every
		/// read rather than caching values.
		/// </summary>
		private JObject Jhvac;
		private byte[] compressData;
		/// <summary>
		/// Construtor
		/// </summary>
		/// <param name="json"></param>
		public HVACParser(string json)
		{
			Jhvac = JObject.Parse(json);
			JToken aux = Jhvac.SelectToken("CompressData");
			// The CompressData token must exist: SelectToken returns null for a missing path and
			// the ToObject call on it then fails, so construction fails with it.
			CompressData = aux.ToObject<byte[]>();
		}

		/// <summary>
		/// Setting this replaces only the cached array; the JSON in Jhvac keeps its original
		/// CompressData token.
		/// </summary>
		public byte[] CompressData
		{
			get
			{
				return compressData;
			}
			set
			{
				compressData = value;
			}
		}
		public int ManufactureID
		{
			get
			{
				return (int)Jhvac.SelectToken("ManufactureID");
			}
		}
		public int HVACModelID
		{
			get
			{
				return (int)Jhvac.SelectToken("HVACModelID");
			}
		}
		public int Address
		{
			get
			{
				return (int)Jhvac.SelectToken("Address");
			}
		}
		public bool OperationModeCool
		{
			get
			{
				return (bool)Jhvac.SelectToken("OperationModeCool");
			}
		}
		public bool OperationModeHeat
		{
			get
			{
				return (bool)Jhvac.SelectToken("OperationModeHeat");
			}
		}
		public bool VentilationModeHigh
		{
			get
			{
				return (bool)Jhvac.SelectToken("VentilationModeHigh");
			}
		}
		public bool VentilationModeMedium
		{
			get
			{
				return (bool)Jhvac.SelectToken("VentilationModeMedium");
			}
		}
		public bool VentilationModeLow
		{
			get
			{
				return (bool)Jhvac.SelectToken("VentilationModeLow");
			}
		}
		public bool TempSensorRetorno
		{
			get
			{
				return (bool)Jhvac.SelectToken("TempSensorRetorno");
			}
		}
		public bool TempSensorInsuflamento
		{
			get
			{
				return (bool)Jhvac.SelectToken("TempSensorInsuflamento");
			}
		}
		public int TempMinCool
		{
			get
			{
				return (int)Jhvac.SelectToken("TempMinCool");
			}
		}
		public int TempMaxCool
		{
			get
			{
				return (int)Jhvac.SelectToken("TempMaxCool");
			}
		}
		public int TempMinHeat
		{
			get
			{
				return (int)Jhvac.SelectToken("TempMinHeat");
			}
		}
		public int TempMaxHeat
		{
			get
			{
				return (int)Jhvac.SelectToken("TempMaxHeat");
			}
		}
		public int modelId
		{
			get
			{
				return (int)Jhvac.SelectToken("modelId");
			}
		}
		public string FwName
		{
			get
			{
				return (string)Jhvac.SelectToken("FwName");
			}
		}
		public string FwExtName
		{
			get
			{
				return (string)Jhvac.SelectToken("FwExtName");
			}
		}
	}
}
