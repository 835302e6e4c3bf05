/*
 * Collects the device table a processor reports, possibly over several requests. Each reply has a
 * header block whose size is in byte 12, followed by registryCount fixed-size records. When that
 * block is at least 70 bytes, processor-wide search and address-change counters are read from it
 * too. Every record becomes a DeviceInfo appended to DeviceInfos and stamped with the sender's IP.
 * A reply with 24 or more records counts as a full page: the call stays open and NextCall asks for
 * the following position, while a shorter page ends the sequence.
 */
using MelteLor.Calls;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace MelteLor.Callbacks
{
    public class GetConnectedDevicesOnProcessorCallbackObject : CallbackObject
    {
        #region Constants
        /// <summary>
        /// A reply with at least this many records triggers a follow-up request.
        /// </summary>
        public const int MAX_REGISTERS_PER_CALL = 24;
        #endregion Constants

        #region Properties
        /// <summary>
        /// Created once in the constructor and only appended to; ParseData never clears it.
        /// </summary>
        public List<DeviceInfo> DeviceInfos { get; set; }
        public int MaxModules { get; set; }
        public int ActiveModulesInThisProcessor { get; set; }
        public int ActiveModulesTotal { get; set; }
        public int ChangeAddressStatus { get; set; }
        public int ChangeAddressCounter { get; set; }
        public int SerialSearchState { get; set; }
        public int SerialSearchStep { get; set; }
        public int SerialSearchIndex { get; set; }
        public int SerialSearchCycle { get; set; }
        public int SerialSearchPoll { get; set; }
        public bool HelloStatus { get; set; }
        public int ComCount { get; set; }
        public int[] ComSearchAddress { get; set; } = new int[6];
        public override byte Header_0 { get; set; } = 100;
        public override byte Header_1 { get; set; } = 1;
        #endregion Properties

        #region Constructors
        public GetConnectedDevicesOnProcessorCallbackObject() : base()
        {
            DeviceInfos = new List<DeviceInfo>();
        }
        #endregion Constructors

        public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
        {
            base.ParseData(data, ipEndPoint);
            if(data != null)
            {
                // Replies of 22 bytes or less are ignored, which guarantees that bytes 12 to 22
                // exist.
                if (data.Length <= 22) { return; }
                if(!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length)) { return; }
                if(data[9] != Header_0) { return; }
                if(data[10] != Header_1) { return; }

                int totalHeaderBytes = data[12];
                int registrySize = data[13];
                int registryCount = data[14];
                // The next position is little-endian in bytes 16–17, e.g. 0x18 and 0x00 give 24.
                int nextPosition = (data[17] << 8) + data[16];

                if (totalHeaderBytes >= 70)
                {
                    MaxModules = data[15];
                    ActiveModulesInThisProcessor = data[18];
                    ActiveModulesTotal = data[19];
                    ChangeAddressStatus = data[20];
                    ChangeAddressCounter = data[21];
                    SerialSearchState = data[22];
                    SerialSearchStep = data[23];
                    SerialSearchIndex = data[24];
                    SerialSearchCycle = data[25];
                    SerialSearchPoll = data[26];
                    // Only the lowest bit of byte 30 is used; bytes 27 to 29 are not read.
                    HelloStatus = (data[30] & 0x01) == 0x01;
                    ComCount = data[31];

                    // Six two-byte little-endian values from bytes 32 to 43.
                    uint pos = 32;
                    for (int i = 0; i < 6; i++)
                    {
                        ComSearchAddress[i] = data[pos] + (data[pos + 1] << 8);
                        pos += 2;
                    }
                }

                for (int i = 0; i < registryCount; i++)
                {
                    DeviceInfo devInfo = new DeviceInfo();
                    // Records start right after the header block. For example, with
                    // totalHeaderBytes 70 and registrySize 40, record 2 begins at
                    // DEFAULT_HEADER.Length + 3 + 70 + 80. Fields are read from Data, not from the
                    // data argument.
                    int index = DEFAULT_HEADER.Length + 3 + totalHeaderBytes + (i * registrySize);

                    devInfo.Status = Data[index];
                    devInfo.Port = Data[index + 1];
                    devInfo.IPAddress = Data[index + 2];
                    devInfo.LanveTecID = Data[index + 3] + (Data[index + 4] << 8);
                    devInfo.DeviceID = Data[index + 5] + (Data[index + 6] << 8);
                    devInfo.DevModel = Data[index + 7];
                    devInfo.FWFirstSegment = Data[index + 8];
                    devInfo.FWSecondSegment = Data[index + 9];
                    devInfo.FWThirdSegment = Data[index + 10];
                    // Fixed-width ASCII text, 7 bytes for Model and 10 for ExtendedModel, with NUL
                    // padding removed.
                    devInfo.Model = Encoding.ASCII.GetString(ExtractByteDataFromByteArray(Data, index + 11, 7)).Replace("\0", "");
                    devInfo.ExtendedModel = Encoding.ASCII.GetString(ExtractByteDataFromByteArray(Data, index + 18, 10)).Replace("\0", "");
                    devInfo.SerialFirstSegment = Data[index + 28];
                    devInfo.SerialSecondSegment = Data[index + 29];
                    devInfo.SerialThirdSegment = Data[index + 30];
                    devInfo.SerialFourthSegment = Data[index + 31];
                    devInfo.SerialFifthSegment = Data[index + 32];
                    devInfo.SerialSixthSegment = Data[index + 33];
                    // CRC is big-endian (first byte high), unlike the little-endian fields around
                    // it.
                    devInfo.CRC = (Data[index + 34] << 8) + Data[index + 35];
                    devInfo.EEPROMAddress = Data[index + 36] + (Data[index + 37] << 8);
                    devInfo.Bitmap = Data[index + 38] + (Data[index + 39] << 8);
                    devInfo.ProcessorIP = ipEndPoint.Address.ToString();

                    DeviceInfos.Add(devInfo);
                }
                if(registryCount >= GetConnectedDevicesOnProcessorCallbackObject.MAX_REGISTERS_PER_CALL)
                {
                    ///keeps the connection alive and launches another call to keep ordering the processor
                    RetainedRequest = true;
                    CallCompleted = false;
                    HasNextCall = true;
                    // The next start is the count just received plus the reported position, e.g.
                    // position 24 with 24 records asks for 48.
                    this.NextCall = new GetConnectDevicesOnProcessorCallObject(registryCount + nextPosition);
                    return;
                }
                RetainedRequest = false;
                CallCompleted = true;
                HasNextCall = false;
            }
        }
    }

    /// <summary>
    /// One device record with derived text views. Key joins Serial, Model and ExtendedModel with
    /// slashes, and FWVersion joins the three firmware parts with dots.
    /// </summary>
    public class DeviceInfo
    {
        #region Constructors
        public DeviceInfo()
        {
        }
        #endregion Constructors

        #region Properties
        public string Key { get { return $"{Serial}/{Model}/{ExtendedModel}"; } }
        public string Model { get; set; }
        public string ExtendedModel { get; set; }
        public byte Status { get; set; }
        public int Port { get; set; }
        public byte IPAddress { get; set; }
        public int DeviceID { get; set; }
        public int DevModel { get; set; }
        public int LanveTecID { get; set; }
        public string FWVersion { get { return $"{FWFirstSegment}.{FWSecondSegment}.{FWThirdSegment}"; } }
        public int FWFirstSegment { get; set; }
        public int FWSecondSegment { get; set; }
        public int FWThirdSegment { get; set; }
        public string Serial { get
            {
                // Each segment becomes two uppercase hex digits, e.g. 10, 27, 255 start
                // "0A:1B:FF".
                return $"{SerialFirstSegment:X02}:{SerialSecondSegment:X02}:{SerialThirdSegment:X02}:{SerialFourthSegment:X02}:{SerialFifthSegment:X02}:{SerialSixthSegment:X02}";
            } }
        public byte[] SerialByteArray { get
            {
                // Casting to byte keeps only the low 8 bits. ParseData fills each segment from a
                // single byte, so nothing is lost there.
                return new byte[]
                {
                    (byte)SerialFirstSegment,
                    (byte)SerialSecondSegment,
                    (byte)SerialThirdSegment,
                    (byte)SerialFourthSegment,
                    (byte)SerialFifthSegment,
                    (byte)SerialSixthSegment,
                };
            } }
        public int SerialFirstSegment { get; set; }
        public int SerialSecondSegment { get; set; }
        public int SerialThirdSegment { get; set; }
        public int SerialFourthSegment { get; set; }
        public int SerialFifthSegment { get; set; }
        public int SerialSixthSegment { get; set; }
        public string ProcessorIP { get; set; }
        public int CRC { get; set; }
        public string CRCHexFormatted { get
            {
                // Splits CRC into its high and low bytes: 0x12AB gives "12:AB" here and "18:171"
                // in the decimal form below.
                return $"{(CRC >> 8) & 0xFF:X02}:{(CRC &0xFF):X02}";
            } }
        public string CRCDecimalFormatted
        {
            get
            {
                return $"{(CRC >> 8) & 0xFF}:{(CRC & 0xFF)}";
            }
        }
        public int EEPROMAddress { get; set; }
        public int Bitmap { get; set; }
        /// <summary>
        /// Bit 8 of Bitmap, which ParseData takes from the low bit of the record's byte 39.
        /// </summary>
        public bool Hello { get { return (Bitmap & 0x0100) == 0x0100; } }
        #endregion Properties

        #region Enums
        /// <summary>
        /// Status stays a raw byte; ParseData does not convert it to this enum.
        /// </summary>
        public enum StatusEnum
        {
            STATUS_INATIVO = 0,
            STATUS_ATIVO = 3,
            STATUS_VIRTUAL = 0x04,
            STATUS_ATIVO_E_VIRTUAL = 0x07,
            STATUS_SEARCH = 0x64,
            STATUS_CONFLICT = 0x6E
        }
        #endregion Enums
    }
}
