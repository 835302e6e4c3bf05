/*
 * Decodes a processor's reply to an IP change. After checking the shared prefix and the two call
 * bytes, it reads a serial string and four IPv4 groups (old address, new address, mask, gateway)
 * into a ChangeProcessorIPInfo held in procInfo. Each group is kept both as four integers and as a
 * dotted string. Only the two-argument ParseData decodes anything; the one-argument overload just
 * runs the base parsing.
 */
using MelteLor.Calls;
using System.Net;

namespace MelteLor.Callbacks;

public class ChangeProcessorIPCallbackObject : CallbackObject
{
    #region Constructors
    public ChangeProcessorIPCallbackObject() : base() { }
    #endregion Constructors

    #region Properties
    /// <summary>
    /// A reply is accepted only when byte 9 equals Header_0 (3) and byte 10 equals Header_1 (123).
    /// </summary>
    public override byte Header_1 { get; set; } = 123;
    public override byte Header_0 { get; set; } = 3;
    #endregion Properties

    /// <summary>
    /// Replaced by a new object on each accepted reply. Rejected or short replies leave the
    /// previous value, or null if nothing was accepted yet.
    /// </summary>
    public ChangeProcessorIPInfo procInfo;

    public override void ParseData(byte[] data)
    {
        base.ParseData(data);
    }
    
    public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
    {
        base.ParseData(data);
        // 44 bytes reaches the last field. The layout is: serial in bytes 12–27, old IP 28–31, new
        // IP 32–35, mask 36–39, gateway 40–43.
        if (data.Length >= 44)
        {
            if(!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length)) { return; }
            if(data[9] !=  Header_0) { return; }
            if(data[10] != Header_1) { return; }

            procInfo = new ChangeProcessorIPInfo();

            int pointer = 12;
            procInfo.SerialNumber =ExtractC_StringFromByteArray(data, pointer, 16);
            pointer = 28;
            procInfo.OldIPIntValues[0] = data[pointer];
            procInfo.OldIPIntValues[1] = data[pointer+1];
            procInfo.OldIPIntValues[2] = data[pointer+2];
            procInfo.OldIPIntValues[3] = data[pointer+3];
            procInfo.OldIP = $"{data[pointer]}.{data[pointer + 1]}.{data[pointer + 2]}.{data[pointer + 3]}";

            pointer += 4;
            procInfo.NewIPIntValues[0] = data[pointer];
            procInfo.NewIPIntValues[1] = data[pointer+1];
            procInfo.NewIPIntValues[2] = data[pointer+2];
            procInfo.NewIPIntValues[3] = data[pointer+3];
            procInfo.NewIP = $"{data[pointer]}.{data[pointer + 1]}.{data[pointer + 2]}.{data[pointer + 3]}";

            pointer += 4;

            procInfo.NewMaskIntValues[0] = data[pointer];
            procInfo.NewMaskIntValues[1] = data[pointer+1];
            procInfo.NewMaskIntValues[2] = data[pointer+2];
            procInfo.NewMaskIntValues[3] = data[pointer+3];
            procInfo.NewMask = $"{data[pointer]}.{data[pointer + 1]}.{data[pointer + 2]}.{data[pointer + 3]}";

            pointer += 4;

            procInfo.NewGatewayIntValues[0] = data[pointer];
            procInfo.NewGatewayIntValues[1] = data[pointer+1];
            procInfo.NewGatewayIntValues[2] = data[pointer+2];
            procInfo.NewGatewayIntValues[3] = data[pointer+3];
            procInfo.NewGateway = $"{data[pointer]}.{data[pointer + 1]}.{data[pointer + 2]}.{data[pointer + 3]}";

            // Both flags are set only after every field has been decoded.
            CallCompleted = true;
            RetainedRequest = true;
        }
    }
}
public class ChangeProcessorIPInfo
{
    public int[] OldIPIntValues { get; set; } = new int[4];
    public string SerialNumber { get; set; }
    public string OldIP { get; set; }
    public string NewIP { get; set; }
    public int[] NewIPIntValues { get; set; } = new int[4];
    public int[] NewGatewayIntValues { get; set; } = new int[4];
    public int[] NewMaskIntValues { get; set; } = new int[4];
    public string NewGateway { get; set; }
    public string NewMask { get; set; }

    public override string ToString()
    {
        return NewIP + "   "+SerialNumber;
    }
}
