using BootloaderLibrary;
using BootloaderLibrary.File;
using BootloaderLibrary.Manager;
using BootloaderLibrary.Network;
using BootloaderLibrary.Network.Message;
using BootloaderLibrary.Network.Response;
using DeviceStandIn;
using System.Net;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using static BootloaderLibrary.Manager.BootloaderStatus;

namespace Tests;

public class FirmwareFileTests
{
    /// <summary>
    /// Two images of different length and pattern, so flash contents or a CRC show which file was
    /// chosen; 48 bytes make three full 16-byte data records.
    /// </summary>
    internal static readonly byte[] Firmware12 = Enumerable.Range(0, 48).Select(i => (byte)(i * 7 + 1)).ToArray();
    internal static readonly byte[] Firmware14 = Enumerable.Range(0, 32).Select(i => (byte)(200 - i)).ToArray();
    internal static readonly Guid GuidA = Guid.Parse("6F320318-B798-462D-A417-B4F35DB117E2");
    internal static readonly Guid GuidB = Guid.Parse("88A3C3A8-909E-407B-AED7-3F0C93FD51EB");

    /// <summary>
    /// Intel HEX text of the bytes at 0x1D000000 + offset, 16 bytes a record.
    /// </summary>
    internal static string Hex(byte[] firmware, int offset)
    {
        // The type 4 record sets the upper 16 address bits to 0x1D00, so each data record carries
        // only offset + i, and Record keeps just its low 16 bits.
        StringBuilder text = new StringBuilder(Record(0, 4, 0x1D, 0x00));
        for (int i = 0; i < firmware.Length; i += 16)
            text.Append(Record(offset + i, 0, firmware.Skip(i).Take(16).ToArray()));
        // A type 1 record with no data ends the file.
        return text.Append(Record(0, 1)).ToString();
    }

    private static string Record(int address, byte type, params byte[] data)
    {
        byte[] bytes = [(byte)data.Length, (byte)(address >> 8), (byte)address, type, .. data];
        // The checksum is the two's complement of the byte sum kept to 8 bits: for Record(0, 4,
        // 0x1D, 0x00) the bytes 02 00 00 04 1D 00 sum to 0x23, and -0x23 as a byte is 0xDD, giving
        // ":020000041D00DD".
        return ":" + Convert.ToHexString(bytes) + ((byte)-bytes.Sum(b => b)).ToString("X2") + "\n";
    }

    internal static string WriteHex(string text)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// A release package: manifest.json and each file's HEX text encrypted with this project's key.
    /// </summary>
    internal static string WritePackage(bool withManifest, params (int Code, Guid Guid, string Hex)[] files)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
        using ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create);
        using Aes aes = Aes.Create();
        // Key and IV must match the pair the loader decrypts with, since the package tests read
        // the HEX text back.
        aes.Key = Convert.FromBase64String("kyVXfKQPbbhJ33BUri1yp6hiC6IkZzUqpb46gHtude1=");
        aes.IV = [0x86, 0x96, 0x4B, 0x7C, 0xEF, 0xAB, 0x6E, 0x6E, 0xDF, 0xCD, 0xEF, 0xF0, 0x29, 0x3B, 0x31, 0x42];
        // Entry fw{i}.bin belongs to files[i], with its code and GUID listed in the manifest in
        // the same order.
        var manifest = new { Version = "1.0", Files = files.Select((f, i) => new { BootloaderCode = f.Code, f.Guid, FileName = $"fw{i}.bin" }).ToArray() };
        for (int i = 0; i < files.Length; i++)
        {
            using Stream entry = zip.CreateEntry($"fw{i}.bin").Open();
            // EncryptCbc pads with PKCS7 by default, so each entry is the text length rounded up
            // to a multiple of 16, with a full extra block when already a multiple.
            entry.Write(aes.EncryptCbc(Encoding.UTF8.GetBytes(files[i].Hex), aes.IV));
        }
        if (withManifest)
        {
            using Stream entry = zip.CreateEntry("manifest.json").Open();
            // Default System.Text.Json options keep the property names as declared: Version,
            // Files, BootloaderCode, Guid, FileName.
            JsonSerializer.Serialize(entry, manifest);
        }
        return path;
    }

    [Fact]
    public void Crc_IsXmodemCheckValue()
    {
        // 0x31C3 is the standard CRC-16/XMODEM check value for ASCII "123456789", which fixes
        // polynomial, initial value and bit order at once.
        Assert.Equal(0x31C3, CRCCalculator.CalculateCRC(Encoding.ASCII.GetBytes("123456789")));
    }

    [Fact]
    public void OpenFile_GivesLinesStartAddressLengthAndCrc()
    {
        FirmwareFile file = new HexFileLoader().OpenFile(WriteHex(Hex(Firmware12, 0x1000)));

        // Five records: the address record, three data records and the end record, so Lines counts
        // every record, not only data.
        Assert.Equal(5, file.Lines.Count);
        // The records place the data at 0x1D001000, yet the loader reports 0x9D001000; the update
        // tests read flash on the same 0x9D000000 base.
        Assert.Equal(0x9D001000u, file.StartAddress);
        Assert.Equal(48u, file.Lenght);
        Assert.Equal(CRCCalculator.CalculateCRC(Firmware12), file.FileCrc);
    }

    [Fact]
    public void OpenFile_Throws_OnRecordWithoutColonOrWrongChecksum()
    {
        HexFileLoader loader = new HexFileLoader();
        // xUnit's Assert.Throws matches the exact type, so the loader must throw Exception itself.
        // Here the first record lacks its colon, and the second is the valid address record with
        // its checksum raised by one.
        Assert.Throws<Exception>(() => loader.OpenFile(WriteHex("020000041D00DD\n")));
        Assert.Throws<Exception>(() => loader.OpenFile(WriteHex(":020000041D00DE\n")));
    }

    [Fact]
    public void OpenFileFromPackage_PicksByCodeThenByGuid_AndParsesTheFile()
    {
        // Codes 12 and 14 share GuidA and code 14 appears twice, so code alone settles the first
        // request and only the GUID separates the second.
        string package = WritePackage(true, (12, GuidA, Hex(Firmware12, 0)), (14, GuidA, Hex(Firmware12, 0)), (14, GuidB, Hex(Firmware14, 0x200)));
        HexFileLoader loader = new HexFileLoader();

        FirmwareFile only = loader.OpenFileFromPackage(package, 12, Guid.Empty);
        Assert.Equal(12, only.bootloaderCode);
        Assert.Equal(CRCCalculator.CalculateCRC(Firmware12), only.FileCrc);

        FirmwareFile byGuid = loader.OpenFileFromPackage(package, 14, GuidB);
        Assert.Equal(GuidB, byGuid.Guid);
        // Offset 0x200 shows that this entry's own text was decrypted and parsed, not the other
        // code-14 file.
        Assert.Equal(0x9D000200u, byGuid.StartAddress);
        Assert.Equal((uint)Firmware14.Length, byGuid.Lenght);
        Assert.Equal(CRCCalculator.CalculateCRC(Firmware14), byGuid.FileCrc);
    }

    [Fact]
    public void OpenFileFromPackage_Throws_WithoutMatchingFileOrManifest()
    {
        HexFileLoader loader = new HexFileLoader();
        string package = WritePackage(true, (14, GuidA, Hex(Firmware12, 0)), (14, GuidB, Hex(Firmware14, 0)));

        // Three failures: no code-12 entry; two code-14 entries with no GUID to choose; no
        // manifest, though the only entry would match.
        Assert.Throws<Exception>(() => loader.OpenFileFromPackage(package, 12, GuidA));
        Assert.Throws<Exception>(() => loader.OpenFileFromPackage(package, 14, Guid.Empty));
        Assert.Throws<Exception>(() => loader.OpenFileFromPackage(WritePackage(false, (12, GuidA, Hex(Firmware12, 0))), 12, GuidA));
    }

    [Fact]
    public void ReplyFields_StringReadsItsLength_UnixTimestampCountsSeconds()
    {
        byte[] reply = Encoding.ASCII.GetBytes("ABCD");
        Assert.Equal("ABCD", UDPResponse.ExtractStringFromByteArray(reply, 0, 4));
        Assert.Equal("AB", UDPResponse.ExtractStringFromByteArray(reply, 0, 2));
        // Read most significant byte first, these bytes give 0x6553F100 = 1,700,000,000 seconds;
        // both libraries must agree on it.
        byte[] timestamp = [0, 0, 0x65, 0x53, 0xF1, 0x00];
        Assert.Equal(DateTime.UnixEpoch.AddSeconds(1_700_000_000), UDPResponse.ExtractUnixTimestampFromByteArray(timestamp, 0));
        Assert.Equal(DateTime.UnixEpoch.AddSeconds(1_700_000_000), MelteLor.Callbacks.CallbackObject.ExtractUnixTimestampFromByteArray(timestamp, 0));
    }

    [Fact]
    public void Status_HasItsStepAndDefaultMessage()
    {
        foreach (BootloaderStatusEnum value in Enum.GetValues<BootloaderStatusEnum>())
            Assert.NotEqual("", new BootloaderStatus(value).Message);

        BootloaderStatus complete = new BootloaderStatus(BootloaderStatusEnum.COMPLETE);
        // Steps run from 0 for validating the file to 6 for waiting on the reboot, while COMPLETE
        // sits at 5 of 6.
        Assert.Equal((5, 6, "The firmware update is complete."), (complete.CurrentStep, complete.TotalSteps, complete.Message));
        Assert.Equal(2, new BootloaderStatus(BootloaderStatusEnum.READING_MODEL).CurrentStep);
        Assert.Equal(0, new BootloaderStatus(BootloaderStatusEnum.VALIDATING_FIRMWARE_FILE).CurrentStep);
        Assert.Equal(6, new BootloaderStatus(BootloaderStatusEnum.WAITING_REBOOT).CurrentStep);
    }
}

[Collection(StandInPorts.Name)]
public class FirmwareUpdateTests
{
    /// <summary>
    /// xUnit creates a new instance per test, so queue, event and manager start fresh; statuses may
    /// arrive on another thread, hence the concurrent queue.
    /// </summary>
    private readonly ConcurrentQueue<BootloaderStatus> statuses = new();
    private readonly ManualResetEventSlim ended = new();
    private readonly BootloaderManager manager = new();

    public FirmwareUpdateTests()
    {
        manager.StatusUpdateDelegate = status =>
        {
            statuses.Enqueue(status);
            if (status.Status == BootloaderStatusEnum.COMPLETE || status.Status == BootloaderStatusEnum.ERROR)
                ended.Set();
        };
    }

    private BootloaderStatusEnum WaitForEnd()
    {
        Assert.True(ended.Wait(TimeSpan.FromSeconds(30)));
        // The queue is never cleared, so after a second update Last returns the newest terminal
        // status, not an earlier ERROR.
        return statuses.Last(s => s.Status == BootloaderStatusEnum.COMPLETE || s.Status == BootloaderStatusEnum.ERROR).Status;
    }

    private readonly ConcurrentQueue<string> deviceLog = new();

    private StandInDevice StartDevice(int bootloaderCode)
    {
        // Only the bootloader code differs from the defaults; the device reports it and package
        // updates select by it.
        StandInDevice device = new StandInDevice(new StandInSettings { BootloaderCode = bootloaderCode }, deviceLog.Enqueue);
        device.Start();
        return device;
    }

    [Fact]
    public void UpdateFromHexFile_EndsCompleteWithTheFirmwareInFlash()
    {
        using StandInDevice device = StartDevice(12);

        manager.UpdateProcessorFirmware("127.0.0.1", FirmwareFileTests.WriteHex(FirmwareFileTests.Hex(FirmwareFileTests.Firmware12, 0x100)));

        Assert.Equal(BootloaderStatusEnum.COMPLETE, WaitForEnd());
        // Offset 0x100 in the HEX text lands at 0x9D000100 in flash.
        Assert.Equal(FirmwareFileTests.Firmware12, device.ReadFlash(0x9D000100, FirmwareFileTests.Firmware12.Length));
        Assert.False(device.InBootloader);
        Assert.Contains(statuses, s => s.Status == BootloaderStatusEnum.FIRMWARE_VERIFIED);
        Assert.Contains(statuses, s => s.Status == BootloaderStatusEnum.TRANSFERING_FIRMWARE && s.Value == 100);
        // Each reply reaches the message it answers, so no step is sent twice.
        Assert.Single(deviceLog, line => line.Contains("erased"));
        Assert.Single(deviceLog, line => line.Contains("verify"));
    }

    [Fact]
    public void Session_ClosedAndOpenedAgain_SendsOnItsNewSocket()
    {
        using StandInDevice device = StartDevice(12);
        UDPSession session = new UDPSession();
        IPEndPoint processor = new IPEndPoint(IPAddress.Loopback, UDPSession.SMARTHUB_PORT);
        // Opening, closing and reopening the same object; the send below must use the second
        // socket.
        session.OpenSession(processor);
        session.CloseSession();
        session.OpenSession(processor);

        // A non-null reply shows that the reopened session sent and received, and the device
        // entering its bootloader shows that the reboot message arrived.
        Assert.NotNull(session.SendMessage(new UDPMessageRebootSmarthub()));
        Assert.True(device.InBootloader);
        session.CloseSession();
    }

    [Fact]
    public void Update_ThrowsOnInvalidIPAddress_BeforeSendingAnything()
    {
        string hex = FirmwareFileTests.WriteHex(FirmwareFileTests.Hex(FirmwareFileTests.Firmware12, 0));

        // Empty, three parts, five parts, an octet over 255, a letter, an empty octet. No device
        // is running, so each call must throw from validation alone.
        foreach (string ip in new[] { "", "127.0.0", "127.0.0.1.1", "127.0.0.256", "127.0.a.1", "127.0..1" })
            Assert.Throws<Exception>(() => manager.UpdateProcessorFirmware(ip, hex));
    }

    [Fact]
    public void UpdateFromPackage_PicksTheFileByTheCodeTheDeviceReports()
    {
        using StandInDevice device = StartDevice(14);
        string package = FirmwareFileTests.WritePackage(true, (12, FirmwareFileTests.GuidA, FirmwareFileTests.Hex(FirmwareFileTests.Firmware12, 0)),
            (14, FirmwareFileTests.GuidB, FirmwareFileTests.Hex(FirmwareFileTests.Firmware14, 0)));

        manager.UpdateProcessorFirmwareWithPackage("127.0.0.1", package, FirmwareFileTests.GuidB);

        Assert.Equal(BootloaderStatusEnum.COMPLETE, WaitForEnd());
        Assert.Equal(FirmwareFileTests.Firmware14, device.ReadFlash(0x9D000000, FirmwareFileTests.Firmware14.Length));
        // OPENED_FILE carries the chosen code as Value along with the entry's GUID.
        Assert.Contains(statuses, s => s.Status == BootloaderStatusEnum.OPENED_FILE && s.Value == 14 && s.Guid == FirmwareFileTests.GuidB);
    }

    [Fact]
    public void ForcedMode_MapsCode5ByGuid_AndReportsErrorWithoutGuid()
    {
        using StandInDevice device = StartDevice(5);
        string package = FirmwareFileTests.WritePackage(true, (12, FirmwareFileTests.GuidA, FirmwareFileTests.Hex(FirmwareFileTests.Firmware12, 0)),
            (14, FirmwareFileTests.GuidB, FirmwareFileTests.Hex(FirmwareFileTests.Firmware14, 0)));

        // Code 5 with no GUID can't be resolved, so the run ends in ERROR and the device stays out
        // of its bootloader.
        manager.UpdateProcessorFirmwareWithPackageForcedMode("127.0.0.1", package, 5, Guid.Empty);
        Assert.Equal(BootloaderStatusEnum.ERROR, WaitForEnd());
        Assert.False(device.InBootloader);

        // Resetting lets WaitForEnd wait for this run's end; the earlier ERROR stays queued.
        ended.Reset();
        // No manifest entry has this GUID, yet the code-12 file is flashed, so the manager turns
        // code 5 with this GUID into code 12.
        manager.UpdateProcessorFirmwareWithPackageForcedMode("127.0.0.1", package, 5, Guid.Parse("BFA2C288-9FA7-42ED-904F-C9535991D07B"));
        Assert.Equal(BootloaderStatusEnum.COMPLETE, WaitForEnd());
        Assert.Equal(FirmwareFileTests.Firmware12, device.ReadFlash(0x9D000000, FirmwareFileTests.Firmware12.Length));
    }
}
