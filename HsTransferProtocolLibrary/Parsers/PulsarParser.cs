using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace HsTransferProtocolLibrary.Parsers
{
    public class PulsarButtonCompiler
    {
        //HSNet, LOAD, Ch, On, Off, Mode   
        public int iMode { get; set; }
        public int iHSnet { get; set; }
        public int iChannel { get; set; }
        public int iOn { get; set; }
        public int iOff { get; set; }
    }

	internal class PulsarParser
	{
        JObject Jkp;
        List<PulsarButtonCompiler> lstKeypadButtonCompiled = null;
		/// <summary>
		/// Construtor
		/// </summary>
		/// <param name="json"></param>
		public PulsarParser(string json)
        {
            // The button list is not read here. It is parsed on first use of
            // LstKeypadButtonCompiled.
            Jkp = JObject.Parse(json);
        }

        public int HsnetAddress
        {
            get
            {
                // An explicit int cast throws when the key is absent or null. This holds for every
                // int getter in this class.
                return (int)Jkp.SelectToken("HsnetAddress");
            }
        }

        public List<PulsarButtonCompiler> LstKeypadButtonCompiled
        {
            get
            {
                // The list is cached after the first read. Later changes to a returned list stay
                // visible to later reads.
                if (lstKeypadButtonCompiled == null)
                {
                    // The key is "lstpulsarButtonCompiled", with a lower-case p. A missing key
                    // makes aux null, so ToObject throws.
                    JArray aux = (JArray)Jkp.SelectToken("lstpulsarButtonCompiled");
                    lstKeypadButtonCompiled = aux.ToObject<List<PulsarButtonCompiler>>();
                }

                return lstKeypadButtonCompiled;
            }
        }


        public int InitialSlotPort
        {
            get
            {
                return (int)Jkp.SelectToken("InitialSlotPort");
            }
        }

        public int DebounceChave
        {
            get
            {
                return (int)Jkp.SelectToken("DebounceChave");
            }
        }

        public int InicioDimmer
        {
            get
            {
                return (int)Jkp.SelectToken("InicioDimmer");
            }
        }

        public int DebouncePulsos
        {
            get
            {
                return (int)Jkp.SelectToken("DebouncePulsos");
            }
        }


        public int DebounceSensor
        {
            get
            {
                return (int)Jkp.SelectToken("DebounceSensor");
            }
        }

        public int modelId
        {
            get
            {
                return (int)Jkp.SelectToken("modelId");
            }
        }
        public string FwName
        {
            get
            {
                return (string)Jkp.SelectToken("FwName");
            }
        }
        public string FwExtName
        {
            get
            {
                return (string)Jkp.SelectToken("FwExtName");
            }
        }
    }
}
