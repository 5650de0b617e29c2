/*
 * Printer driver for the legacy model codes. The constructor fixes a page width of 576, a 204
 * image resolution, undithered raster images and the code page table. Cut sends a font reset and
 * then a fixed byte run over the inherited Connection, and only a total cut is supported.
 */
using System.Windows;
using System.Windows.Controls;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage;

namespace Custom.RenraNia.Printing
{
    sealed class LegacyCutPrinter : PrinterDriver
    {
        public static byte[] CutBytes = { 0x0a, 0x0a, 0x0a, 0x0a };
        /// <summary>
        /// PrinterFactory picks this driver when the requested model matches one of these codes and
        /// none of StandardCutPrinter's.
        /// </summary>
        public static int[] LegacyModelCodes = new int[2] { 0xa1, 0x20b };
        public LegacyCutPrinter(PrinterConnection connection) : base(connection)
        {
            PrinterName = LockedStringList.ResolveString(2, 1599335054, 11L);
            PageWidth = 576;
            ImageResolution = 204;
            ImageDithered = false;

            ImageFormat = PrinterImageEncoder.PrinterMode.Raster;
            CodePageTable = new int[,] { { 0, 0 }, { 1, 2 }, { 2, 3 }, { 3, 4 }, { 4, 5 }, { 5, 19 } };
        }

        public override void Cut(CustomPrinter.CutType cutType)
        {
            // The font select and double-width-off commands go out before the cut bytes, as three
            // separate sends. A partial cut throws an unsupported-function warning without sending
            // anything, and any other value is rejected as a wrong parameter.
            if (cutType == CustomPrinter.CutType.CUT_TOTAL)
            {
                this.Connection.SendBytes(ByteCommands.FontSelectA);
                this.Connection.SendBytes(ByteCommands.DoubleWidthOff);
                this.Connection.SendBytes(CutBytes);
            }
            else if (cutType == CustomPrinter.CutType.CUT_PARTIAL)
            {
                throw new CustomException(CustomException.ErrorCodes.WNG_UNSUPPORTEDFUNCTION, LockedStringList.ResolveString(2, 1599335293, 6L));
            }
            else
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
        }
    }
}
