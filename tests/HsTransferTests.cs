using DeviceStandIn;
using HsTransferProtocolLibrary.Managers;
using HsTransferProtocolLibrary.Packages;
using HsTransferProtocolLibrary.Parsers;
using System.Net;
using System.Net.Sockets;
using System.Text;
using static HsTransferProtocolLibrary.Managers.ProcessorState;
using static HsTransferProtocolLibrary.Managers.ProjectUploadManager;

namespace Tests;

public class FastLoadImageTests
{
    [Fact]
    public void Image_HoldsItsHeaderAndDeviceRecords()
    {
        FastLoadPackge package = FastLoadPackge.PackageInstance("image test");
        package.StartDeviceRecord(0x0102, 59, "Living", "Dimmer");
        package.RecordDeviceCall(0x0102, new byte[] { 1, 2, 3 }, 3);
        package.RecordDeviceCall(0x0102, new byte[] { 4, 5, 99 }, 2);
        package.StartDeviceRecord(0x0102, 7, "Other", "Ignored");
        package.StartDeviceRecord(9, 61, "Kitchen", "Shades");
        package.RecordDeviceCall(9, new byte[] { 6 }, 1);
        package.RecordDeviceCall(77, new byte[] { 7 }, 1);
        package.EndUploadImage();

        byte[] image = package.GetFastLoadImage();
        // 10 header bytes, then 37 for the first record (8 bytes, 20 name bytes, 9 call bytes) and
        // 32 for the second (8 + 20 + 4).
        Assert.Equal(10 + 37 + 32, image.Length);
        Assert.Equal(image.Length, BitConverter.ToInt32(image, 0));
        Assert.Equal((2, 10), (BitConverter.ToUInt16(image, 4), image[9]));
        // Address 0x0102 is written low byte first (0x02, 0x01), followed by model 59.
        Assert.Equal(new byte[] { 1, 7, 0, 0xDD, 0xB2, 0x02, 0x01, 59 }, image[10..18]);
        // Each name fills a 10-byte field padded with NUL.
        Assert.Equal("Living\0\0\0\0Dimmer\0\0\0\0", Encoding.ASCII.GetString(image, 18, 20));
        Assert.Equal(new byte[] { 2, 30, 3, 1, 2, 3, 2, 4, 5 }, image[38..47]);
        Assert.Equal(new byte[] { 1, 2, 0 }, image[47..50]);
        // The second record starts at 47: address and model sit at 52 to 54, names at 55 to 74 and
        // its one call at 75.
        Assert.Equal(new byte[] { 9, 0, 61 }, image[52..55]);
        Assert.Equal(new byte[] { 1, 30, 1, 6 }, image[75..]);
    }

    [Fact]
    public void StartDeviceRecord_ThrowsWithTheResourceMessage_ForNamesOver10Characters()
    {
        FastLoadPackge package = FastLoadPackge.PackageInstance("name test");

        Assert.Equal("The device name is longer than 10 characters.",
            Assert.Throws<Exception>(() => package.StartDeviceRecord(1, 1, "Eleven Char", "")).Message);
        Assert.Equal("The device extended name is longer than 10 characters.",
            Assert.Throws<Exception>(() => package.StartDeviceRecord(1, 1, "", "Eleven Char")).Message);
        package.StartDeviceRecord(1, 1, "Ten  Chars", "Ten  Chars");
    }

    [Fact]
    public void ProcessorState_SetsEachContentType_AndKeepsAnError()
    {
        ProcessorState state = new ProcessorState();
        // The lambdas capture the variable state, so after each reassignment below they read the
        // new instance.
        Func<ProcessorStateEnum>[] read = { () => state.Smarthub, () => state.Scripts, () => state.FastLoad, () => state.Variables,
            () => state.StringVariables, () => state.FastLoadHVAC, () => state.Clock, () => state.Backup };

        for (int type = 0; type < read.Length; type++)
        {
            state = new ProcessorState("10.0.0.2");
            // Type values 0 to 7 map in order to the eight properties in read, and each must leave
            // the other seven NOT_STARTED.
            state.SetState((TransferUpdateStateEnum)type, ProcessorStateEnum.RUNNING);
            Assert.Equal(read.Select((_, i) => i == type ? ProcessorStateEnum.RUNNING : ProcessorStateEnum.NOT_STARTED), read.Select(r => r()));
        }

        state.SetState(TransferUpdateStateEnum.SCRIPTS, ProcessorStateEnum.ERROR);
        state.SetState(TransferUpdateStateEnum.SCRIPTS, ProcessorStateEnum.COMPLETED);
        state.SetState(TransferUpdateStateEnum.SCRIPTS, ProcessorStateEnum.NOT_STARTED);
        // Once set, ERROR is not replaced by COMPLETED or NOT_STARTED.
        Assert.Equal(ProcessorStateEnum.ERROR, state.Scripts);
    }

    [Fact]
    public void HVACParser_ReadsItsFieldsAndCompressDataFromBase64()
    {
        HVACParser parser = new HVACParser("{\"CompressData\": \"AQID\", \"ManufactureID\": 3, \"HVACModelID\": 12, \"Address\": 40, " +
            "\"OperationModeCool\": true, \"OperationModeHeat\": false, \"VentilationModeHigh\": true, \"TempSensorRetorno\": true, " +
            "\"TempMinCool\": 17, \"TempMaxHeat\": 30, \"modelId\": 77, \"FwName\": \"HVAC\", \"FwExtName\": \"IR\"}");

        // CompressData arrives as Base64 text and is held as decoded bytes.
        Assert.Equal(new byte[] { 1, 2, 3 }, parser.CompressData);
        Assert.Equal((3, 12, 40, 77, 17, 30), (parser.ManufactureID, parser.HVACModelID, parser.Address, parser.modelId, parser.TempMinCool, parser.TempMaxHeat));
        Assert.Equal((true, false, true, true), (parser.OperationModeCool, parser.OperationModeHeat, parser.VentilationModeHigh, parser.TempSensorRetorno));
        Assert.Equal(("HVAC", "IR"), (parser.FwName, parser.FwExtName));
    }

    [Fact]
    public void ProfileParser_ReadsProfilesByModel()
    {
        ProfileParser parser = new ProfileParser("{\"IpAddress\": \"10.0.0.2\", \"Port\": 2006, \"DeviceProfiles\": [" +
            "{\"Address\": 1, \"DevModel\": 59, \"FwName\": \"MIX\", \"FwExtName\": \"\", \"Profiles\": [" +
            "{\"Name\": \"Blind\", \"OpenTime\": 20}, {\"Name\": \"Lamp\", \"IsDimmerable\": true, \"CurvePoints\": [{\"X\": 1.5}]}, {\"Name\": \"Unknown\"}, null]}," +
            "{\"Address\": 2, \"DevModel\": 61, \"FwName\": \"SHD\", \"FwExtName\": \"\", \"Profiles\": [{\"Name\": \"A\", \"CloseTime\": 9}, {\"Name\": \"B\"}]}," +
            "{\"Address\": 3, \"DevModel\": 21, \"FwName\": \"SNS\", \"FwExtName\": \"WLUX\", \"Profiles\": [{\"Name\": \"W\", \"SensorLUX\": 5}]}," +
            "{\"Address\": 4, \"DevModel\": 5, \"FwName\": \"KPD\", \"FwExtName\": \"\", \"Profiles\": [{\"Name\": \"K\"}]}]}");

        Assert.Equal(("10.0.0.2", 2006), (parser.IpAddress, parser.Port));
        List<Profile> mixed = parser.DeviceProfiles[0].Profiles;
        Assert.Equal(20, Assert.IsType<ShadeProfile>(mixed[0]).OpenTime);
        Assert.Equal(1.5f, Assert.Single(Assert.IsType<CircuitProfile>(mixed[1]).CurvePoints).X);
        // The entry named Unknown and the JSON null both become null slots, so the list keeps four
        // entries.
        Assert.Null(mixed[2]);
        Assert.Null(mixed[3]);
        // DeepCopy must copy the point list and its points: changing X and clearing the copy's
        // list leaves the original's one point at 1.5.
        CircuitProfile copy = (CircuitProfile)mixed[1].DeepCopy();
        copy.CurvePoints[0].X = 9;
        copy.CurvePoints.Clear();
        Assert.Equal(1.5f, Assert.Single(((CircuitProfile)mixed[1]).CurvePoints).X);
        Assert.Equal(9, Assert.IsType<ShadeProfile>(parser.DeviceProfiles[1].Profiles[0]).CloseTime);
        Assert.Equal(2, parser.DeviceProfiles[1].Profiles.Count);
        // The device with model 21 and extension WLUX gives a WideluxProfile.
        Assert.Equal(5, Assert.IsType<WideluxProfile>(Assert.Single(parser.DeviceProfiles[2].Profiles)).SensorLUX);
        // The model-5 device's profile is dropped, leaving an empty list.
        Assert.Empty(parser.DeviceProfiles[3].Profiles);
    }
}

[Collection(StandInPorts.Name)]
public class HvacUploadTests
{
    /// <summary>
    /// TotalBlocos is the block count rounded up: 5000 bytes give (5000 + 4095) / 4096 = 2.
    /// </summary>
    private static string HvacJson(byte[] image) =>
        $"{{\"FileDataBuff\": \"{Convert.ToBase64String(image)}\", \"TotalBlocos\": {(image.Length + 4095) / 4096}, \"IpAddress\": \"127.0.0.1\", \"Port\": 2006, \"DriverGuid\": null}}";

    [Fact]
    public void Upload_LeavesTheImageInTheDeviceBlocksAndInTheFile()
    {
        byte[] image = new byte[5000];
        new Random(5).NextBytes(image);
        using StandInDevice device = new StandInDevice(new StandInSettings(), _ => { });
        device.Start();
        UdpClient udp = new UdpClient();

        new FastLoadHVACPackge(HvacJson(image), ref udp, IPAddress.Loopback, true).Start(0);

        // The last block is padded with 0xFF: 2 × 4096 − 5000 = 3192 bytes.
        byte[] expected = [.. image, .. Enumerable.Repeat((byte)0xFF, 2 * 4096 - image.Length)];
        Assert.Equal(expected, device.UploadedBlocks().SelectMany(block => block).ToArray());
        // The upload also writes the padded image to a file named after the processor address in
        // the working directory.
        Assert.Equal(expected, File.ReadAllBytes("127.0.0.1.bin"));
    }

    [Fact]
    public void Upload_SendsAnUnansweredPacketAgain_AndAnIncompleteBlockFromOffsetZero()
    {
        using UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 2006));
        List<string> received = new List<string>();
        Task processor = Task.Run(() =>
        {
            bool refused = false;
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] packet = peer.Receive(ref from);
                // Byte 10 marks a command, and byte 13 is then its number; otherwise byte 13 is
                // the block and bytes 15 to 16 the offset.
                bool command = packet[10] == 1;
                received.Add(command ? $"command {packet[13]}" : $"{packet[13]}:{BitConverter.ToUInt16(packet, 15)}");
                // The first packet gets no answer, which forces a resend.
                if (received.Count == 1)
                    continue;
                // Answers echo the first 13 bytes with a status in byte 12: 0 only for the first
                // command 1, and 1 for everything else.
                byte[] answer = packet[..13];
                answer[12] = (byte)(command && packet[13] == 1 && !refused ? 0 : 1);
                refused |= command && packet[13] == 1;
                peer.Send(answer, answer.Length, from);
                if (command && packet[13] == 4)
                    return;
            }
        });
        UdpClient udp = new UdpClient();

        // Even with null JSON, the upload sends one block of eight 512-byte chunks, as Block(0)
        // expects.
        new FastLoadHVACPackge(null, ref udp, IPAddress.Loopback, false).Start(0);

        Assert.True(processor.Wait(5000));
        IEnumerable<string> Block(int block) => Enumerable.Range(0, 8).Select(chunk => $"{block}:{chunk * 512}");
        // 0:0 goes unanswered; block 0 follows, its first chunk the resent 0:0; command 1 is
        // refused with 0; block 0 is sent again from offset 0; command 1 is accepted; command 4
        // ends it.
        Assert.Equal(["0:0", .. Block(0), "command 1", .. Block(0), "command 1", "command 4"], received);
    }

    [Fact]
    public void Upload_Throws_WhenTheProcessorNeverAnswers()
    {
        UdpClient udp = new UdpClient();

        // With nothing listening on that port, Start must give up with TimeoutException instead of
        // resending forever.
        Assert.Throws<TimeoutException>(() => new FastLoadHVACPackge(null, ref udp, IPAddress.Loopback, false).Start(0));
    }
}
