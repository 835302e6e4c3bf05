// Stand-in device: the identity it reports, from its own settings rather than from the requests.
namespace DeviceStandIn;

public class StandInSettings
{
    public string IP { get; set; } = "127.0.0.1";
    public string Mask { get; set; } = "255.0.0.0";
    public string Gateway { get; set; } = "127.0.0.1";
    public byte[] MacAddress { get; set; } = { 0x02, 0x00, 0x5E, 0x10, 0x00, 0x01 };
    public string Name { get; set; } = "StandIn";
    public byte[] Version { get; set; } = { 4, 2, 0, 7 };
    public string SerialNumber { get; set; } = "SI-000001";

    public int BootloaderCode { get; set; } = 12;
    public byte BootloaderMajorVersion { get; set; } = 2;
    public byte BootloaderMinorVersion { get; set; } = 1;

    // BIOS version and capacities
    public byte[] BiosVersion { get; set; } = { 3, 1, 4 };
    public int MaxModules { get; set; } = 200;
    public int MaxUnits { get; set; } = 1000;
    public int EventBlock { get; set; } = 64;
    public int StringVarBlock { get; set; } = 32;
    public int MaxScripts { get; set; } = 250;
    public int MaxProcedures { get; set; } = 100;
    public int MaxVariables { get; set; } = 512;
    public int MaxScenes { get; set; } = 128;
}
