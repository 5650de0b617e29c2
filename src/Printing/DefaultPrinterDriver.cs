/*
 * Sets up a printer driver with a fixed name, a page width of 0x180, an image resolution of 0xcc,
 * undithered raster images and a six-row code page table. It replaces the base class's cut so that
 * a total cut is actually sent to the printer.
 */
namespace Custom.RenraNia.Printing
{
    internal sealed class DefaultPrinterDriver : PrinterDriver
    {
        public static int[] ModelCodes = new int[] { 0x99 };
        public static byte[] CutCommand = new byte[] { 10, 10, 10 };

        public DefaultPrinterDriver(PrinterConnection connection) : base(connection)
        {
            base.PrinterName = LockedStringList.ResolveString(0, 1599335255, 6L);
            base.PageWidth = 0x180;
            base.ImageResolution = 0xcc;
            base.ImageDithered = false;
            base.ImageFormat = PrinterImageEncoder.PrinterMode.Raster;
            // Each row holds two integers. The base driver passes this table to the text encoder
            // whenever a font has no encoding character set.
            this.CodePageTable = new int[,] { { 0, 0 }, { 1, 2 }, { 2, 3 }, { 3, 4 }, { 4, 5 }, { 5, 0x13 } };
        }

        public override void Cut(CustomPrinter.CutType cutType)
        {
            // Only a total cut sends bytes: font A and double width off go first, then the three
            // cut bytes. A partial cut raises an unsupported-function warning, and any other value
            // raises a wrong-parameter error.
            if (cutType == CustomPrinter.CutType.CUT_TOTAL)
            {
                base.Connection.SendBytes(ByteCommands.FontSelectA);
                base.Connection.SendBytes(ByteCommands.DoubleWidthOff);
                base.Connection.SendBytes(CutCommand);
            }
            else
            {
                if (cutType != CustomPrinter.CutType.CUT_PARTIAL)
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
                }
                throw new CustomException(CustomException.ErrorCodes.WNG_UNSUPPORTEDFUNCTION, LockedStringList.ResolveString(1, 1599335294, 7L));
            }
        }
    }
}
