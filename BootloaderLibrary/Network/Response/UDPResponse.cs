using BootloaderLibrary.Manager;
using BootloaderLibrary.Network.Message;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace BootloaderLibrary.Network.Response
{
    /// <summary>
    /// UDP Query Base Class
    /// </summary>
    public class UDPResponse
    {
        private byte mHeader_0 = 0;
        private byte mHeader_1 = 0;

        // Smarthub UDP Header: H S N _ S - U D P
        public static readonly byte[] DEFAULT_HEADER = { 0x48, 0x53, 0x4E, 0x5F, 0x53, 0x2d, 0x55, 0x44, 0x50 };

        public virtual byte Header_0 { get => mHeader_0; set => mHeader_0 = value; }
        public virtual byte Header_1 { get => mHeader_1; set => mHeader_1 = value; }

        /// <summary>
        /// Overloadable
        /// </summary>
        public virtual void ProcessData(byte[] data)
        {
        }

        /// <summary>
        /// Virtual method could be used to check for 
        /// next query in case we need to stream data on separate UDP packages
        /// per query initiated
        /// </summary>
        public virtual bool HasNextQuery(ref UDPMessage message)
        {
            //Default

            return false;
        }
        
        /// <summary>
        /// Any index outside either array returns false instead of throwing, and so does a null
        /// array.
        /// </summary>
        public static bool ByteArrayCompare(byte[] array1, byte[] array2, int array1StartPos, int array2StartPos, int lenght)
        {
            try
            {
                for (int n = 0; n < lenght; n++)
                {
                    if (array1[array1StartPos + n] != array2[array2StartPos + n])
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty array rather than throwing when the range runs past the end. Example:
        /// length 4 from position 8 of a 10-byte array gives an empty array.
        /// </summary>
        public static byte[] ExtractByteDataFromByteArray(byte[] array, int startPos, int length)
        {
            byte[] returnArray = new byte[length];

            if(startPos > array.Length - 1)
            {
                return new byte[0];
            }

            if (startPos + length > array.Length)
            {
                return new byte[0];
            }

            int cnt = 0;
            for(int n = startPos; n < startPos + length; n++)
            {
                returnArray[cnt] = array[n];
                cnt++;
            }

            return returnArray;
        }

        /// <summary>
        /// Reads from startPos up to the first zero byte or the end of the array, whichever comes
        /// first.
        /// </summary>
        public static string ExtractC_StringFromByteArray(byte[] array, int startPos)
        {
            if (startPos < 0 || startPos >= array.Length)
            {
                return string.Empty; // Invalid startPos provided
            }

            using (var memoryStream = new MemoryStream())
            {
                for (int i = startPos; i < array.Length; i++)
                {
                    if (array[i] == '\0') // Check for null-terminating character
                        break;

                    memoryStream.WriteByte(array[i]);
                }

                memoryStream.Position = 0;
                return Encoding.ASCII.GetString(memoryStream.ToArray());
            }
        }
        public static string ExtractC_UTF8StringFromByteArray(byte[] array, int startPos)
        {
            if (startPos < 0 || startPos >= array.Length)
            {
                return string.Empty; // Invalid startPos provided
            }

            using (var memoryStream = new MemoryStream())
            {
                for (int i = startPos; i < array.Length; i++)
                {
                    if (array[i] == '\0') // Check for null-terminating character
                        break;

                    memoryStream.WriteByte(array[i]);
                }

                memoryStream.Position = 0;
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }
        /// <summary>
        /// Stops at the first zero byte or after length bytes, whichever comes first.
        /// </summary>
        public static string ExtractC_StringFromByteArray(byte[] array, int startPos, int length)
        {
            if (startPos < 0 || startPos >= array.Length)
            {
                return string.Empty; // Invalid startPos provided
            }

            if (startPos + length > array.Length)
            {
                return string.Empty; // Invalid startPos provided
            }

            using (var memoryStream = new MemoryStream())
            {
                for (int i = startPos; i < array.Length && i < startPos + length; i++)
                {
                    if (array[i] == '\0') // Check for null-terminating character
                        break;

                    memoryStream.WriteByte(array[i]);
                }

                memoryStream.Position = 0;
                return Encoding.ASCII.GetString(memoryStream.ToArray());
            }
        }
        public static string ExtractStringFromByteArray(byte[] array, int startPos, int length)
        {
            if (startPos < 0 || startPos >= array.Length)
            {
                return string.Empty; // Invalid startPos provided
            }

            if (startPos + length > array.Length)
            {
                return string.Empty; // Invalid startPos provided
            }

            using (var memoryStream = new MemoryStream())
            {
                // Reads exactly length bytes and does not stop at zero bytes.
                for (int i = startPos; i < startPos + length; i++)
                {
                    memoryStream.WriteByte(array[i]);
                }

                memoryStream.Position = 0;
                return Encoding.ASCII.GetString(memoryStream.ToArray());
            }
        }
        /// <summary>
        /// Returns a 16-bit littleEndian uint value which are placed in two consecutive bytes in the byte array
        /// </summary>
        /// <param name="array">byte array to search in</param>
        /// <param name="startPos">position of 16-bit littleEndian uint value</param>
        public static int ExtractLittleEndianFromByteArray(byte[] array, int startPos)
        {
            if (startPos < 0 || startPos + 1 >= array.Length)
            {
                return 0; // Invalid startPos provided
            }

            // Example: bytes 34 12 give 0x1234, which is 4660.
            return array[startPos] + (array[startPos + 1] << 8);
        }

        /// <summary>
        /// Return a unix timestamp from bytes in byte array (Unix Epoch has been stripped out)
        /// </summary>
        public static DateTime ExtractUnixTimestampFromByteArray(byte[] array, int startPos)
        {
            if (startPos < 0 || startPos + 5 >= array.Length)
            {
                return DateTime.MinValue; // Invalid startPos provided
            }

            // Only bytes +2 to +5 are used, as a big-endian count of seconds after the Unix
            // epoch; bytes +0 and +1 are ignored.
            long offset = ((long)array[startPos + 2] << 24) + ((long)array[startPos + 3] << 16) + ((long)array[startPos + 4] << 8) + array[startPos + 5];

            return (DateTime.UnixEpoch + TimeSpan.FromSeconds(offset));
        }

        public static DateTime ExtractTimestampFromByteArray(byte[] array, int startPos)
        {
            if (startPos < 0 || startPos + 5 >= array.Length)
            {
                return DateTime.MinValue; // Invalid startPos provided
            }

            try
            {

                // Builds text of the form "month.day hour:min:sec.fraction" from bytes +1, +0, +2,
                // +3, +4 and +5, parsed under en-US rules; any parse failure returns
                // DateTime.MinValue.
                return DateTime.Parse(array[startPos + 1].ToString() + "." + array[startPos].ToString() + " " + array[startPos + 2].ToString() + ":" + array[startPos + 3].ToString() + ":" + array[startPos + 4].ToString() + "." + array[startPos + 5].ToString(), new CultureInfo("en-US"));
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }
    }
}
