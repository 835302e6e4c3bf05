/*
 * Base for reply handlers: it holds the raw reply, the sender's endpoint, the two command bytes a
 * reply must carry and two completion flags. It also has static helpers that pull bytes, strings,
 * integers and timestamps out of a received buffer. ParseData(data, endpoint) records the endpoint
 * and then calls the one-argument ParseData, so a subclass can override either form. Most helpers
 * return an empty array, an empty string, 0 or DateTime.MinValue for an out-of-range request
 * instead of throwing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace MelteLor.Callbacks
{
	public abstract class CallbackObject
	{
		public delegate void CallBackStatusFeedBack(int current, int total);

		/// <summary>
		/// Nine-byte prefix that a reply must start with. The callbacks compare reply bytes 0–8
		/// against it, and the command bytes follow at offsets 9 and 10.
		/// </summary>
		public static readonly byte[] DEFAULT_HEADER = new byte[9] { 72, 83, 78, 95, 83, 45, 85, 68, 80 };

		/// <summary>
		/// Reply command bytes. Subclasses override them with defaults, and their ParseData
		/// requires data[9] == Header_0 and data[10] == Header_1.
		/// </summary>
		public virtual byte Header_0 { get; set; }

		public virtual byte Header_1 { get; set; }

		/// <summary>
		/// Subclass ParseData sets both flags on a matching reply: RetainedRequest to false and
		/// CallCompleted to true.
		/// </summary>
		public bool RetainedRequest { get; set; }

		public bool CallCompleted { get; set; }

		public byte[] Data { get; set; }

		public IPEndPoint IPEndPoint { get; set; }

		public virtual bool HasNextCall { get; set; }

		public virtual MelteLor.Calls.CallObject NextCall { get; set; }

		public CallBackStatusFeedBack CallbackStatusFeedBackDelegate { get; set; }

		/// <summary>
		/// The base version only stores the buffer. An override of this one-argument form is also
		/// reached through the two-argument form below.
		/// </summary>
		public virtual void ParseData(byte[] data)
		{
			this.Data = data;
		}

		public virtual void ParseData(byte[] data, IPEndPoint ipEndPoint)
		{
			// The endpoint is stored before dispatch, so an override of the one-argument ParseData
			// can already read IPEndPoint.
			this.IPEndPoint = ipEndPoint;
			this.ParseData(data);
		}

		/// <summary>
		/// Compares lenght bytes, starting at each array's own start position. Any exception, such
		/// as an index past either array's end or a null array, becomes false instead of
		/// propagating. A lenght of 0 compares nothing and returns true.
		/// </summary>
		public static bool ByteArrayCompare(byte[] array1, byte[] array2, int array1StartPos, int array2StartPos, int lenght)
		{
			try
			{
				for (int i = 0; i < lenght; i++)
				{
					if (array1[array1StartPos + i] != array2[array2StartPos + i])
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
		/// Copies length bytes starting at startPos into a new array. Example: a 10-byte array with
		/// startPos 8 and length 3 fails the second check (11 &gt; 10) and yields an empty array. A
		/// startPos past the last index also yields an empty array.
		/// </summary>
		public static byte[] ExtractByteDataFromByteArray(byte[] array, int startPos, int length)
		{
			byte[] ret = new byte[length];
			if (startPos > array.Length - 1)
			{
				return new byte[0];
			}
			if (startPos + length > array.Length)
			{
				return new byte[0];
			}
			int j = 0;
			for (int i = startPos; i < startPos + length; i++)
			{
				ret[j] = array[i];
				j++;
			}
			return ret;
		}

		/// <summary>
		/// Reads bytes from startPos up to, but not including, the first zero byte or the end of
		/// the array. Bytes above 127 decode as '?' under ASCIIEncoding.
		/// </summary>
		public static string ExtractC_StringFromByteArray(byte[] array, int startPos)
		{
			if (startPos < 0 || startPos >= array.Length)
			{
				return "";
			}
			using MemoryStream ms = new MemoryStream();
			for (int i = startPos; i < array.Length; i++)
			{
				if (array[i] == 0)
				{
					break;
				}
				ms.WriteByte(array[i]);
			}
			ms.Position = 0L;
			return ASCIIEncoding.ASCII.GetString(ms.ToArray());
		}

		/// <summary>
		/// Same zero-terminated scan, but it decodes as UTF-8, so multi-byte characters survive. A
		/// zero byte still ends the string.
		/// </summary>
		public static string ExtractC_UTF8StringFromByteArray(byte[] array, int startPos)
		{
			if (startPos < 0 || startPos >= array.Length)
			{
				return "";
			}
			using MemoryStream ms = new MemoryStream();
			for (int i = startPos; i < array.Length; i++)
			{
				if (array[i] == 0)
				{
					break;
				}
				ms.WriteByte(array[i]);
			}
			ms.Position = 0L;
			return UTF8Encoding.UTF8.GetString(ms.ToArray());
		}

		/// <summary>
		/// Bounded form: it stops at the first zero byte or after length bytes, whichever comes
		/// first. It returns an empty string if startPos + length runs past the array. Example:
		/// bytes 'A', 'B', 0, 'C' with length 4 give AB.
		/// </summary>
		public static string ExtractC_StringFromByteArray(byte[] array, int startPos, int length)
		{
			if (startPos < 0 || startPos >= array.Length)
			{
				return "";
			}
			if (startPos + length > array.Length)
			{
				return "";
			}
			using MemoryStream ms = new MemoryStream();
			for (int i = startPos; i < array.Length && i < startPos + length; i++)
			{
				if (array[i] == 0)
				{
					break;
				}
				ms.WriteByte(array[i]);
			}
			ms.Position = 0L;
			return ASCIIEncoding.ASCII.GetString(ms.ToArray());
		}

		/// <summary>
		/// Unlike the C-string readers, this copies exactly length bytes with no stop at zero.
		/// Embedded zero bytes appear as '\0' characters in the result.
		/// </summary>
		public static string ExtractStringFromByteArray(byte[] array, int startPos, int length)
		{
			if (startPos < 0 || startPos >= array.Length)
			{
				return "";
			}
			if (startPos + length > array.Length)
			{
				return "";
			}
			using MemoryStream ms = new MemoryStream();
			for (int i = startPos; i < startPos + length; i++)
			{
				ms.WriteByte(array[i]);
			}
			ms.Position = 0L;
			return ASCIIEncoding.ASCII.GetString(ms.ToArray());
		}

		public static int ExtractLittleEndianFromByteArray(byte[] array, int startPos)
		{
			if (startPos < 0 || startPos + 1 >= array.Length)
			{
				return 0;
			}
			// Low byte first. Example: bytes 0x34, 0x12 give 0x1234 = 4660. A buffer with fewer
			// than two bytes from startPos returns 0, which looks the same as a real zero.
			return array[startPos] + (array[startPos + 1] << 8);
		}

		/// <summary>
		/// Bytes 2–5 form a big-endian count of seconds after the Unix epoch. Bytes 0–1 are
		/// ignored. For example, 60 gives one minute past the epoch.
		/// </summary>
		public static DateTime ExtractUnixTimestampFromByteArray(byte[] array, int startPos)
		{
			if (startPos < 0 || startPos + 5 >= array.Length)
			{
				return DateTime.MinValue;
			}
			long seconds = ((long)array[startPos + 2] << 24) + ((long)array[startPos + 3] << 16) + ((long)array[startPos + 4] << 8) + array[startPos + 5];
			// DateTime.UnixEpoch is UTC, so the result has DateTimeKind.Utc.
			return DateTime.UnixEpoch + TimeSpan.FromSeconds(seconds);
		}

		/// <summary>
		/// Reads six bytes: day, month, years after 2000, hour, minute and second. They are joined
		/// as month/day/year h:m:s and parsed with en-US rules. Out-of-range values such as month
		/// 13 make Parse throw, and that is returned as DateTime.MinValue. A buffer too short for
		/// six bytes also returns DateTime.MinValue.
		/// </summary>
		public static DateTime ExtractTimestampFromByteArray(byte[] array, int startPos)
		{
			if (startPos < 0 || startPos + 5 >= array.Length)
			{
				return DateTime.MinValue;
			}
			try
			{
				return DateTime.Parse(array[startPos + 1].ToString() + "/" + array[startPos].ToString() + "/" + (2000 + array[startPos + 2]).ToString() + " " + array[startPos + 3].ToString() + ":" + array[startPos + 4].ToString() + ":" + array[startPos + 5].ToString(), new CultureInfo("en-US"));
			}
			catch (Exception)
			{
				return DateTime.MinValue;
			}
		}
	}
}
