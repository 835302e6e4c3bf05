// Example: a calling program building a fast-load image and uploading it to a processor as an HVAC image.
using HsTransferProtocolLibrary.Packages;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;

// Builds a fast-load image with two device records and prints its size and SHA-256. It then wraps
// the image in the JSON that HVACFastLoaderParser reads and uploads it to UDP port 2006 of the
// given address.
if (args.Length != 1)
{
    Console.WriteLine("usage: HsTransferExample <ip>");
    return 1;
}

FastLoadPackge package = FastLoadPackge.PackageInstance(args[0]);
package.StartDeviceRecord(1, 59, "Living", "Dimmer");
package.RecordDeviceCall(1, new byte[] { 0x10, 0x01, 0xFF }, 3);
package.RecordDeviceCall(1, new byte[] { 0x10, 0x02, 0x80, 0x05 }, 4);
package.StartDeviceRecord(2, 61, "Kitchen", "Shades");
package.RecordDeviceCall(2, new byte[] { 0x20, 0x01 }, 2);
package.RecordDeviceCall(2, new byte[] { 0x20, 0x02, 0x40 }, 3);
package.RecordDeviceCall(2, new byte[] { 0x20, 0x03, 0x00, 0x0A, 0x0B }, 5);
package.EndUploadImage();
byte[] image = package.GetFastLoadImage();
Console.WriteLine($"Fast-load image: {image.Length} bytes, SHA-256 {Convert.ToHexString(SHA256.HashData(image))}");

// TotalBlocos rounds up to whole 4096-byte blocks: a 5000-byte image gives (5000 + 4095) / 4096 =
// 2.
JObject hvac = new JObject
{
    ["FileDataBuff"] = Convert.ToBase64String(image),
    ["TotalBlocos"] = (image.Length + 4095) / 4096,
    ["IpAddress"] = args[0],
    ["Port"] = 2006,
    ["DriverGuid"] = null
};
UdpClient udp = new UdpClient();
FastLoadHVACPackge upload = new FastLoadHVACPackge(hvac.ToString(), ref udp, IPAddress.Parse(args[0]), false);
// The upload starts at block 0, and Start returns only once the upload has ended.
upload.Start(0);
Console.WriteLine($"Upload to {args[0]} ended.");
return 0;
