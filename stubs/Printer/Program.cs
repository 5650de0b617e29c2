// Stand-in printer: a stand-in for the printer device, answering the library's queries on loopback.
// dotnet run --project stubs/Printer -- [--port 9100] [--model 95] [--firmware 1.00] [--status 0] [--discovery-reply TEXT]
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace StandInPrinter;

public static class Program
{
    public static int Main(string[] args)
    {
        Dictionary<string, string> a = new()
        {
            ["--port"] = "9100", ["--model"] = "95", ["--firmware"] = "1.00", ["--status"] = "0", ["--discovery-reply"] = null,
        };
        Printer printer;
        try
        {
            for (int i = 0; i < args.Length; i += 2)
            {
                if (!a.ContainsKey(args[i]) || i + 1 >= args.Length)
                {
                    throw new ArgumentException("bad argument " + args[i]);
                }
                a[args[i]] = args[i + 1];
            }
            string s = a["--status"];
            uint status = s.StartsWith("0x") ? Convert.ToUInt32(s, 16) : uint.Parse(s);
            printer = new Printer
            {
                ModelCode = int.Parse(a["--model"]), Firmware = a["--firmware"], Status = status,
                DiscoveryReply = a["--discovery-reply"], Output = Console.Out,
            };
            printer.Start(int.Parse(a["--port"]));
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message + "\nusage: [--port 9100] [--model 95] [--firmware 1.00] [--status 0] [--discovery-reply TEXT]");
            return 2;
        }
        ManualResetEvent done = new(false);
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
        using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); }))
        {
            Console.WriteLine("Stand-in printer listening on 127.0.0.1:" + printer.Port
                + (a["--discovery-reply"] != null ? ", UDP discovery on 127.0.0.1:" + printer.DiscoveryPort : "") + " (Ctrl+C ends it)");
            done.WaitOne();
        }
        printer.Stop();
        return 0;
    }
}
