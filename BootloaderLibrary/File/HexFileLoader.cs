using FirmwareModel.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Linq;

namespace BootloaderLibrary.File {
    /// <summary>
    /// Loader class for firmware files used with the bootloader.
    /// Firmware files must be encoded using the Intel 32 Hex record format.  
    /// See https://en.wikipedia.org/wiki/Intel_HEX for details about the format.
    /// </summary>
    public class HexFileLoader {
        /// <summary>
        /// Constructor.
        /// </summary>
        public HexFileLoader() {
        }

        /// <summary>
        /// Open the specified firmware file and parse the firmware.  Builds a FirmwareFile object with
        /// firmware details.
        /// </summary>
        /// <param name="filename">The complete path to the firmware file to open.</param>
        /// <returns>A FirmwareFile object with decoded firmware file details.</returns>
        public FirmwareFile OpenFile(string filename) {
            return OpenFile(filename, false);
        }

        /// <summary>
        /// Open the specified firmware file and parse the firmware.  Builds a FirmwareFile object with
        /// firmware details.
        /// </summary>
        /// <param name="filename">The complete path to the firmware file to open.</param>
        /// <param name="encrypted">Is the specified file encrypted?  True or False</param>
        /// <returns>A FirmwareFile object with decoded firmware file details.</returns>
        public FirmwareFile OpenFile(string filename, bool encrypted) {
            FirmwareFile firmwareFile = new FirmwareFile();

            if (System.IO.File.Exists(filename)) {
                using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 0, useAsync: true))
                using (StreamReader streamReader = new StreamReader(fileStream, Encoding.UTF8, false, 1024, false)) {
                    while (!streamReader.EndOfStream) {
                        string record = streamReader.ReadLine();
                        if (record != null) {
                            firmwareFile.Lines.Add(ConvertHexTextRecordToByteArray(ref record));
                        }
                    }
                }
            } else {
                throw new FileNotFoundException("Firmware file not found.", filename);
            }

            ParseFirmwareFile(ref firmwareFile);

            return firmwareFile;
        }
        public FirmwareFile OpenFileFromPackage(string packageFilePath, int bootloaderCode, Guid hardwareGuid) {
            FirmwareFile firmwareFile = new FirmwareFile();
            using (var packageStream = new FileStream(packageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 0, useAsync: false)) { 
                using var archive = new ZipArchive(packageStream, ZipArchiveMode.Read);

                var manifestEntry = archive.GetEntry("manifest.json")
                    ?? throw new Exception("manifest.json not found in package.");

                FirmwareManifest manifest;
                using (var manifestStream = manifestEntry.Open()) {
                    manifest = System.Text.Json.JsonSerializer.Deserialize<FirmwareManifest>(manifestStream);
                }
                if(manifest == null)
                    throw new Exception("manifest.json is invalid.");

                FirmwareModel.Model.FirmwareFile selectedFile = null;
                List<FirmwareModel.Model.FirmwareFile> filesWithBLKey = new List<FirmwareModel.Model.FirmwareFile>();
                foreach(var file in manifest.Files) {
                    if(file.BootloaderCode == bootloaderCode) {
                        filesWithBLKey.Add(file);
                    }
                }
                if(filesWithBLKey.Count == 1) {
                    selectedFile = filesWithBLKey[0];
                } else if(filesWithBLKey.Count > 1) {
                    foreach(var file in filesWithBLKey) {
                        if(file.Guid == hardwareGuid) {
                            selectedFile = file;
                            break;
                        }
                    }
                }

                if(selectedFile == null)
                    throw new Exception("No firmware files for this hardware in package.");

                firmwareFile.bootloaderCode = selectedFile.BootloaderCode;
                firmwareFile.Guid = selectedFile.Guid;

                var otapEntry = archive.GetEntry(selectedFile.FileName)
                    ?? throw new Exception($"{selectedFile.FileName} not found in package.");

                using (Aes aes = Aes.Create()) {
                    // Set key and IV (secret must match the one used when encrypting
                    aes.KeySize = 256;
                    aes.Key = Convert.FromBase64String("kyVIoIMWgdrX70LNji5ph3hcB0UbDnOjkh57hCzkbt4=");
                    aes.IV =  new byte[] {0x86, 0x96, 0x4B, 0x7C, 0xEF, 0xAB, 0x6E, 0x6E, 0xDF, 0xCD, 0xEF, 0xF0, 0x29, 0x3B, 0x31, 0x42};
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;

                    using var otapFileStream = otapEntry.Open();
                    using var cs = new CryptoStream(otapFileStream, aes.CreateDecryptor(aes.Key, aes.IV), CryptoStreamMode.Read);
                    using (StreamReader sr = new StreamReader(cs)) {
                        while(!sr.EndOfStream) {
                            string record = sr.ReadLine();
                            if(record != null) {
                                firmwareFile.Lines.Add(ConvertHexTextRecordToByteArray(ref record));
                            }
                        }
                    }
                }

            }

            ParseFirmwareFile(ref firmwareFile);

            return firmwareFile;
        }

        /// <summary>
        /// Convert a text record index32 hex file into an array of bytes.
        /// </summary>
        /// <param name="s">A reference to the string containing the hex file text record to convert.</param>
        /// <returns>An array of bytes containing the converted record.</returns>
        private byte[] ConvertHexTextRecordToByteArray(ref string s) {
            //Check that there is a starting ':'
            if(!s.StartsWith(":")) {
                throw new Exception("Firmware file does not appear to be a valid Intel HEX32 file (missing starting \":\").");
            }

            //Strip away the starting ':' and convert the new string to a byte array
            byte[] result = ConvertHexTextRecordToByteArray(s.Replace(":", string.Empty));

            VerifyIndexChecksum(result);
            
            return result;
        }
        
        /// <summary>
        /// Convert a text record of an index32 hex file to a byte array
        /// </summary>
        /// <param name="String">String containing a text record of an Index32 hex file to convert to a byte array</param>
        /// <returns>An array of bytes representing the specified text record</returns>
        private byte[] ConvertHexTextRecordToByteArray(string String)
        {
            // See http://stackoverflow.com/questions/321370/convert-hex-string-to-byte-array
            if (String.Length % 2 != 0)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "The specified record [{0}] is an invalid length.", String));
            }

            byte[] Record = new byte[String.Length / 2];

            for (int Index = 0; Index < Record.Length; Index++)
            {
                string SubStr = String.Substring(Index * 2, 2);

                Record[Index] = byte.Parse(SubStr,
                               System.Globalization.NumberStyles.HexNumber,
                               CultureInfo.InvariantCulture);
            }

            return Record;
        }

        /// <summary>
        /// Check the index32 hexfile record checksum of the specified byte array.
        /// </summary>
        /// <param name="record">Byte array containing an index32 hex file record</param>
        private static void VerifyIndexChecksum(byte[] record) {
            byte checkSum = 0;

            for(int i = 0; i < record.Length - 1; i++) {
                checkSum += record[i];
            }

            checkSum = (byte)(256 - checkSum);

            if(checkSum != record[record.Length - 1]) {
                throw new Exception("Index32 hex record checksum does not match calculated checksum.");
            }
        }
        
        /// <summary>
        /// Holds the state of the hex records while the firmware file is parsed.
        /// </summary>
        private struct HexRecord {
            /// <summary>
            /// Length of the data in the record
            /// </summary>
            public byte ByteCount;

            /// <summary>
            /// Address offset or 16-bit address for the data payload to follow
            /// for data records.
            /// </summary>
            public uint Address;

            /// <summary>
            /// End address of the firmware data.  This is the highest calculated
            /// firmware address based on the record address and record length.
            /// </summary>
            public uint MaxAddress;

            /// <summary>
            /// Start address of the firmware data.  This is the lowest calculated
            /// firmware address of all data records.
            /// </summary>
            public uint MinAddress;

            /// <summary>
            /// Record type of the firmware hex record
            /// </summary>
            public byte RecordType;

            /// <summary>
            /// Data payload of a record.
            /// </summary>
            public byte[] Data;

            /// <summary>
            /// Extended linear address of the data to follow, also known as the
            /// high address or address bits 16-31.  This address is only present and 
            /// relevant for Extended Linear Address records (HEX RECORD TYPE == 0x04) 
            /// </summary>
            public uint linearBase;

            /// <summary>
            /// Extended segment adress of the data to follow, This address is only 
            /// present and relevant for Extended Segment Address records (HEX RECORD TYPE == 0x02) 
            /// </summary>
            public uint segmentBase;

            public byte Reserved;
        }

        /// <summary>
        /// This method parses the firmware records in the specified firmware file's lines and
        /// builds the file's CRC and addressing information.  The file argument is changed by 
        /// the method.
        /// </summary>
        private static void ParseFirmwareFile(ref FirmwareFile file) {
            HexRecord hexRecord = default(HexRecord);

            uint endAddress = 0;
            uint startAddress = 0;
            
            byte[] raw_fw_array = new byte[0x500000];
            for(int i = 0; i < raw_fw_array.Length;i++) {
                raw_fw_array[i] = 0xff;
            }
            hexRecord.MaxAddress = 0;
            hexRecord.MinAddress = UInt32.MaxValue;
            for(int i = 0; i < file.Lines.Count; i++) {
                byte[] record = file.Lines[i];

                hexRecord.ByteCount = record[0];
                hexRecord.RecordType = record[3];
                hexRecord.Data = SubArray(record, 4, 0);

                switch(hexRecord.RecordType) {

                    case RecordTypeCode.Data:
                        hexRecord.Address = ((((UInt32)record[1]) << 8) & 0xFF00) | (((UInt32)record[2]) & 0x00FF);
                        hexRecord.Address += hexRecord.linearBase + hexRecord.segmentBase;

                        UInt32 MappedAddress = GetMappedAddress(hexRecord.Address);
                        if(MappedAddress >= 0x9FC00000)
                            break;


                        //Update the end address and length for the new data record
                        if(hexRecord.MaxAddress < (MappedAddress + hexRecord.ByteCount)) {
                            hexRecord.MaxAddress = (MappedAddress + hexRecord.ByteCount);
                        }

                        //Update the start address
                        if(hexRecord.MinAddress > MappedAddress) {
                            hexRecord.MinAddress = MappedAddress;
                        }

                        UInt32 copyStart = Physical2Virtual(MappedAddress);
                        int ri = 0;
                        for(UInt32 q = copyStart; q < copyStart + hexRecord.ByteCount; q++) {
                            raw_fw_array[q] = hexRecord.Data[ri++];
                        }
                        break;

                    case RecordTypeCode.ExtendedSegmentAddress:
                        //Update the extended segment address
                        hexRecord.segmentBase = (UInt32)((hexRecord.Data[0] << 12) & 0xff000) | (UInt32)((hexRecord.Data[1] << 4) & 0xff0);
                        hexRecord.linearBase = 0;
                        break;

                    case RecordTypeCode.ExtendedLinearAddress:
                        //Update the extended linear address
                        hexRecord.linearBase = (UInt32)(((hexRecord.Data[0] << 24) & 0xff000000) | (hexRecord.Data[1] << 16) & 0x00ff0000);
						hexRecord.segmentBase = 0;
                        break;

                    default:
                        hexRecord.segmentBase = 0;
                        hexRecord.linearBase = 0;
                        break;
                }
            }

            //4-byte align
            hexRecord.MinAddress = hexRecord.MinAddress - (hexRecord.MinAddress & 0x3);

            //4-byte align
            hexRecord.MaxAddress = (hexRecord.MaxAddress + 0x3) & ~0x3u;

            startAddress = hexRecord.MinAddress;
            endAddress = hexRecord.MaxAddress;

            UInt32 startOffset = Physical2Virtual(startAddress);

            byte[] calcData = SubArray(raw_fw_array, startOffset, endAddress - startAddress);


            //Update the file information for the parsed file.
            file.StartAddress = startAddress;
            file.Lenght = endAddress - startAddress;
            file.FileCrc = CRCCalculator.CalculateCRC(calcData);
        }

        /// <summary>
        /// Physical2Virtual: Maps a physical address starting at 0x9D000000 to an offset in the firmware buffer.
        /// </summary>
        /// <param name="phy_address"></param>
        /// <returns></returns>
        private static UInt32 Physical2Virtual(UInt32 phy_address) {
            return phy_address - 0x9D000000;
        }

        /// <summary>
        /// GetMappedAddress - sets the highest address bit of the specified address.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private static UInt32 GetMappedAddress(UInt32 address) {
            return address | (0x80000000 & 0xf0000000);
        }

        /// <summary>
        /// Copy a sub array of bytes into a new array.
        /// </summary>
        /// <param name="data">The source byte array.</param>
        /// <param name="startIndex">The source byte array index to start copying from.</param>
        /// <param name="length">The number of bytes to copy.</param>
        /// <returns></returns>
        private static byte[] SubArray(byte[] data, UInt32 startIndex, UInt32 length) {
            UInt32 len = length == 0 ? (UInt32)(data.Length - startIndex) : length;
            byte[] result = new byte[len];

            UInt32 j = 0;
            for(UInt32 i = startIndex; j < len; i++) {
                result[j++] = data[i];
            }
            return result;
        }
    }
}
