using HsTransferProtocolLibrary.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Resources;

namespace HsTransferProtocolLibrary.Packages
{ 
    public class FastLoadPackge
    {
        private static ResourceManager resourceManager = FastLoadPackgeStrings.ResourceManager;
        /// <summary>
        /// Each IP address gets one image builder, cached for the life of the process. The
        /// dictionary is static and has no locking.
        /// </summary>
        private static Dictionary<string, FastLoadPackge> fastLoadPackages = new Dictionary<string, FastLoadPackge>();

		private int DevicesCount;
		private int BeginingDevicePointer;
		private int DataCurrentPos;

		/// <summary>
		/// Expected array size of full fastload image
		/// </summary>
		private byte[] FastLoadImage;

		/// <summary>
		/// Expected array size containing all devices objects
		/// </summary>
        private List<FastLoadObject> fastLoadObjects = null;

        public static void ClearFastLoadPackages()
        {
            fastLoadPackages.Clear();
        }

        /// <summary>
        /// Every call with the same ip returns the same instance and its accumulated state.
        /// ClearFastLoadPackages drops all of them.
        /// </summary>
        public static FastLoadPackge PackageInstance(string ip)
        {
            if (fastLoadPackages.ContainsKey(ip))
                return fastLoadPackages[ip];

            else
            {
                FastLoadPackge fastLoadPackge = new FastLoadPackge();
                fastLoadPackages.Add(ip, fastLoadPackge);
                return fastLoadPackge;
            }
        }
        
        private FastLoadPackge()
        {
            FastLoadImage = new byte[Defines.FASTLOAD_IMAGE_SIZE];
            fastLoadObjects = new List<FastLoadObject>();
            StartUploadImageHeader();
        }

        public byte[] GetFastLoadImage()
        {
            // Only the bytes written so far are returned. The returned array is a copy.
            byte[] partial = new byte[DataCurrentPos];
            Array.Copy(FastLoadImage, 0, partial, 0, DataCurrentPos);
            return partial;
        }

        /// <summary>
        /// Returns the current size of the FastLoadImage sum of all device sizes available.
        /// </summary>
        /// <returns>FastLoadImage total size</returns>
        public int GetFastLoadImageSize()
        {
            return DataCurrentPos;
        }
        

        /// <summary>
        /// Reset variables and clears any device object present in fastLoadObjects array for a new addition of devices
        /// </summary>
        public void StartUploadImageHeader()
        {

            // Device records start right after the header. Bytes 0 to 8 are zeroed and byte 9
            // holds the header size as one byte, so that size must fit in 255.
            DataCurrentPos = Defines.FASTLOAD_HEADER_SIZE;
            DevicesCount = 0;
            fastLoadObjects.Clear();

            for (int i = 0; i < 9; i++)
                FastLoadImage[i] = 0;
            /* get the position as the first device on fastload image*/
            FastLoadImage[9] = Defines.FASTLOAD_HEADER_SIZE;
        }

        /// <summary>
        /// Method to be called to end a Fastload Image.
        /// </summary>
        public void EndUploadImage()
        {
            // Device records are copied into the image first. Only then are the final size and
            // device count known.
            EndDeviceRecord();

            /* place the size of image in the begin of array */
            FastLoadImage[0] = (byte)DataCurrentPos;
            FastLoadImage[1] = (byte)(DataCurrentPos >> 8);
            FastLoadImage[2] = (byte)(DataCurrentPos >> 16);
            FastLoadImage[3] = (byte)(DataCurrentPos >> 24);
            /* place the number of devices to follow in the image */
            FastLoadImage[4] = (byte)DevicesCount;
            FastLoadImage[5] = (byte)(DevicesCount >> 8);
        }

        /// <summary>
        /// To be called to Start recording calls from a new device addressed.
        /// </summary>
        /// <param name="addr">FastLoad Addr</param>
        /// <param name="name">FastLoad device name</param>
        /// <exception cref="T:System.Exception">Throw if Device name or extended name is longer than 10 characters allowed.</exception>
        public void StartDeviceRecord(int addr, int devModel, string name, string extname)
        {
            // Names are limited to 10 characters, because each name takes a fixed 10-byte field in
            // the device header. Null names throw NullReferenceException.
            if(name.Length > 10)
                throw new Exception(resourceManager.GetString("DEVICE_NAME_ERROR"));

            if (extname.Length > 10)
                throw new Exception(resourceManager.GetString("DEVICE_EXTNAME_ERROR"));

            // A repeated address is ignored and keeps its first record. Its later name and model
            // are dropped.
            if (fastLoadObjects.Count>0)
            {
                if (!CheckIfHasFastLoadObjectInList(addr))     
                    AddNewFastLoadObject(addr, devModel, name, extname);
           }
            else
            {
                AddNewFastLoadObject(addr, devModel, name, extname);
            }     
        }

        /// <summary>
        /// Check if a Fastload object addressed is already present in fastLoadObjects List
        /// </summary>
        /// <param name="addr">Fastload device address</param>
        private bool CheckIfHasFastLoadObjectInList(int addr)
        {
            foreach (FastLoadObject fastLoadObject in fastLoadObjects)
            {
                if (fastLoadObject.Address == addr)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Create a new Fastload object and add to fastload objects list
        /// </summary>
        /// <param name="addr">Fastload Device address (HSNet)</param>
        /// <param name="name">Device Name</param>
        /// <param name="extname">Device extended name</param>
        private void AddNewFastLoadObject(int addr, int devModel, string name, string extname)
        {
            FastLoadObject fastLoadObject = new FastLoadObject();

            fastLoadObject.Address = addr;
            fastLoadObject.Model = devModel;
            fastLoadObject.Name = name;
            fastLoadObject.ExtName = extname;
            fastLoadObject.StartRecord();

            fastLoadObjects.Add(fastLoadObject);
        }

        /// <summary>
        /// To be called to Record a Call from a begun device FastLoad object. Must have called StartDeviceRecord first to create the
        /// device object 
        /// </summary>
        /// <param name="addr">Device Address (HSNet)</param>
        /// <param name="call">Call (array of bytes) to be recorded to the FastLoad object</param>
        /// <param name="length">Length of the call</param>
        public void RecordDeviceCall(int addr, byte[] call, int length)
        {
            // Calls for an address that was never started are silently discarded.
            foreach(FastLoadObject fastObj in fastLoadObjects)
            {
                if(fastObj.Address == addr)
                {
                    fastObj.RecordCall(call, length);
                }
            }
        }

        /// <summary>
        /// Finishes the addition of the device call of the received FastLoadObject and place it on FastLoadImage.
        /// </summary>
        private void EndDeviceRecord()
        {

            // Records are closed and appended in the order they were started. Each call to
            // EndUploadImage appends again without resetting DataCurrentPos, so
            // StartUploadImageHeader must be called between images.
            foreach (FastLoadObject fastLoadObject in fastLoadObjects)
            {
                /* finish the record */
                fastLoadObject.EndRecord();
                /* copy the device fastload data to to main array */
                for (int i = 0; i < fastLoadObject.CurrentPos; i++)
                {
                    FastLoadImage[DataCurrentPos++] = fastLoadObject.deviceData[i];
                }
                DevicesCount++;
            }         

        }
    }

	/// <summary>
	/// A device record is laid out in this order: a marker byte of 1, the calls size in 2 bytes,
	/// the CRC in 2 bytes, the address in 2 bytes, the model, a 10-byte name, a 10-byte extended
	/// name, then 0 and the header size. Each call follows as a length byte and its bytes.
	/// </summary>
	public class FastLoadObject
	{
        /// <summary>
        /// Array that contains all the device instructions, including address, name, calls and fastload recording commands. 
        /// Must be small enough to get loaded by the HSNet.
        /// </summary>
        public byte[] deviceData = new byte[Defines.FASTLOAD_IMAGE_SIZE];

        /// <summary>
        /// Expected Size for a single device call array lenght.
        /// </summary>
        private byte[] CallsData = new byte[Defines.FASTLOAD_IMAGE_SIZE];
        private int CallCount;
		private int CallSize;
		private int CallDataPos;

        /// <summary>
        /// Device Address (HSNET) of the fastload object.
        /// </summary>
        public int Address { get; set; }
        /// <summary>
        /// Device HE Model.
        /// </summary>
        public int Model { get; set; }
        /// <summary>
        /// Set the Device name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Set the Device extended name.
        /// </summary>
        public string ExtName { get; set; }
        /// <summary>
        /// Current lenght of the full fastload Image and its calls.
        /// </summary>
		public int CurrentPos { get; set; }

        /// <summary>
        /// To be called to Start recording a device.
        /// </summary>
        public void StartRecord()
        {
            /* puts the call data after the header */
            CurrentPos = 0;
            // Bytes 1 to 4 are reserved for the size and CRC. EndRecord fills them in.
            deviceData[CurrentPos++] = 1;
            deviceData[CurrentPos++] = 0;
            deviceData[CurrentPos++] = 0;
            deviceData[CurrentPos++] = 0;
            deviceData[CurrentPos++] = 0;
            // The address is written as 2 bytes in little-endian order. The model is truncated to
            // one byte.
            deviceData[CurrentPos++] = (byte)Address;
            deviceData[CurrentPos++] = (byte)(Address >> 8);
            deviceData[CurrentPos++] = (byte)Model;
            ReadDeviceName(Name);
            ReadDeviceName(ExtName);
            deviceData[CurrentPos++] = 0;
            // Byte 28 is written as 0 here, and EndRecord later overwrites it with the call count.
            deviceData[CurrentPos++] = Defines.FASTLOAD_DEVICE_HEADER_SIZE;

            CallDataPos = 0;
            CallSize = 0;
            CallCount = 0;
        }

        /// <summary>
        /// To be called to Record a Call from a begun device FastLoad object.
        /// Note that StartDeviceRecord must be called first to create the device object 
        /// </summary>
        /// <param name="call">Call (array of bytes) to be recorded to the FastLoad object</param>
        /// <param name="length">Length of the call</param>
        public void RecordCall(byte[] call, int length)
        {
            /* place the length of currentcall in the image, and in the CallsData array for the CRC */
            deviceData[CurrentPos++] = (byte)length;
            CallsData[CallDataPos++] = (byte)length;

            for (int i = 0; i < length; i++)
            {
                /* add current call to the device image at its current position */
                deviceData[CurrentPos++] = call[i];
                /* and also add the current call to the CallsData array to calculate the CRC which is a requirement in the Fastload Header */
                CallsData[CallDataPos++] = call[i];
            }

            /* increment the number of calls in the device */
            CallCount++;
            /* increment the size of the device with the new call and its identifider */
            CallSize += length + 1;
        }

        /// <summary>
        /// To be called after recording a call of the device object Record state.
        /// Will place the device data onto the deviceData byte array and eventually this array will be copied onto the main FastLoad image
        /// at [FastLoadPackge.EndDeviceRecord()] proccedure.
        /// </summary>
        public void EndRecord()
        {
            /* add the size of the device data to the head of the data in the array device data */
            deviceData[1] = (byte)CallSize;
            deviceData[2] = (byte)(CallSize >> 8);
            ushort crc = CalculateCRC();
            /* place the CRC of the device data also to the array device */
            deviceData[3] = (byte)crc;
            deviceData[4] = (byte)(crc >> 8);
            /* place the device calls count also to the array device */
            deviceData[28] = (byte)CallCount;

        }

        /// <summary>
        /// A proccedure to write the device name into the device data as exactly 10 chars.
        /// </summary>
        /// <param name="name">device name to be analysed</param>
        private void ReadDeviceName(string name)
        {
            for (int i = 0; i < 10; i++)
            {
                if (i < name.Length)
                {
                    // Each char is cast to one byte, so characters above 0xFF lose their high
                    // bits.
                    deviceData[CurrentPos++] = (byte)name[i];
                }
                else
                {
                    /* fill the name with 0's if its less than 10 characters */
                    deviceData[CurrentPos++] = 0;
                }
            }
        }

        /// <summary>
        /// Proccedure to calculate the CRC of a device object.
        /// </summary>
        private ushort CalculateCRC()
        {
            // This is a 16-bit CRC with polynomial 0x1021 and initial value 0xFFFF, shifting
            // MSB-first.
            ushort crc = 0xFFFF;
            ushort aux;

            // The loop runs CallSize times: every call's length byte and its bytes, as stored in
            // the device record.
            for (int i = 0; i < CallSize; i++)
            {
                aux = CallsData[i];
                // Each byte is put in both halves of the 16-bit value before the XOR. For 0x12,
                // aux is 0x1212.
                aux += (ushort)(CallsData[i] << 8);
                crc ^= aux;
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) > 0)
                    {
                        crc = (ushort)(crc << 1);
                        crc ^= 0x1021;
                    }
                    else
                        crc = (ushort)(crc << 1);
                }
            }
            return crc;
        }

	}
}
