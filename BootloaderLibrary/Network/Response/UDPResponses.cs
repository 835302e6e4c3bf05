/*
 * Reply classes that turn a received UDP byte array into typed values. Each ProcessData override
 * calls base.ProcessData first and then, when the array has at least three bytes and byte 0 is 1,
 * copies fixed byte positions into properties. Two classes also override Header_0 and Header_1
 * with their own fields, with header 0 starting at 3.
 */
namespace BootloaderLibrary.Network.Response
{
    public class UDPResponseBootExitBootloader : UDPResponse
    {
        private int _bootloaderMajorVersion;
        private int _bootloaderMinorVersion;

        public UDPResponseBootExitBootloader()
        {
        }

        public int BootInfoMajorVersion { get => _bootloaderMajorVersion; set => _bootloaderMajorVersion = value; }

        public int BootInfoMinorVersion { get => _bootloaderMinorVersion; set => _bootloaderMinorVersion = value; }

        /// <summary>
        /// Byte 4 becomes the major version and byte 5 the minor version, each widened from byte to
        /// int.
        /// </summary>
        public override void ProcessData(byte[] data)
        {
            base.ProcessData(data);
            if (data.Length >= 3 && data[0] == 1)
            {
                BootInfoMajorVersion = data[4];
                BootInfoMinorVersion = data[5];
            }
        }
    }

    public class UDPResponseBootReadDeviceModel : UDPResponse
    {
        private int _bootloaderCode;

        public UDPResponseBootReadDeviceModel()
        {
        }

        public int BootloaderCode { get => _bootloaderCode; set => _bootloaderCode = value; }

        /// <summary>
        /// The code comes from byte 2 alone. When byte 0 is not 1 or the array is shorter than
        /// three bytes, BootloaderCode keeps its last value, which starts at 0.
        /// </summary>
        public override void ProcessData(byte[] data)
        {
            base.ProcessData(data);
            if (data.Length >= 3 && data[0] == 1)
            {
                BootloaderCode = data[2];
            }
        }
    }

    /// <summary>
    /// No decoding is added, so a reply carries only what base.ProcessData keeps.
    /// </summary>
    public class UDPResponseBootSendFirmwareData : UDPResponse
    {
        public UDPResponseBootSendFirmwareData()
        {
        }

        public override void ProcessData(byte[] data)
        {
            base.ProcessData(data);
        }
    }

    public class UDPResponseBootVerifyFlash : UDPResponse
    {
        private ushort _crc;

        public UDPResponseBootVerifyFlash()
        {
        }

        public ushort CRC { get => _crc; set => _crc = value; }
        public override void ProcessData(byte[] data)
        {
            base.ProcessData(data);
            if (data.Length >= 3 && data[0] == 1)
            {
                // Byte 3 is the low byte and byte 4 the high byte, so the value is little-endian.
                // For example, data[3]=0x34 and data[4]=0x12 give 0x1234.
                CRC = (ushort)(((data[4] << 8) & 0xFF00) | (data[3] & 0xFF));
            }
        }
    }

    public class UDPResponseQueryBootInfo : UDPResponse
    {
        private int _bootloaderMajorVersion;
        private int _bootloaderMinorVersion;

        public UDPResponseQueryBootInfo()
        {
        }

        public int BootInfoMajorVersion { get => _bootloaderMajorVersion; set => _bootloaderMajorVersion = value; }

        public int BootInfoMinorVersion { get => _bootloaderMinorVersion; set => _bootloaderMinorVersion = value; }

        public override void ProcessData(byte[] data)
        {
            base.ProcessData(data);
            if (data.Length >= 3 && data[0] == 1)
            {
                BootInfoMajorVersion = data[4];
                BootInfoMinorVersion = data[5];
            }
        }
    }

    /// <summary>
    /// There is no ProcessData override here, so ProcessorInfo stays null unless a caller sets it.
    /// </summary>
    public class UDPResponseQuerySmarthubModel : UDPResponse
    {
        private ProcessorInfo _processorInfo;
        /// <summary>
        /// Header_0 starts at 3 and Header_1 at 0 for each instance; both can be changed through
        /// the overriding properties.
        /// </summary>
        private byte _header_0 = 3;
        private byte _header_1;

        public UDPResponseQuerySmarthubModel()
        {
        }

        public ProcessorInfo ProcessorInfo { get => _processorInfo; set => _processorInfo = value; }

        public override byte Header_0 { get => _header_0; set => _header_0 = value; }

        public override byte Header_1 { get => _header_1; set => _header_1 = value; }
    }

    public class UDPResponseRebootSmarthub : UDPResponse
    {
        /// <summary>
        /// The field is named _modelInfo but is exposed as ProcessorInfo, and ProcessData does not
        /// fill it.
        /// </summary>
        private ProcessorInfo _modelInfo;
        private byte _header_0 = 3;
        private byte _header_1;
        public UDPResponseRebootSmarthub()
        {
        }

        public ProcessorInfo ProcessorInfo { get => _modelInfo; set => _modelInfo = value; }

        public override byte Header_0 { get => _header_0; set => _header_0 = value; }

        public override byte Header_1 { get => _header_1; set => _header_1 = value; }

        public override void ProcessData(byte[] data)
        {
            base.ProcessData(data);
        }
    }
}
