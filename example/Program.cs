using System;
using System.IO;
using System.Windows.Media.Imaging;
using Custom.RenraNia;
using Windows.Networking.Proximity;

namespace Example
{
    /// <summary>
    /// Does an app's part with the library: finds printers, opens one over the network, prints a
    /// short receipt, then greets each paired Bluetooth printer.
    /// Usage: dotnet run --project example -- HOST PORT [IMAGE]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- HOST PORT [IMAGE]");
                // Exit codes: 2 for bad usage, 1 for a printer error or an unsupported model, 0
                // when every step ran.
                return 2;
            }
            RenraNia api = new RenraNia();
            api.EnableLogAPI(true);
            Console.WriteLine("API version: " + api.GetAPIVersion());
            try
            {
                string[] found = api.EnumWifiDevices(1000);
                Console.WriteLine("Printers found: " + (found == null ? "none" : string.Join(", ", found)));

                // A PORT that is not a number makes int.Parse throw FormatException, which the
                // catch below does not take; the finally block still prints the log.
                CustomPrinter printer = api.GetPrinterDriverWIFI(args[0], int.Parse(args[1]));
                // A null driver is reported as an unsupported model, and nothing is printed before
                // exiting with 1.
                if (printer == null)
                {
                    Console.WriteLine("The printer's model is not supported.");
                    return 1;
                }
                Console.WriteLine("Name: " + printer.GetPrinterName());
                Console.WriteLine("Id: " + printer.GetPrinterId());
                Console.WriteLine("Firmware: " + printer.GetFirmwareVersion());
                Console.WriteLine("Page width: " + printer.GetPageWidth());
                Console.WriteLine("Port: " + printer.GetPortType());
                Console.WriteLine("Online: " + printer.IsPrinterOnline());

                printer.PrintTextLF("Hello from the example app");
                PrinterFont big = new PrinterFont();
                big.CharWidth = PrinterFont.FontSize.FONT_SIZE_X2;
                big.CharHeight = PrinterFont.FontSize.FONT_SIZE_X2;
                big.Emphasized = true;
                printer.PrintTextLF("TOTAL 12.50", big);
                printer.PrintBarcode("590123412345", CustomPrinter.BarcodeType.EAN13, CustomPrinter.BarcodeHriType.BOTTOM, CustomPrinter.BarcodeJustification.BARCODE_ALIGN_TO_CENTER, 2, 60);
                if (args.Length > 2)
                {
                    BitmapImage image = new BitmapImage();
                    using (FileStream stream = File.OpenRead(args[2]))
                    {
                        image.SetSource(stream);
                    }
                    printer.PrintImage(image);
                }
                printer.Feed(3);
                printer.Cut(CustomPrinter.CutType.CUT_TOTAL);
                printer.Close();

                // Bluetooth printers are tried only after the network printer has been closed; a
                // peer that gets no driver is skipped.
                PeerInformation[] peers = api.EnumBTDevices();
                if (peers != null)
                {
                    foreach (PeerInformation peer in peers)
                    {
                        CustomPrinter btPrinter = api.GetPrinterDriverBT(peer);
                        if (btPrinter != null)
                        {
                            btPrinter.PrintTextLF("Hello over Bluetooth, " + peer.DisplayName);
                            btPrinter.Close();
                        }
                    }
                }
                return 0;
            }
            catch (CustomException e)
            {
                Console.WriteLine("Printer error " + e.GetErrorCode() + ": " + e.ToString() + " " + e.GetAdditionalErrorDescription());
                return 1;
            }
            finally
            {
                // Runs on every exit once the API object exists, including the early return and an
                // exception that escapes Main.
                string[] log = api.GetLogMessages();
                Console.WriteLine("Log:");
                foreach (string entry in log)
                {
                    Console.WriteLine("  " + entry);
                }
            }
        }
    }
}
