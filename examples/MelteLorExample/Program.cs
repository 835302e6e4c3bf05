// Example: a calling program asking a processor for its identity and BIOS version over UDP 2006.
using MelteLor.Callbacks;
using MelteLor.Calls;
using System.Net;
using System.Net.Sockets;

if (args.Length != 1)
{
    Console.WriteLine("usage: MelteLorExample <ip>");
    return 1;
}

IPEndPoint processor = new IPEndPoint(IPAddress.Parse(args[0]), 2006);
using UdpClient udp = new UdpClient();
udp.Client.ReceiveTimeout = 2000;

GetProcessorsOnNetworkCallbackObject processors = new GetProcessorsOnNetworkCallbackObject();
if (!Run(new GetProcessorsOnNetworkCallObject(), processors))
    return 1;
foreach (ProcessorInfo info in processors.ProcessorInfos)
    Console.WriteLine($"Processor {info.Name}: version {info.Version}, serial {info.SerialNumber}, IP {info.IP}, mask {info.Mask}, gateway {info.Gateway}, MAC {info.MacAddress}");

GetBIOSVersionCallbackObject bios = new GetBIOSVersionCallbackObject();
if (!Run(new GetBIOSVersionCallObject(), bios))
    return 1;
BIOSInfos b = bios.biosInfo;
Console.WriteLine($"BIOS {b.Version}: {b.MaxModules} modules, {b.MaxUnits} units, {b.MaxScripts} scripts, {b.MaxProcedures} procedures, {b.MaxVar} variables, {b.MaxScenes} scenes");
return 0;

// Sends the call's block and hands each reply to the callback until it completes, then goes on
// with the callback's next call while it has one.
bool Run(CallObject call, CallbackObject callback)
{
    while (call != null)
    {
        byte[] block = call.GetNextDataBlock();
        udp.Send(block, block.Length, processor);
        bool answered = false;
        while (!answered)
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            byte[] reply;
            try
            {
                reply = udp.Receive(ref from);
            }
            catch (SocketException)
            {
                Console.WriteLine($"No answer from {processor}.");
                return false;
            }
            callback.ParseData(reply, from);
            answered = callback.CallCompleted || callback.HasNextCall;
        }
        call = callback.HasNextCall ? callback.NextCall : null;
    }
    return true;
}
