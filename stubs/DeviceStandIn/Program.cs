// Stand-in of a processor and its bootloader (not a device): answers this project's UDP calls on 127.0.0.1, ports 2006 and 6234.
using DeviceStandIn;

StandInSettings settings = new StandInSettings();
if (args.Length > 0)
    settings.BootloaderCode = int.Parse(args[0]);

Console.WriteLine($"Stand-in device (not a real processor) on {settings.IP}, UDP {StandInDevice.APP_PORT} and {StandInDevice.BOOTLOADER_PORT}, bootloader code {settings.BootloaderCode}. Ctrl+C ends it.");
using StandInDevice device = new StandInDevice(settings, Console.WriteLine);
device.Start();
Thread.Sleep(Timeout.Infinite);
