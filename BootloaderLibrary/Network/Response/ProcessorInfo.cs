using System;

namespace BootloaderLibrary.Network.Response
{
    public class ProcessorInfo
    {
        private string mName;
        private string mIp;
        private int[] mIpInt = new int[4];
        private string mGateway;
        private int[] mGatewayInt = new int[4];
        private string mMask;
        private int[] mMaskInt = new int[4];
        private string mMacAddress;
        private int[] mMacAddressInt = new int[6];
        private string mVersion;
        private string mSerialNumber;

        public ProcessorInfo()
        {
        }

        public string Name { get => mName; set => mName = value; }
        public string IP { get => mIp; set => mIp = value; }
        public int[] IPIntValues { get => mIpInt; set => mIpInt = value; }

        public string Gateway { get => mGateway; set => mGateway = value; }
        public int[] GatewayIntValues { get => mGatewayInt; set => mGatewayInt = value; }

        public string Mask { get => mMask; set => mMask = value; }
        public int[] MaskIntValues { get => mMaskInt; set => mMaskInt = value; }

        public string MacAddress { get => mMacAddress; set => mMacAddress = value; }
        public int[] MacAddressIntValues { get => mMacAddressInt; set => mMacAddressInt = value; }
        public string Version { get => mVersion; set => mVersion = value; }
        public string SerialNumber { get => mSerialNumber; set => mSerialNumber = value; }

        public override string ToString()
        {
            // A null Name or IP shows as empty text, so the result is never null.
            return Name + " - " + IP;
        }
    }
}
