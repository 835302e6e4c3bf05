using System;
using System.Collections.Generic;

namespace BootloaderLibrary.File {
    /// <summary>
    /// Only stores values; nothing here computes the CRC, start address or length, so each keeps
    /// its default until set.
    /// </summary>
    public class FirmwareFile {
        /// <summary>
        /// This is a list of the file contents as 8-bit byte arrays.  
        /// The byte arrays don't include the start of line ':'.                                       
        /// </summary>
        private List<byte[]> _fileLines = new List<byte[]>();
        
        /// <summary>
        /// Calculated CRC of the firmware file.
        /// </summary>
        private ushort _fileCRC;
        
        /// <summary>
        /// Calculated start address of the firmware file. 
        /// </summary>
        private uint _startAddress;
        
        /// <summary>
        /// Calculated length of the firmware file.
        /// </summary>
        private uint _length;
        
        /// <summary>
        /// GUID identifying the hardware this firmware is for. 
        /// </summary>
        private Guid _guid;
        
        /// <summary>
        /// The bootloader code of this firmware file.
        /// </summary>
        private int _bootloaderCode;

        public FirmwareFile() {
        }

        /// <summary>
        /// The getter returns the internal list itself, not a copy, so callers that add or remove
        /// lines change this file's contents.
        /// </summary>
        public List<byte[]> Lines {
            get { return _fileLines; }
            // Replaces the list reference as given; a null value is stored, and later reads of
            // Lines then return null.
            set { _fileLines = value; }
        }

        public ushort FileCrc {
            get { return _fileCRC; }
            set { _fileCRC = value; }
        }

        public uint StartAddress {
            get { return _startAddress; }
            set { _startAddress = value; }
        }

        public uint Lenght {
            get { return _length; }
            set { _length = value; }
        }

        public Guid Guid {
            get { return _guid; }
            set { _guid = value; }
        }

        public int bootloaderCode {
            get { return _bootloaderCode; }
            set { _bootloaderCode = value; }
        }
    }
}
