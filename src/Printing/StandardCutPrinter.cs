/*
 * Printer driver for the standard cut models. The constructor sets a page width of 608, a 204
 * image resolution, undithered raster images and the code page table. Cut supports both total and
 * partial cuts, and each sends the font select and double-width-off commands before the cut bytes,
 * in that order, as three separate sends.
 */
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage;

namespace Custom.RenraNia.Printing
{
    sealed class StandardCutPrinter : PrinterDriver
    {
        /// <summary>
        /// PrinterFactory tests these codes before any other driver's list, so this driver is
        /// chosen for any code it shares with another list.
        /// </summary>
        public static int[] ModelCodes = { 0x5f, 0x65, 0x94, 0xa3, 0xa6, 0xb3 };
        /// <summary>
        /// The full and partial sequences differ only in their eighth byte, 0x31 against 0x32, and
        /// share the five leading bytes and the trailing three.
        /// </summary>
        public static byte[] FullCutBytes = { 0x0a, 0x0a, 0x0a, 0x0a, 0x0a, 0x1c, 0xc0, 0x31, 0x1c, 0xc0, 0x30 };
        public static byte[] PartialCutBytes = { 0x0a, 0x0a, 0x0a, 0x0a, 0x0a, 0x1c, 0xc0, 0x32, 0x1c, 0xc0, 0x30 };

        public StandardCutPrinter(PrinterConnection connection) : base(connection)
        {
            PrinterName = LockedStringList.ResolveString(4, 1599335265, 13L);
            PageWidth = 608;
            ImageResolution = 204;
            ImageDithered = false;

            ImageFormat = PrinterImageEncoder.PrinterMode.Raster;
            CodePageTable = new int[,] { { 0, 0 }, { 1, 2 }, { 2, 3 }, { 3, 4 }, { 4, 5 }, { 5, 19 } };
        }

        public override void Cut(CustomPrinter.CutType cutType)
        {
            if (cutType == CustomPrinter.CutType.CUT_TOTAL)
            {
                this.Connection.SendBytes(ByteCommands.FontSelectA);
                this.Connection.SendBytes(ByteCommands.DoubleWidthOff);
                this.Connection.SendBytes(FullCutBytes);
            }
            else if (cutType == CustomPrinter.CutType.CUT_PARTIAL)
            {
                this.Connection.SendBytes(ByteCommands.FontSelectA);
                this.Connection.SendBytes(ByteCommands.DoubleWidthOff);
                this.Connection.SendBytes(PartialCutBytes);
            }
            else
            {
                // Any value other than total or partial is rejected as a wrong parameter, and
                // nothing is sent.
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
        }
    }
}
