/*
 * Reads pulsar configuration values from a JSON document. PulsarParser parses the text once and
 * reads scalar settings from the parsed JObject on each access. The button array is deserialized
 * into PulsarButtonCompiler objects the first time it is requested.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace HsTransferProtocolLibrary.Parsers
{
    /// <summary>
    /// Json.NET fills these properties from each array element by matching names.
    /// </summary>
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
        JObject Jpulsar;
        /// <summary>
        /// Cache for LstPulsarButtonCompiled; null means not yet loaded.
        /// </summary>
        List<PulsarButtonCompiler> lstPulsarButtonCompiled = null;
		/// <summary>
		/// Construtor
		/// </summary>
		/// <param name="json"></param>
		public PulsarParser(string json)
        {
            // The button list is not read here. It is parsed on first use of
            // LstPulsarButtonCompiled.
            Jpulsar = JObject.Parse(json);
        }

        public int HsnetAddress
        {
            get
            {
                return (int)Jpulsar.SelectToken("HsnetAddress");
            }
        }

        /// <summary>
        /// After the first successful read, the same list instance is returned, so changes made
        /// through it persist for the life of the parser, unlike the keypad button list. The key is
        /// lstpulsarButtonCompiled with a lower-case p; if it is missing, ToObject fails on the
        /// null token and the cache stays null, so the next read tries again.
        /// </summary>
        public List<PulsarButtonCompiler> LstPulsarButtonCompiled
        {
            get
            {
                if (lstPulsarButtonCompiled == null)
                {
                    JArray aux = (JArray)Jpulsar.SelectToken("lstpulsarButtonCompiled");
                    lstPulsarButtonCompiled = aux.ToObject<List<PulsarButtonCompiler>>();
                }

                return lstPulsarButtonCompiled;
            }
        }


        public int InitialSlotPort
        {
            get
            {
                return (int)Jpulsar.SelectToken("InitialSlotPort");
            }
        }

        public int DebounceChave
        {
            get
            {
                return (int)Jpulsar.SelectToken("DebounceChave");
            }
        }

        public int InicioDimmer
        {
            get
            {
                return (int)Jpulsar.SelectToken("InicioDimmer");
            }
        }

        public int DebouncePulsos
        {
            get
            {
                return (int)Jpulsar.SelectToken("DebouncePulsos");
            }
        }


        public int DebounceSensor
        {
            get
            {
                return (int)Jpulsar.SelectToken("DebounceSensor");
            }
        }

        public int modelId
        {
            get
            {
                return (int)Jpulsar.SelectToken("modelId");
            }
        }
        public string FwName
        {
            get
            {
                return (string)Jpulsar.SelectToken("FwName");
            }
        }
        public string FwExtName
        {
            get
            {
                return (string)Jpulsar.SelectToken("FwExtName");
            }
        }
    }
}
