/*
 * Tests how call objects build request blocks and how callback objects parse replies. Every block
 * starts with the 9-byte default header and two command bytes at 9 and 10, and Fields slices a
 * block so that only the bytes from a given index are compared. Reply builds a zeroed reply with
 * that header and command bytes, and each callback test writes fields at fixed offsets before
 * passing it to ParseData with a processor endpoint. The tests check that replies with other
 * command bytes or too short a length are ignored, that paging callbacks offer a NextCall, and
 * that fields come out as strings, numbers and status enums.
 */
using MelteLor.Callbacks;
using MelteLor.Calls;
using System.Net;
using System.Text;

namespace Tests;

public class MelteLorCallTests
{
    /// <summary>
    /// Builds a new block on each call and returns it from index from onward.
    /// </summary>
    private static byte[] Fields(CallObject call, int from) => call.GetNextDataBlock()[from..];

    [Fact]
    public void EveryCall_StartsWithTheHeaderAndItsCommandBytes()
    {
        foreach ((CallObject call, byte header0, byte header1) in new (CallObject, byte, byte)[] {
            (new GetProcessorsOnNetworkCallObject(), 3, 0), (new GetBIOSVersionCallObject(), 4, 9), (new EnablePressToShowCallObject(), 207, 3),
            (new DisablePressToShowCallObject(), 207, 4), (new StartRandomSearchCallObject(2, 1, true), 207, 1), (new CancelRandomSearchCallObject(), 207, 0),
            (new RestartNetworkCallObject(), 1, 7), (new GetFastLoadStatusCallObject(), 206, 0), (new IdentifyModuleBySerialNumberCallObject(new byte[6], true), 1, 1) })
        {
            byte[] block = call.GetNextDataBlock();
            Assert.Equal(CallbackObject.DEFAULT_HEADER, block[..9]);
            Assert.Equal((header0, header1), (block[9], block[10]));
        }
        // Arguments 2 and 1 sit at 12 and 13, and true becomes 1 at 14.
        Assert.Equal(new byte[] { 0, 2, 1, 1 }, Fields(new StartRandomSearchCallObject(2, 1, true), 11));
        // The six serial bytes land in order at 17 to 22 of the block.
        Assert.Equal(new byte[] { 0, 16, 125, 1, 255, 0, 1, 2, 3, 4, 5, 6, 4, 238, 0, 0, 1 },
            Fields(new IdentifyModuleBySerialNumberCallObject(new byte[] { 1, 2, 3, 4, 5, 6 }, true), 11));
    }

    [Fact]
    public void ChangeDeviceAddress_WritesEachModeAndThrowsWithNone()
    {
        ChangeDeviceAddressCallObject call = new ChangeDeviceAddressCallObject();
        // With no mode chosen there is nothing to build, so GetNextDataBlock throws.
        Assert.Throws<Exception>(() => call.GetNextDataBlock());

        // Each mode call replaces the previous one on the same object.
        call.ChangeAddressBySerialNumber(300, new byte[] { 1, 2, 3, 4, 5, 6 });
        // Byte 12 is the mode (0, by serial); 300 = 0x012C goes low byte first as 0x2C, 0x01, then
        // the serial.
        Assert.Equal(new byte[] { 207, 5, 0, 0, 0x2C, 0x01, 1, 2, 3, 4, 5, 6 }, Fields(call, 9));
        call.ChangeAllAddresses(258);
        // Mode 1 with 258 = 0x0102 as 2, 1; no serial follows, so the block is 15 bytes.
        Assert.Equal(new byte[] { 207, 5, 0, 1, 2, 1 }, Fields(call, 9));
        call.ChangeAllAddressesForModel(7, "MD4", "EXT");
        byte[] byModel = call.GetNextDataBlock();
        Assert.Equal((35, 2, 7), (byModel.Length, byModel[12], byModel[13]));
        // Model name and extension are joined by a slash in a 20-byte field from 15, zero-filled
        // to the end.
        Assert.Equal("MD4/EXT", Encoding.ASCII.GetString(byModel, 15, 7));
        Assert.All(byModel[22..], b => Assert.Equal(0, b));
    }

    [Fact]
    public void CloudData_WritesAGuidReadsAndThrowsPast512Bytes()
    {
        Guid guid = Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e");
        CloudDataCallObject call = new CloudDataCallObject();

        call.WriteDataToTable(3, guid);
        byte[] write = call.GetNextDataBlock();
        // Byte 12 is 1 for a write and byte 13 the table position.
        Assert.Equal((46, 211, 1, 3), (write.Length, write[9], write[12], write[13]));
        // The GUID goes as 32 hex digits without dashes ("N" format) at 14 to 45.
        Assert.Equal(guid.ToString("N"), Encoding.ASCII.GetString(write, 14, 32));

        call.WriteDataToTable(4, new string('x', 33));
        // A string write takes 526 bytes, 14 ahead of a 512-byte field, though the text is 33.
        Assert.Equal(526, call.GetNextDataBlock().Length);

        call.ReadFromTable(5);
        // A read puts 0 at 12 and the position at 13, and the block is 46 bytes again.
        Assert.Equal(new byte[] { 0, 0, 5 }, call.GetNextDataBlock()[11..14]);
        Assert.Equal(46, call.GetNextDataBlock().Length);

        // 513 characters overflow the field and throw when written, not when built.
        Assert.Throws<Exception>(() => call.WriteDataToTable(1, new string('x', 513)));
    }

    [Fact]
    public void ChangeProcessorIP_WritesSerialAndAddressesAt28()
    {
        byte[] block = new ChangeProcessorIPCallObject("SN42", "10.0.0.5", "10.0.0.9", "255.255.255.0", "10.0.0.1").GetNextDataBlock();

        Assert.Equal((44, 3, 123), (block.Length, block[9], block[10]));
        Assert.Equal("SN42", Encoding.ASCII.GetString(block, 12, 4));
        // The four addresses follow at 28 in argument order, which the reply test reads as old IP,
        // new IP, mask and gateway.
        Assert.Equal(new byte[] { 10, 0, 0, 5, 10, 0, 0, 9, 255, 255, 255, 0, 10, 0, 0, 1 }, block[28..]);
    }

    [Fact]
    public void PagingCalls_WriteTheirFieldsLowByteFirst()
    {
        Assert.Equal(new byte[] { 100, 1, 2, 1, 0 }, Fields(new GetConnectDevicesOnProcessorCallObject(258), 9));
        // Slice 3 becomes offset 3 × 512 = 1536 = 0x0600 and length 512 = 0x0200, both low byte
        // first; the download test reads this offset back from byte 12.
        Assert.Equal(new byte[] { 10, 2, 0, 0x00, 0x06, 0x00, 0x02 }, Fields(new GetDownloadPackageSliceCallObject(3), 9));
        // 1000 = 0x03E8 goes as 0xE8, 0x03.
        Assert.Equal(new byte[] { 10, 3, 0, 2, 0xE8, 0x03 }, Fields(new PrepareDownloadProjectFromProcessorCallObject(1000), 9));
        Assert.Equal(new byte[] { 205, 1, 0, 4, 64 }, Fields(new GetLearnableLightsCallObject(4, 64), 9));
        // A negative size throws when the block is built.
        Assert.Throws<Exception>(() => new PrepareDownloadProjectFromProcessorCallObject(-1).GetNextDataBlock());
    }
}

public class MelteLorCallbackTests
{
    /// <summary>
    /// Callbacks copy this address into results, as DeviceInfo.ProcessorIP and
    /// ProjectInfos.IpAddress show.
    /// </summary>
    private static readonly IPEndPoint Processor = new IPEndPoint(IPAddress.Parse("192.168.0.20"), 2006);

    internal static byte[] Reply(byte header0, byte header1, int length)
    {
        byte[] reply = new byte[length];
        CallbackObject.DEFAULT_HEADER.CopyTo(reply, 0);
        reply[9] = header0;
        reply[10] = header1;
        return reply;
    }

    [Fact]
    public void Processors_AreReadOnceEach_AndOtherRepliesIgnored()
    {
        byte[] reply = Reply(3, 0, 82);
        Encoding.ASCII.GetBytes("Hub").CopyTo(reply, 12);
        new byte[] { 4, 2, 0, 7 }.CopyTo(reply, 32);
        Encoding.ASCII.GetBytes("SN-1").CopyTo(reply, 42);
        // From 62: IP, mask and gateway, four bytes each, then a 6-byte MAC that reads as
        // upper-case colon-separated hex.
        new byte[] { 10, 0, 0, 8, 255, 255, 0, 0, 10, 0, 0, 1, 0xAA, 0xBB, 0xCC, 1, 2, 3 }.CopyTo(reply, 62);
        GetProcessorsOnNetworkCallbackObject callback = new GetProcessorsOnNetworkCallbackObject();

        // A reply with other command bytes is ignored.
        callback.ParseData(Reply(4, 9, 82), Processor);
        Assert.False(callback.CallCompleted);
        // A reply that fails to parse leaves the callback free for the next one.
        Assert.Throws<NullReferenceException>(() => callback.ParseData(reply, null));
        // Running it on a task with a five-second limit turns a callback blocked by the failed
        // parse into a failure instead of a hang.
        Assert.True(Task.Run(() => callback.ParseData(reply, Processor)).Wait(TimeSpan.FromSeconds(5)));
        // The same reply again must not add a second processor.
        callback.ParseData(reply, Processor);

        ProcessorInfo info = Assert.Single(callback.ProcessorInfos);
        Assert.Equal(("Hub", "4.2.0.7", "SN-1", "10.0.0.8", "255.255.0.0", "10.0.0.1", "AA:BB:CC:01:02:03"),
            (info.Name, info.Version, info.SerialNumber, info.IP, info.Mask, info.Gateway, info.MacAddress));
        Assert.True(callback.CallCompleted);
    }

    [Fact]
    public void BiosVersion_ReadsVersionAndCapacities()
    {
        byte[] reply = Reply(4, 9, 42);
        // From 12: version 3.1.4, MaxModules 200, and MaxUnits 1000 as 0xE8, 0x03, low byte first.
        new byte[] { 3, 1, 4, 200, 0xE8, 0x03 }.CopyTo(reply, 12);
        reply[26] = 250;
        reply[34] = 0x00;
        // 0x00, 0x02 at 34 reads as MaxVar 512, while 0xFF, 0xFF at 36 comes out as CadVar 0.
        reply[35] = 0x02;
        reply[36] = 0xFF;
        reply[37] = 0xFF;
        reply[38] = 128;
        GetBIOSVersionCallbackObject callback = new GetBIOSVersionCallbackObject();

        callback.ParseData(Reply(207, 3, 12), Processor);
        Assert.False(callback.CallCompleted);
        callback.ParseData(reply, Processor);

        BIOSInfos bios = callback.biosInfo;
        Assert.Equal(("3.1.4", 200, 1000, 250, 512, 0, 128), (bios.Version, bios.MaxModules, bios.MaxUnits, bios.MaxScripts, bios.MaxVar, bios.CadVar, bios.MaxScenes));
        Assert.True(callback.CallCompleted);
    }

    private static byte[] DevicesReply(int count, int nextPosition)
    {
        // An 82-byte head followed by 40 bytes per device.
        byte[] reply = Reply(100, 1, 82 + count * 40);
        reply[12] = 70;
        reply[13] = 40;
        // Byte 14 is the device count, 15 the MaxModules value, 16 the next position.
        reply[14] = (byte)count;
        reply[15] = 64;
        reply[16] = (byte)nextPosition;
        for (int i = 0; i < count; i++)
        {
            int at = 82 + i * 40;
            reply[at] = 3;
            reply[at + 5] = (byte)(i + 1);
            Encoding.ASCII.GetBytes("MD4").CopyTo(reply, at + 11);
            Encoding.ASCII.GetBytes("KEYPAD").CopyTo(reply, at + 18);
            // Six key bytes at +28, then CRC bytes 0x12, 0x34 read most significant first as
            // 0x1234; the id at +5 is i + 1.
            new byte[] { 1, 2, 3, 4, 5, (byte)i, 0x12, 0x34 }.CopyTo(reply, at + 28);
        }
        return reply;
    }

    [Fact]
    public void ConnectedDevices_PageThroughNextCall()
    {
        GetConnectedDevicesOnProcessorCallbackObject callback = new GetConnectedDevicesOnProcessorCallbackObject();

        callback.ParseData(DevicesReply(24, 5), Processor);
        Assert.True(callback.HasNextCall);
        Assert.False(callback.CallCompleted);
        // With 24 devices and next position 5, the follow-up call reads from index 29.
        Assert.Equal(29, Assert.IsType<GetConnectDevicesOnProcessorCallObject>(callback.NextCall).ReadIndex);

        // Next position 0 ends the paging.
        callback.ParseData(DevicesReply(1, 0), Processor);
        Assert.True(callback.CallCompleted);
        Assert.False(callback.HasNextCall);
        Assert.Equal(25, callback.DeviceInfos.Count);
        DeviceInfo device = callback.DeviceInfos[23];
        // Device 23's last key byte shows as hex 17; ProcessorIP comes from the endpoint.
        Assert.Equal(("01:02:03:04:05:17/MD4/KEYPAD", 24, 0x1234, "192.168.0.20", 64), (device.Key, device.DeviceID, device.CRC, device.ProcessorIP, callback.MaxModules));
    }

    [Fact]
    public void ChangeProcessorIP_ReadsTheNewSettings()
    {
        byte[] reply = Reply(3, 123, 44);
        Encoding.ASCII.GetBytes("SN42").CopyTo(reply, 12);
        new byte[] { 10, 0, 0, 5, 10, 0, 0, 9, 255, 255, 255, 0, 10, 0, 0, 1 }.CopyTo(reply, 28);
        ChangeProcessorIPCallbackObject callback = new ChangeProcessorIPCallbackObject();

        callback.ParseData(reply, Processor);

        ChangeProcessorIPInfo info = callback.procInfo;
        Assert.Equal(("SN42", "10.0.0.5", "10.0.0.9", "255.255.255.0", "10.0.0.1"), (info.SerialNumber, info.OldIP, info.NewIP, info.NewMask, info.NewGateway));
        Assert.True(callback.CallCompleted);
    }

    [Fact]
    public void CloudData_ReadsTheGuidBack()
    {
        Guid guid = Guid.NewGuid();
        byte[] reply = Reply(211, 0, 46);
        // Byte 12 stays 0, the answer to a read, so the GUID is parsed from its 32 hex digits at
        // 14.
        reply[13] = 3;
        Encoding.ASCII.GetBytes(guid.ToString("N")).CopyTo(reply, 14);
        CloudDataCallbackObject read = new CloudDataCallbackObject();

        read.ParseData(reply, Processor);
        Assert.Equal((guid, 3, true), (read.GuidValue, read.TablePosition, read.CallCompleted));

        // 1 marks a write's answer, which carries no GUID, so GuidValue stays empty.
        reply[12] = 1;
        CloudDataCallbackObject written = new CloudDataCallbackObject();
        written.ParseData(reply, Processor);
        Assert.Equal(Guid.Empty, written.GuidValue);
    }

    [Fact]
    public void CommandCallbacks_CompleteOnTheirOwnReplyOnly()
    {
        // The serial-number identify callback completes on 0, 0, not on the 1, 1 its call sends.
        foreach ((CallbackObject callback, byte header0, byte header1) in new (CallbackObject, byte, byte)[] {
            (new EnablePressToShowCallbackObject(), 207, 3), (new DisablePressToShowCallbackObject(), 207, 4),
            (new StartRandomSearchCallbackObject(), 207, 1), (new CancelRandomSearchCallbackObject(), 207, 0),
            (new IdentifyModuleBySerialNumberCallbackObject(), 0, 0), (new RestartNetworkCallbackObject(), 1, 7),
            (new ChangeDeviceAddressCallbackObject(), 207, 5) })
        {
            callback.ParseData(Reply(99, 99, 13), Processor);
            Assert.False(callback.CallCompleted);
            callback.ParseData(Reply(header0, header1, 13), Processor);
            Assert.True(callback.CallCompleted);
        }
    }

    [Fact]
    public void FastLoadStatus_ReadsMapsCountsAndEachModuleStatus()
    {
        byte[] reply = Reply(206, 0, 362);
        // With Updating_Module, byte 32 names the module updating when the IR flag is false and
        // byte 37 when it is true.
        reply[26] = (byte)FastLoadInfo.FastLoadInfoStatus.Updating_Module;
        reply[32] = 3;
        reply[37] = 5;
        // Read as day, month, year after 2000, hour, minute and second.
        new byte[] { 4, 5, 7, 13, 30, 59 }.CopyTo(reply, 16);
        reply[112] = 0b0011_1010;        // updated: 1, 3, 4, 5
        reply[162] = 0b0000_0110;        // online: 1, 2
        reply[212] = 0b0001_0010;        // IR ok: 1, 4
        reply[312] = 0b0000_1010;        // connected: 1, 3
        GetFastLoadStatusCallbackObject callback = new GetFastLoadStatusCallbackObject();

        // A 14-byte reply is too short and is ignored.
        callback.ParseData(Reply(206, 0, 14), Processor);
        Assert.False(callback.CallCompleted);
        callback.ParseData(reply, Processor);

        FastLoadInfo info = callback.FastLoadInfo;
        Assert.True(callback.CallCompleted);
        Assert.Equal((2, 4, true, true), (info.OnlineCount, info.UpdatedCount, info.HasIROkMap, info.HasIRConnectedMap));
        Assert.Equal(new DateTime(2007, 5, 4, 13, 30, 59), info.Timestamp);
        // With the connected map, online status needs both maps: module 1 is in both (ONLINE), 2
        // only in online (OFFLINE), 3 only in connected (DEVICE_MISMATCH).
        Assert.Equal(FastLoadInfo.FastLoadInfoOnlineStatus.ONLINE, info.GetOnlineStatusForModuleID(1));
        Assert.Equal(FastLoadInfo.FastLoadInfoOnlineStatus.OFFLINE, info.GetOnlineStatusForModuleID(2));
        Assert.Equal(FastLoadInfo.FastLoadInfoOnlineStatus.DEVICE_MISMATCH, info.GetOnlineStatusForModuleID(3));
        // With false, byte 32 and the updated map decide; module 3 is UPDATING even though it is
        // also in the updated map.
        Assert.Equal(FastLoadInfo.FastLoadInfoUpdateStatus.UPDATING, info.GetUpdateStatusForModuleID(3, false));
        Assert.Equal(FastLoadInfo.FastLoadInfoUpdateStatus.UPDATED, info.GetUpdateStatusForModuleID(1, false));
        Assert.Equal(FastLoadInfo.FastLoadInfoUpdateStatus.NOT_UPDATED, info.GetUpdateStatusForModuleID(2, false));
        // With true, byte 37 and the IR ok map decide instead, so module 3 is NOT_UPDATED despite
        // its updated bit.
        Assert.Equal(FastLoadInfo.FastLoadInfoUpdateStatus.UPDATED, info.GetUpdateStatusForModuleID(4, true));
        Assert.Equal(FastLoadInfo.FastLoadInfoUpdateStatus.UPDATING, info.GetUpdateStatusForModuleID(5, true));
        Assert.Equal(FastLoadInfo.FastLoadInfoUpdateStatus.NOT_UPDATED, info.GetUpdateStatusForModuleID(3, true));

        // Cutting at 212 drops both IR maps, so the online map alone decides and module 2 reads
        // ONLINE.
        byte[] shortReply = reply[..212];
        GetFastLoadStatusCallbackObject withoutIR = new GetFastLoadStatusCallbackObject();
        withoutIR.ParseData(shortReply, Processor);
        Assert.False(withoutIR.FastLoadInfo.HasIRConnectedMap);
        Assert.Equal(FastLoadInfo.FastLoadInfoOnlineStatus.ONLINE, withoutIR.FastLoadInfo.GetOnlineStatusForModuleID(2));
        // Without the IR ok map, true gives NOT_UPDATED even for module 1.
        Assert.Equal(FastLoadInfo.FastLoadInfoUpdateStatus.NOT_UPDATED, withoutIR.FastLoadInfo.GetUpdateStatusForModuleID(1, true));
    }

    private static byte[] LightsReply(int groups, int group, int items)
    {
        // A 32-byte head and 6 bytes per item.
        byte[] reply = Reply(0xCD, 0x01, 32 + items * 6);
        reply[12] = 1;
        reply[13] = (byte)groups;
        reply[14] = (byte)items;
        reply[17] = (byte)group;
        reply[18] = (byte)(7 + group);
        reply[21] = (byte)items;
        reply[31] = 6;
        for (int i = 0; i < items; i++)
            new byte[] { (byte)(10 + i), 0, 2, 0, 100, 1 }.CopyTo(reply, 32 + i * 6);
        return reply;
    }

    [Fact]
    public void LearnableLights_ReadNoneItemsAndTheNextGroup()
    {
        // A bare 13-byte reply means there are no lights, and it still completes the call.
        byte[] none = Reply(0xCD, 0x01, 13);
        GetLearnableLightsCallbackObject empty = new GetLearnableLightsCallbackObject();
        empty.ParseData(none, Processor);
        Assert.Equal((false, true), (empty.HasLearnableLight, empty.CallCompleted));

        GetLearnableLightsCallbackObject callback = new GetLearnableLightsCallbackObject();
        callback.ParseData(LightsReply(2, 1, 2), Processor);
        Assert.True(callback.HasNextCall);
        Assert.Equal(new byte[] { 1, 0 }, callback.NextCall.GetNextDataBlock()[12..]);
        LearnableLight light = Assert.Single(callback.learnableLights);
        Assert.Equal(new[] { 10, 11 }, light.ItemsGroup.Select(item => item.Addr));
        // Port, value and state come from item bytes 2, 4 and 5.
        Assert.Equal((2, 100u, 1), (light.ItemsGroup[0].PortNumber, light.ItemsGroup[0].ValueUnit, light.ItemsGroup[0].StateUnit));

        // Group 3 of 2 ends the paging with no further call.
        callback.ParseData(LightsReply(2, 3, 1), Processor);
        Assert.Equal((true, false), (callback.CallCompleted, callback.HasNextCall));
    }

    private static byte[] Slice(int offset, byte[] data)
    {
        // Offset at 12 and length at 14, both low byte first, then the data from 16.
        byte[] reply = Reply(10, 2, 16 + data.Length);
        reply[12] = (byte)offset;
        reply[13] = (byte)(offset >> 8);
        reply[14] = (byte)data.Length;
        reply[15] = (byte)(data.Length >> 8);
        data.CopyTo(reply, 16);
        return reply;
    }

    [Fact]
    public void ProjectDownload_PreparesThenReadsHeaderInfosAndFileBytes()
    {
        byte[] file = Enumerable.Range(0, 600).Select(i => (byte)i).ToArray();
        byte[] header = new byte[1024];
        // Header fields: size as an int at 1, name at 6, version at 57, a ToBinary date at 58,
        // machine at 66 and user at 116; the file follows the 1024-byte header.
        BitConverter.GetBytes(file.Length).CopyTo(header, 1);
        Encoding.UTF8.GetBytes("Casa").CopyTo(header, 6);
        header[57] = 9;
        BitConverter.GetBytes(new DateTime(2026, 5, 4).ToBinary()).CopyTo(header, 58);
        Encoding.UTF8.GetBytes("PC").CopyTo(header, 66);
        Encoding.UTF8.GetBytes("Ana").CopyTo(header, 116);
        // 1624 bytes in all, so at most (1624 + 511) / 512 = 4 slices.
        byte[] stored = [.. header, .. file];
        PrepareDownloadProjectFromProcessorCallbackObject prepare = new PrepareDownloadProjectFromProcessorCallbackObject();
        byte[] prepared = Reply(10, 3, 17);
        prepared[13] = 1;
        // Byte 13 gives Addr 1 and byte 15 gives Size 0x20 = 32.
        prepared[15] = 0x20;

        prepare.ParseData(prepared, Processor);
        Assert.Equal((1, 32, true), (prepare.Addr, prepare.Size, prepare.HasNextCall));
        CallObject next = prepare.NextCall;
        GetDownloadPackgeSliceCallbackObject download = Assert.IsType<GetDownloadPackgeSliceCallbackObject>(next.ExpectedeCallBack);

        for (int slice = 0; !download.CallCompleted; slice++)
        {
            Assert.True(slice < (stored.Length + 511) / 512, "more slices than the file needs");
            // Each request carries its offset low byte first at 12; the loop answers with up to
            // 512 stored bytes from there and follows NextCall until the callback completes.
            int offset = BitConverter.ToUInt16(next.GetNextDataBlock(), 12);
            download.ParseData(Slice(offset, stored.Skip(offset).Take(512).ToArray()), Processor);
            next = download.NextCall;
        }

        ProjectInfos info = download.ProjectInfo;
        Assert.Equal((600, "Casa", 9, new DateTime(2026, 5, 4), "PC", "Ana", "192.168.0.20"),
            (info.ProjectSize, info.ProjectName, info.ProjectVersion, info.ProjectLastUpload, info.MachineName, info.UserName, info.IpAddress));
        // Only the first 600 bytes of fileBuffer are compared.
        Assert.Equal(file, info.fileBuffer[..600]);
    }
}
