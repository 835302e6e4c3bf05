// Stand-in of a processor (not a device): its application on UDP 2006 and its bootloader on UDP 6234, with its own flash image.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace DeviceStandIn;

/// <summary>
/// Imitates a processor over UDP. Start binds the application port 2006 and the bootloader port
/// 6234, each served by a background thread that passes every packet to its handler under one lock
/// and sends back any reply. A reboot call on 2006 switches to bootloader mode, where application
/// calls go unanswered and SOH/EOT frames ending in a CRC-16/XMODEM can erase, write HEX records
/// into, verify and leave a 5 MiB flash image at 0x9D000000. Upload chunks are gathered per
/// 4096-byte block, and a block is kept only when all eight 512-byte chunks arrived.
/// </summary>
public class StandInDevice : IDisposable
{
    public const int APP_PORT = 2006;
    public const int BOOTLOADER_PORT = 6234;
    public const uint FLASH_START = 0x9D000000;
    private const int FLASH_SIZE = 0x500000;
    private const uint BOOT_FLASH_START = 0x9FC00000;
    private const int UPLOAD_BLOCK_SIZE = 4096;
    private const int UPLOAD_CHUNK_SIZE = 512;
    private const byte SOH = 0x01, EOT = 0x04, DLE = 0x10;
    private static readonly byte[] HEADER = Encoding.ASCII.GetBytes("HSN_S-UDP");

    private readonly StandInSettings settings;
    private readonly Action<string> log;
    private readonly object sync = new();
    private readonly List<UdpClient> sockets = new();
    private bool stopped;
    private bool inBootloader;

    // Bootloader: the flash image, the range written since the last erase and the HEX address bases.
    private readonly byte[] flash = new byte[FLASH_SIZE];
    private uint writtenStart = uint.MaxValue, writtenEnd;
    private uint linearBase, segmentBase;

    // Upload: the blocks kept, and the chunks of blocks not yet confirmed.
    private readonly SortedDictionary<int, byte[]> blocks = new();
    private readonly Dictionary<int, (byte[] Data, bool[] Chunks)> incoming = new();
    private bool uploadEnded;

    public StandInDevice(StandInSettings settings, Action<string> log)
    {
        this.settings = settings;
        this.log = log;
        Array.Fill(flash, (byte)0xFF);
    }

    public bool InBootloader { get { lock (sync) return inBootloader; } }

    public byte[] ReadFlash(uint address, int length)
    {
        lock (sync) return flash.AsSpan((int)(address - FLASH_START), length).ToArray();
    }

    public byte[][] UploadedBlocks()
    {
        lock (sync) return blocks.Values.Select(block => (byte[])block.Clone()).ToArray();
    }

    public void Start()
    {
        IPAddress ip = IPAddress.Parse(settings.IP);
        Listen(new UdpClient(new IPEndPoint(ip, APP_PORT)), HandleAppPacket);
        Listen(new UdpClient(new IPEndPoint(ip, BOOTLOADER_PORT)), HandleBootloaderFrame);
    }

    public void Dispose()
    {
        lock (sync) stopped = true;
        sockets.ForEach(socket => socket.Close());
    }

    private void Listen(UdpClient socket, Func<byte[], byte[]?> handle)
    {
        sockets.Add(socket);
        new Thread(() =>
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[]? reply;
                try
                {
                    byte[] packet = socket.Receive(ref from);
                    lock (sync) reply = handle(packet);
                    if (reply != null)
                        socket.Send(reply, reply.Length, from);
                }
                catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
                {
                    lock (sync) if (stopped) return;
                }
                catch (Exception ex)
                {
                    log($"Malformed packet ignored: {ex.Message}");
                }
            }
        }) { IsBackground = true }.Start();
    }

    private byte[]? HandleAppPacket(byte[] packet)
    {
        if (packet.Length < 12 || !packet.AsSpan(0, HEADER.Length).SequenceEqual(HEADER))
            return null;

        byte header0 = packet[9], header1 = packet[10];
        if (header0 == 2 && header1 == 1)
        {
            inBootloader = true;
            log("Reboot: now in bootloader mode.");
            return Answer(0x01, 0, 0, settings.BootloaderMajorVersion, settings.BootloaderMinorVersion);
        }
        // In bootloader mode the application does not run.
        if (inBootloader)
            return null;
        if (header0 == 3 && header1 == 0)
            return ProcessorAnswer();
        if (header0 == 4 && header1 == 9)
            return BiosAnswer();
        if (header0 == 10 && packet.Length >= 16)
            return UploadAnswer(packet);
        return null;
    }

    private byte[] AppAnswer(byte header0, byte header1, int length)
    {
        byte[] answer = new byte[length];
        HEADER.CopyTo(answer, 0);
        answer[9] = header0;
        answer[10] = header1;
        return answer;
    }

    private byte[] ProcessorAnswer()
    {
        byte[] answer = AppAnswer(3, 0, 82);
        Encoding.ASCII.GetBytes(settings.Name).AsSpan(0, Math.Min(settings.Name.Length, 19)).CopyTo(answer.AsSpan(12));
        settings.Version.CopyTo(answer, 32);
        Encoding.ASCII.GetBytes(settings.SerialNumber).AsSpan(0, Math.Min(settings.SerialNumber.Length, 16)).CopyTo(answer.AsSpan(42));
        IPAddress.Parse(settings.IP).GetAddressBytes().CopyTo(answer, 62);
        IPAddress.Parse(settings.Mask).GetAddressBytes().CopyTo(answer, 66);
        IPAddress.Parse(settings.Gateway).GetAddressBytes().CopyTo(answer, 70);
        settings.MacAddress.CopyTo(answer, 74);
        log("Processors query answered.");
        return answer;
    }

    private byte[] BiosAnswer()
    {
        byte[] answer = AppAnswer(4, 9, 42);
        settings.BiosVersion.CopyTo(answer, 12);
        answer[15] = (byte)settings.MaxModules;
        foreach ((int position, int value) in new[] { (16, settings.MaxUnits), (20, settings.EventBlock), (22, settings.StringVarBlock),
                     (26, settings.MaxScripts), (30, settings.MaxProcedures), (34, settings.MaxVariables), (38, settings.MaxScenes) })
        {
            answer[position] = (byte)value;
            answer[position + 1] = (byte)(value >> 8);
        }
        log("BIOS version query answered.");
        return answer;
    }

    private byte[] UploadAnswer(byte[] packet)
    {
        byte[] answer = packet.AsSpan(0, 13).ToArray();
        answer[12] = 1;
        if (packet[10] == 0)
        {
            if (uploadEnded)
            {
                blocks.Clear();
                uploadEnded = false;
            }
            int block = LittleEndian16(packet, 13), offset = LittleEndian16(packet, 15), length = LittleEndian16(packet, 17);
            if (!incoming.TryGetValue(block, out var received))
                incoming[block] = received = (new byte[UPLOAD_BLOCK_SIZE], new bool[UPLOAD_BLOCK_SIZE / UPLOAD_CHUNK_SIZE]);
            Array.Copy(packet, 19, received.Data, offset, length);
            received.Chunks[offset / UPLOAD_CHUNK_SIZE] = true;
        }
        else if (packet[13] == 1)
        {
            int block = LittleEndian16(packet, 14);
            bool complete = incoming.TryGetValue(block, out var received) && received.Chunks.All(chunk => chunk);
            if (complete)
                blocks[block] = received.Data;
            incoming.Remove(block);
            answer[12] = (byte)(complete ? 1 : 0);
            log(complete ? $"Upload: block {block} kept." : $"Upload: block {block} incomplete, asked again.");
        }
        else if (packet[13] == 4)
        {
            uploadEnded = true;
            byte[] held = blocks.Values.SelectMany(block => block).ToArray();
            // A fast-load image starts with its own size, 4 bytes low first.
            int imageSize = held.Length >= 4 ? Math.Min(BitConverter.ToInt32(held, 0), held.Length) : 0;
            log($"Upload ended: {blocks.Count} blocks, {held.Length} bytes held; image size in its header {imageSize} bytes, " +
                $"SHA-256 {Convert.ToHexString(SHA256.HashData(held.AsSpan(0, Math.Max(imageSize, 0))))}");
        }
        return answer;
    }

    private byte[]? HandleBootloaderFrame(byte[] frame)
    {
        if (!inBootloader)
            return null;
        byte[]? body = Unframe(frame);
        if (body == null || body.Length < 3)
            return null;
        byte[] content = body[..^2];
        if (Crc16(content) != (body[^2] | body[^1] << 8))
        {
            log("Bootloader: frame with a wrong CRC ignored.");
            return null;
        }

        switch (content[0])
        {
            case 0x01:
                log("Bootloader: boot info asked.");
                return Answer(0x01, 0, 0, settings.BootloaderMajorVersion, settings.BootloaderMinorVersion);
            case 0x07:
                log($"Bootloader: device model asked, bootloader code {settings.BootloaderCode}.");
                return Answer(0x07, (byte)settings.BootloaderCode);
            case 0x02:
                Array.Fill(flash, (byte)0xFF);
                writtenStart = uint.MaxValue;
                writtenEnd = 0;
                linearBase = segmentBase = 0;
                log("Bootloader: flash erased.");
                return Answer(0x02, 0);
            case 0x03:
                if (writtenEnd == 0)
                    log("Bootloader: writing the HEX records to flash.");
                WriteRecords(content);
                return Answer(0x03, 0);
            case 0x04:
                uint start = BitConverter.ToUInt32(content, 1), length = BitConverter.ToUInt32(content, 5);
                ushort crc = Crc16(flash.AsSpan((int)(start - FLASH_START), (int)length));
                log($"Bootloader: verify of {length} bytes from 0x{start:X8}, CRC 0x{crc:X4}.");
                return Answer(0x04, 0, (byte)crc, (byte)(crc >> 8));
            case 0x05:
                inBootloader = false;
                int size = writtenEnd > writtenStart ? (int)(writtenEnd - writtenStart) : 0;
                ushort running = size > 0 ? Crc16(flash.AsSpan((int)(writtenStart - FLASH_START), size)) : (ushort)0;
                log($"Bootloader: jump to application; running firmware of {size} bytes from 0x{writtenStart:X8}, CRC 0x{running:X4}.");
                return Answer(0x05, 0, 0, settings.BootloaderMajorVersion, settings.BootloaderMinorVersion);
        }
        return null;
    }

    /// <summary>
    /// Applies the binary Intel HEX records that follow the command byte to the flash image.
    /// </summary>
    private void WriteRecords(byte[] content)
    {
        int i = 1;
        while (i + 5 <= content.Length)
        {
            int count = content[i];
            uint address = (uint)(content[i + 1] << 8 | content[i + 2]);
            byte type = content[i + 3];
            byte[] data = content.AsSpan(i + 4, count).ToArray();
            i += 5 + count;
            switch (type)
            {
                case 0x00:
                    uint mapped = (linearBase + segmentBase + address) | 0x80000000;
                    // The boot flash holds the bootloader itself and is not written.
                    if (mapped >= BOOT_FLASH_START || mapped < FLASH_START)
                        break;
                    data.CopyTo(flash, (int)(mapped - FLASH_START));
                    writtenStart = Math.Min(writtenStart, mapped);
                    writtenEnd = Math.Max(writtenEnd, mapped + (uint)count);
                    break;
                case 0x02:
                    segmentBase = (uint)(data[0] << 12 | data[1] << 4);
                    linearBase = 0;
                    break;
                case 0x04:
                    linearBase = (uint)(data[0] << 24 | data[1] << 16);
                    segmentBase = 0;
                    break;
            }
        }
    }

    private static byte[]? Unframe(byte[] frame)
    {
        if (frame.Length < 2 || frame[0] != SOH)
            return null;
        List<byte> body = new();
        for (int i = 1; i < frame.Length; i++)
        {
            if (frame[i] == EOT)
                return body.ToArray();
            if (frame[i] == DLE)
                i++;
            if (i < frame.Length)
                body.Add(frame[i]);
        }
        return null;
    }

    private static byte[] Answer(params byte[] values) => [SOH, .. values, EOT];

    private static int LittleEndian16(byte[] data, int position) => data[position] | data[position + 1] << 8;

    /// <summary>
    /// CRC-16/XMODEM, bit by bit.
    /// </summary>
    private static ushort Crc16(ReadOnlySpan<byte> data)
    {
        int crc = 0;
        foreach (byte b in data)
        {
            for (int bit = 7; bit >= 0; bit--)
            {
                int feedback = ((crc >> 15) ^ (b >> bit)) & 1;
                crc = ((crc << 1) & 0xFFFF) ^ (feedback * 0x1021);
            }
        }
        return (ushort)crc;
    }
}
