/*
 * Decodes a processor's firmware version and capacity limits into a BIOSInfos object that UI code
 * can bind to. ParseData validates the prefix and call bytes 4 and 9, then reads the version from
 * bytes 12–14. A series of optional fields follows, each read only if the reply is long enough to
 * contain it, so short replies leave later fields at 0. The object is built from the first
 * accepted reply only; later replies still mark the call completed but change nothing.
 */
using MelteLor.Calls;
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;

namespace MelteLor.Callbacks
{
    /// <summary>
    /// Only the properties with a backing field (Version and the Max values) raise PropertyChanged.
    /// The Cad values, the three version numbers, EventBlock and StringVarBlock are plain
    /// auto-properties and notify no one.
    /// </summary>
    public class BIOSInfos : INotifyPropertyChanged
    {
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public int PatchVersion { get; set; }

        /// <summary>
        /// These backing fields are public, so writing them directly skips the PropertyChanged
        /// notification.
        /// </summary>
        public string version;
        public string Version
        {
            get { return version; }
            set { version = value;OnPropertyChanged(); }
        }

        public int maxModules;
        public int MaxModules
        {
            get { return maxModules; }
            set { maxModules = value; OnPropertyChanged(); }
        }
        public int maxUnits;
        public int MaxUnits
        {
            get { return maxUnits; }
            set { maxUnits = value; OnPropertyChanged(); }
        }
        public int CadUnits { get; set; }
        private int maxScripts;
        public int MaxScripts
        {
            get { return maxScripts; }
            set { maxScripts = value; OnPropertyChanged(); }
        }
        public int CadScripts { get; set; }
        public int maxProcedures;
        public int MaxProcedures
        {
            get { return maxProcedures; }
            set { maxProcedures = value; OnPropertyChanged(); }
        }
        public int CadProcedures { get; set; }
        public int maxScenes;
        public int MaxScenes
        {
            get { return maxScenes; }
            set { maxScenes = value; OnPropertyChanged(); }
        }
        public int CadScenes { get; set; }
        public int maxVar;
        public int MaxVar
        {
            get { return maxVar; }
            set { maxVar = value; OnPropertyChanged(); }
        }
        public int CadVar { get; set; }
        public int EventBlock { get; set; }
        public int StringVarBlock { get; set; }

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, e.g. "MaxUnits" when
        /// MaxUnits is set.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion Events
    }

    public class GetBIOSVersionCallbackObject : CallbackObject
    {
        #region Constructors
        public GetBIOSVersionCallbackObject() : base() { }
        #endregion Constructors

        #region Properties
        public BIOSInfos biosInfo { get; private set; }
        public override byte Header_0 { get; set; } = 4;
        public override byte Header_1 { get; set; } = 9;
        #endregion Properties

        public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
        {
            if (data != null)
            {
                if (data.Length < 15) { return; }
                //check to see if the header is correct for this call object and call number
                if (!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length)) { return; }
                if (data[9] != Header_0) { return; }
                if (data[10] != Header_1) { return; }

                if(biosInfo == null)
                {
                    biosInfo = new BIOSInfos();
                    biosInfo.MajorVersion = data[12];
                    biosInfo.MinorVersion = data[13];
                    biosInfo.PatchVersion = data[14];

                    if (data.Length >= 16)
                        biosInfo.MaxModules = data[15];
                    if (data.Length >= 18)
                        biosInfo.MaxUnits = data[16] + (data[17] << 8);
                    if (data.Length >= 22)
                        biosInfo.EventBlock = data[20] + (data[21] << 8);
                    if (data.Length >= 24)
                        biosInfo.StringVarBlock = data[22] + (data[23] << 8);
                    if (data.Length >= 28)
                        biosInfo.MaxScripts = data[26] + (data[27] << 8);
                    if (data.Length >= 30)
                        biosInfo.CadScripts = data[28] + (data[29] << 8);
                    if (data.Length >= 32)
                        biosInfo.MaxProcedures = data[30] + (data[31] << 8);
                    if (data.Length >= 34)
                        biosInfo.CadProcedures = data[32] + (data[33] << 8);
                    if (data.Length >= 36)
                        biosInfo.MaxVar = data[34] + (data[35] << 8);
                    if (data.Length >= 38)
                    {
                        biosInfo.CadVar = data[36] + (data[37] << 8);
                        // when using older firmwares, the value returned may not be correct. Since it is unused, we can set it to zero and avoif client-side difficulties
                        if (biosInfo.CadVar > 65000) biosInfo.CadVar = 0;
                    }
                    if (data.Length >= 40)
                        biosInfo.MaxScenes = data[38] + (data[39] << 8);
                    if (data.Length >= 42)
                        biosInfo.CadScenes = data[40] + (data[41] << 8);
                    // Built from the numeric parts, e.g. 4, 2, 10 gives "4.2.10". Setting Version
                    // raises PropertyChanged.
                    biosInfo.Version = $"{biosInfo.MajorVersion}.{biosInfo.MinorVersion}.{biosInfo.PatchVersion}";
                }
                // RetainedRequest stays true here, unlike the press-to-show acknowledgements,
                // which release the request.
                RetainedRequest = true;
                CallCompleted = true;
            }
        }
    }
}
