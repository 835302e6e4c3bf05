/*
 * Base class for outgoing UDP packets. It holds the retry and timeout settings and builds the data
 * buffer. Each subclass overrides GetNextDataBlock to fill dataBuffer and usually to frame it with
 * InsertSOH_EOT_DLE_ByteOnPackage. Subclasses may also override HasNextQuery to send more than one
 * packet per message. The retry, timeout and header properties are virtual, so subclasses replace
 * them with their own backing fields and defaults.
 */
using BootloaderLibrary.Manager;
using BootloaderLibrary.Network.Response;

namespace BootloaderLibrary.Network.Message
{
    public class UDPMessage
    {
        /// <summary>
        /// Only the first member and READ_CRC have fixed numbers, so ERASE_FLASH is 4, JUMP_TO_APP
        /// is 5 and WRITE_TO_FLASH is 8.
        /// </summary>
        public enum UDPMessageTypeEnum
        {
            QUERY_BOOT_INFO,
            QUERY_DEV_MODEL,
            SWITCH_TO_BOOTLOADER_MODE,
            SWITCH_TO_NORMAL_MODE,
            ERASE_FLASH,
            JUMP_TO_APP,
            ENABLE_CYPHER,
            READ_CRC = 7,
            WRITE_TO_FLASH
        }

        /// <summary>
        /// SOH and EOT mark the start and end of a framed packet. DLE escapes any payload byte
        /// equal to one of these three values.
        /// </summary>
        protected const byte SOH = 0x01;
        protected const byte EOT = 0x04;
        protected const byte DLE = 0x10;

        private byte mHeader_0 = 0;
        private byte mHeader_1 = 0;
        private UDPMessageTypeEnum mUDPMessageType;
        private int mRetryCount = 0;

        public bool IsMultiCall = false;

        // Smarthub UDP Header: H S N _ S - U D P
        public static readonly byte[] DEFAULT_HEADER = { 0x48, 0x53, 0x4E, 0x5F, 0x53, 0x2d, 0x55, 0x44, 0x50 };

        protected byte[] dataBuffer = new byte[0];
        private int mMaxRetries = 3;
        private bool mTimeoutEnable = true;
        private int mTimeout = 5000;

        public virtual byte Header_0 { get => mHeader_0; set => mHeader_0 = value; }
        public virtual byte Header_1 { get => mHeader_1; set => mHeader_1 = value; }
        public byte[] DataBuffer { get => dataBuffer; set => dataBuffer = value; }
        public UDPMessageTypeEnum UDPMessageType { get => mUDPMessageType; set => mUDPMessageType = value; }
        public int RetryCount { get => mRetryCount; set => mRetryCount = value; }
        public virtual int MaxRetries { get => mMaxRetries; set => mMaxRetries = value; }
        public virtual bool TimeoutEnable { get => mTimeoutEnable; set => mTimeoutEnable = value; }
        public virtual int Timeout { get => mTimeout; set => mTimeout = value; }

        /// <summary>
        /// The default of false means one GetNextDataBlock call per message.
        /// </summary>
        public virtual bool HasNextQuery(ref UDPMessage message)
        {
            //Default

            return false;
        }

        /// <summary>
        /// Always implement in subclass
        /// </summary>
        /// <returns>Properly packeted and encoded UDP Message data buffer</returns>
        public virtual byte[] GetNextDataBlock()
        {
            return dataBuffer;
        }
        /// <summary>
        /// Builds SOH, then each payload byte with a DLE in front of any byte that equals SOH, EOT
        /// or DLE, then EOT. For example, {0x01, 0x05} becomes {0x01, 0x10, 0x01, 0x05, 0x04}.
        /// </summary>
        protected static byte[] InsertSOH_EOT_DLE_ByteOnPackage(byte[] dataBuf)
        {
            byte[] bufTmp = new byte[1024];

            int n;
            int cnt = 0;

            //Insert 0x01 on front if newPackage
            bufTmp[cnt++] = SOH;

            for (n = 0; n < dataBuf.Length; n++)
            {
                //Check for needed DLE insertions
                if (dataBuf[n] == SOH || dataBuf[n] == EOT || dataBuf[n] == DLE)
                {
                    bufTmp[cnt++] = DLE;
                }

                bufTmp[cnt++] = dataBuf[n];
            }

            //Insert 0x04 on end of package (cnt are already pointed to right index after 'for'
            bufTmp[cnt++] = EOT;

            // The result is trimmed to the bytes actually written in the 1024-byte work buffer.
            byte[] returnBuf = new byte[cnt];

            for (n = 0; n < cnt; n++)
            {
                returnBuf[n] = bufTmp[n];
            }
            return returnBuf;
        }

        /// <summary>
        /// Returns null if either input is null. Otherwise it returns array1 followed by array2, so
        /// {1, 2} and {3} give {1, 2, 3}.
        /// </summary>
        protected static byte[] CombineByteArray(byte[] array1, byte[] array2)
        {
            if (array1 == null || array2 == null)
            {
                return null;
            }

            byte[] returnArray = new byte[array1.Length + array2.Length];

            int index1 = 0;

            for (index1 = 0; index1 < array1.Length; index1++)
            {
                returnArray[index1] = array1[index1];
            }

            for (int index2 = 0; index2 < array2.Length; index2++)
            {
                returnArray[index1] = array2[index2];
                index1++;
            }

            return returnArray;
        }
    }
}
