/*
 * Describes one item to send to a device: the Result text, the target Ip and Port, an address, a
 * model GUID string and a Name. The subclasses only fix which constructor arguments apply.
 * Smarthub, scripts, variables, profiles and clock config always use address 0 and the default
 * model string. Pulsar and HVAC take an address. Keypad is the only one that passes its own model.
 * No constructor sets Name, so it stays null until it is assigned.
 */
namespace HsTransferProtocolLibrary.Managers
{
    public class UploadbleObject
    {
        public string Result { get; set; }

        public string Ip { get; set; }

        public int Port { get; set; }

        public string ModelGuid { get; set; }

        public int Addr { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// addr and model are optional; when omitted they become 0 and the default GUID string.
        /// </summary>
        public UploadbleObject(string result, string ip, int port, int addr = 0, string model = "00000000-0000-0000-0000-000000000000")
        {
            Result = result;
            Ip = ip;
            Port = port;
            ModelGuid = model;
            Addr = addr;
        }
    }
    public class UploadbleKeypad : UploadbleObject
    {
        public UploadbleKeypad(string result, string ip, int port, int addr, string model) : base(result, ip, port, addr, model)
        {
        }
    }

    public class UploadbleSmartHub : UploadbleObject
    {
        public UploadbleSmartHub(string result, string ip, int port) : base(result, ip, port, 0, "00000000-0000-0000-0000-000000000000") { }
    }
    public class UploadblePulsar : UploadbleObject
    {
        public UploadblePulsar(string result, string ip, int port, int addr) : base(result, ip, port, addr, "00000000-0000-0000-0000-000000000000") { }
    }
    public class UploadbleHVAC : UploadbleObject
    {
        public UploadbleHVAC(string result, string ip, int port, int addr) : base(result, ip, port, addr, "00000000-0000-0000-0000-000000000000") { }
        /// <summary>
        /// This overload is for HVAC targets with no address; it matches passing addr 0 to the
        /// other one.
        /// </summary>
        public UploadbleHVAC(string result, string ip, int port) : base(result, ip, port, 0, "00000000-0000-0000-0000-000000000000") { }
    }
    public class UploadbleScripts : UploadbleObject
    {
        public UploadbleScripts(string result, string ip, int port) : base(result, ip, port, 0, "00000000-0000-0000-0000-000000000000") { }
    }
    public class UploadbleVariable : UploadbleObject
    {
        public UploadbleVariable(string result, string ip, int port) : base(result, ip, port, 0, "00000000-0000-0000-0000-000000000000") { }
    }
    public class UploadbleProfiles : UploadbleObject
    {
        public UploadbleProfiles(string result, string ip, int port) : base(result, ip, port, 0, "00000000-0000-0000-0000-000000000000") { }
    }

    public class UploadbleClockConfig : UploadbleObject
    {
        public UploadbleClockConfig(string result, string ip, int port) : base(result, ip, port, 0, "00000000-0000-0000-0000-000000000000") { }
    }
}
