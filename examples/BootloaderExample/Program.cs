// Example: a calling program updating a processor's firmware from a HEX file or a release package.
using BootloaderLibrary.Manager;
using static BootloaderLibrary.Manager.BootloaderStatus;

// Updates a processor's firmware from the command line. It picks the manager call from the
// arguments, prints every status the manager reports, and waits until a COMPLETE or ERROR status
// arrives. It returns 0 only for COMPLETE.
if (args.Length != 2 && args.Length != 4)
{
    Console.WriteLine("usage: BootloaderExample <ip> <file.hex | package.zip> [bootloader-code hardware-guid]");
    return 1;
}

ManualResetEventSlim ended = new ManualResetEventSlim();
BootloaderStatusEnum last = BootloaderStatusEnum.NOT_SET;
BootloaderManager manager = new BootloaderManager();
manager.StatusUpdateDelegate = status =>
{
    Console.WriteLine($"{status.Status} (step {status.CurrentStep} of {status.TotalSteps}, value {status.Value}): {status.Message}");
    if (status.Status == BootloaderStatusEnum.COMPLETE || status.Status == BootloaderStatusEnum.ERROR)
    {
        // last is set before ended.Set, so the main thread reads the final status after Wait
        // returns.
        last = status.Status;
        ended.Set();
    }
};

try
{
    // Four arguments force the update with the given bootloader code and hardware GUID. Otherwise
    // a name ending in .zip, in any letter case, goes to the package update with an empty GUID,
    // and any other file goes to the HEX update.
    if (args.Length == 4)
        manager.UpdateProcessorFirmwareWithPackageForcedMode(args[0], args[1], int.Parse(args[2]), Guid.Parse(args[3]));
    else if (args[1].EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
        manager.UpdateProcessorFirmwareWithPackage(args[0], args[1], Guid.Empty);
    else
        manager.UpdateProcessorFirmware(args[0], args[1]);
}
catch (Exception ex)
{
    Console.WriteLine($"ERROR: {ex.Message}");
    return 1;
}

ended.Wait();
return last == BootloaderStatusEnum.COMPLETE ? 0 : 1;
