/*
 * Reads keypad configuration values from a JSON document. KeypadParser parses the text once into a
 * JObject, and each property looks up its key again on every access, casting the token to int,
 * uint or string. Json.NET turns the button list into KeypadButtonCompiler objects, filling their
 * properties by matching JSON property names. Integer getters need their key present with a
 * convertible value, while string getters give null for an absent key.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace HsTransferProtocolLibrary.Parsers
{
    /// <summary>
    /// Plain data holder for one compiled button entry; it has no logic and is filled by Json.NET
    /// deserialization in lstKeypadButtonCompiled.
    /// </summary>
    public class KeypadButtonCompiler
    {
        public int iHSnet { get; set; }
        public int iUnit { get; set; }
        public int iOn { get; set; }
        public int iOff { get; set; }
        public int iLedHSnet { get; set; }
        public int iLedUnit { get; set; }
        public int iCode { get; set; }
        public int iReserv { get; set; }
        public int iTimeFeedBack { get; set; }
        public int iButtonType { get; set; }
    }

	/// <summary>
	/// Internal, so only code in this assembly constructs it, while KeypadButtonCompiler is public.
	/// </summary>
	internal class KeypadParser
	{
        JObject Jkp;
		/// <summary>
		/// Construtor
		/// </summary>
		/// <param name="json"></param>
		public KeypadParser(string json)
        {
            // Only parses; no key is checked here, so a missing or mistyped value surfaces when
            // its property is first read.
            Jkp = JObject.Parse(json);
        }

        public int HsnetAddress
        {
            get
            {
                return (int)Jkp.SelectToken("HsnetAddress");
            }
        }
        public int Hold
        {
            get
            {
                return (int)Jkp.SelectToken("Hold");
            }
        }

        /// <summary>
        /// Deserializes the lstKeypadButtonCompiled array again on every read, so each call returns
        /// a new list, and edits to one list are not seen by later reads or written back to the
        /// JSON. The key must hold an array: the cast to JArray fails otherwise, and a missing key
        /// leaves aux null so ToObject fails.
        /// </summary>
        public List<KeypadButtonCompiler> lstKeypadButtonCompiled
        {
            get
            {
                JArray aux = (JArray)Jkp.SelectToken("lstKeypadButtonCompiled");
                return aux.ToObject<List<KeypadButtonCompiler>>();
            }
        }
        public int TipoEntrada1ChaveLD
        {
            get
            {
                return (int)Jkp.SelectToken("TipoEntrada1ChaveLD");
            }
        }
        public int TipoEntrada2ChaveLD
        {
            get
            {
                return (int)Jkp.SelectToken("TipoEntrada2ChaveLD");
            }
        }
        public int Debounce
        {
            get
            {
                return (int)Jkp.SelectToken("Debounce");
            }
        }
        public int HoldFreq
        {
            get
            {
                return (int)Jkp.SelectToken("HoldFreq");
            }
        }
        public int HoldTime
        {
            get
            {
                return (int)Jkp.SelectToken("HoldTime");
            }
        }
        public int TimeFast
        {
            get
            {
                return (int)Jkp.SelectToken("TimeFast");
            }
        }
        public int BeepTime
        {
            get
            {
                return (int)Jkp.SelectToken("BeepTime");
            }
        }
        public int Layout
        {
            get
            {
                return (int)Jkp.SelectToken("Layout");
            }
        }
        public int modelId
        {
            get
            {
                return (int)Jkp.SelectToken("modelId");
            }
        }
        public string DriverGuid
        {
            get
            {
                return (string)Jkp.SelectToken("DriverGuid");
            }
        }
        public int VinculaLedBitmap
        {
            get
            {
                return (int)Jkp.SelectToken("VinculaLedBitmap");
            }
        }

        /// <summary>
        /// Read as an unsigned value, unlike the other numeric settings here.
        /// </summary>
        public uint iBrightUnit
        {
            get
            {
                return (uint)Jkp.SelectToken("iBrightUnit");
            }
        }
        public int iBrightUnitAddr
        {
            get
            {
                return (int)Jkp.SelectToken("iBrightUnitAddr");
            }
        }

        public int TipoEntradasDigitais
        {
            get
            {
                return (int)Jkp.SelectToken("TipoEntradasDigitais");
            }
        }

        public int BrightLevel
        {
            get
            {
                return (int)Jkp.SelectToken("BrightLevel");
            }
        }
        public int BrightValue
        {
            get
            {
                return (int)Jkp.SelectToken("BrightValue");
            }
        }

        public int LedColorBitmap
        {
            get
            {
                return (int)Jkp.SelectToken("LedColorBitmap");
            }
        }
        public int TimeDoubletap
        {
            get
            {
                return (int)Jkp.SelectToken("TimeDoubletap");
            }
        }
        /// <summary>
        /// The property name starts in lower case, but the key looked up is LayoutAndColor;
        /// SelectToken matches the key exactly, so the JSON must use that spelling.
        /// </summary>
        public int layoutAndColor
        {
            get
            {
                return (int)Jkp.SelectToken("LayoutAndColor");
            }
        }

        public int HoldBitmap
        {
            get
            {
                return (int)Jkp.SelectToken("HoldBitmap");
            }
        }

        public int SensorACNET
        {
            get
            {
                return (int)Jkp.SelectToken("SensorACNET");
            }
        }

        public int MulticastGroup
        {
            get
            {
                return (int)Jkp.SelectToken("MulticastGroup");
            }
        }

        public int DoublePressBitMap
        {
            get
            {
                return (int)Jkp.SelectToken("DoublePressBitMap");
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
