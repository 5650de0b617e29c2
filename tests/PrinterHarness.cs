using System;
using Xunit;
using StandInPrinter;

// The library keeps its log, timeouts and discovery socket in static state, and discovery uses
// fixed UDP ports, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Custom.RenraNia.Tests
{
    /// <summary>
    /// A stand-in printer on a free port and a driver opened on it through RenraNia, as an app
    /// opens one.
    /// </summary>
    internal sealed class PrinterHarness : IDisposable
    {
        public readonly Printer Printer;
        public readonly CustomPrinter Driver;

        public PrinterHarness(int model = 95)
        {
            Printer = new Printer { ModelCode = model };
            Printer.Start();
            Driver = new RenraNia().GetPrinterDriverWIFI("127.0.0.1", Printer.Port);
            Printer.ClearReceived();
        }

        /// <summary>
        /// The bytes the printer received since the last call. A status query goes first: the
        /// printer answers it only after all that was sent before it has arrived.
        /// </summary>
        public byte[] Sent()
        {
            Driver.GetPrinterFullStatusBuffer();
            byte[] bytes = Printer.Received;
            Printer.ClearReceived();
            return bytes;
        }

        public void Dispose()
        {
            if (Driver != null)
            {
                Driver.Close();
            }
            Printer.Stop();
        }

        /// <summary>
        /// Where part stands in bytes, or -1.
        /// </summary>
        public static int IndexOf(byte[] bytes, byte[] part)
        {
            return bytes.AsSpan().IndexOf(part);
        }

        public static byte[] Concat(params object[] parts)
        {
            System.Collections.Generic.List<byte> all = new System.Collections.Generic.List<byte>();
            foreach (object part in parts)
            {
                all.AddRange(part is string text ? System.Text.Encoding.ASCII.GetBytes(text) : (byte[])part);
            }
            return all.ToArray();
        }
    }
}
