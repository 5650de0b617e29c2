/*
 * Defines the base printer type that callers program against. Nested enums name the options for
 * images, barcodes, cutting, ejecting and the connection kind. Every method is virtual and has a
 * default body that does nothing or returns false, zero, null or a fixed resolved string. Real
 * printing, I/O or status comes only from a class that overrides these members. A caller holding a
 * plain base instance therefore gets no device output and must allow for null from the status and
 * read methods.
 */
using System.Windows.Media.Imaging;
using Custom.RenraNia.Printing;

namespace Custom.RenraNia
{
    public class CustomPrinter
    {
        public enum ImageScale
        {
            IMAGE_SCALE_NONE,
            IMAGE_SCALE_TO_FIT,
            IMAGE_SCALE_TO_WIDTH
        }

        /// <summary>
        /// Left is zero and the other two values are negative, the same pattern
        /// BarcodeJustification follows.
        /// </summary>
        public enum ImageJustification
        {
            IMAGE_ALIGN_TO_LEFT,
            IMAGE_ALIGN_TO_CENTER = -1,
            IMAGE_ALIGN_TO_RIGHT = -2
        }

        public enum CommPortType
        {
            COMMTYPE_BLUETOOTH,
            COMMTYPE_WIFI
        }

        /// <summary>
        /// Each symbology has a distinct negative value from -1 to -10; nothing shown here turns
        /// them into printer commands.
        /// </summary>
        public enum BarcodeType
        {
            CODABAR = -1,
            UPCA = -2,
            UPCE = -3,
            EAN13 = -4,
            EAN8 = -5,
            CODE39 = -6,
            ITF = -7,
            CODE93 = -8,
            CODE128 = -9,
            CODE32 = -10,
        }

        public enum BarcodeHriType
        {
            NONE,
            TOP,
            BOTTOM,
            TOPBOTTOM
        }

        public enum BarcodeJustification
        {
            BARCODE_ALIGN_TO_LEFT,
            BARCODE_ALIGN_TO_CENTER = -1,
            BARCODE_ALIGN_TO_RIGHT = -2
        }

        public enum CutType
        {
            CUT_TOTAL,
            CUT_PARTIAL
        }

        public enum EjectType
        {
            EJ_EJECT,
            EJ_RETRACT
        }

        public virtual string GetAPIVersion()
        {
            return LockedStringList.ResolveString(5, 1599334970, 5L);
        }

        /// <summary>
        /// The default reports offline, so code that checks this before printing skips the job on a
        /// plain base instance.
        /// </summary>
        public virtual bool IsPrinterOnline()
        {
            return false;
        }

        public virtual int GetPrinterId()
        {
            return 0;
        }

        public virtual string GetFirmwareVersion()
        {
            return LockedStringList.ResolveString(7, 1599334968, 15L);
        }

        /// <summary>
        /// Both full-status getters return null by default, so callers must check the result before
        /// reading from it.
        /// </summary>
        public virtual byte[] GetPrinterFullStatusBuffer()
        {
            return null;
        }

        public virtual PrinterStatus GetPrinterFullStatus()
        {
            return null;
        }

        public virtual string GetPrinterName()
        {
            return LockedStringList.ResolveString(0, 1599334975, 1L);
        }

        public virtual int GetPageWidth()
        {
            return 0;
        }

        public virtual void Close()
        {
        }

        /// <summary>
        /// Defaults to Bluetooth, the zero value of CommPortType, whatever the actual connection
        /// is.
        /// </summary>
        public virtual CustomPrinter.CommPortType GetPortType()
        {
            return CommPortType.COMMTYPE_BLUETOOTH;
        }

        public virtual long GetReadTimeout()
        {
            return 0;
        }

        /// <summary>
        /// The default ignores msecs, so GetReadTimeout still returns 0 after SetReadTimeout(500);
        /// the write pair behaves the same, and both getters return long while the setters take
        /// int.
        /// </summary>
        public virtual void SetReadTimeout(int msecs)
        {
        }

        public virtual long GetWriteTimeout()
        {
            return 0;
        }

        public virtual void SetWriteTimeout(int msecs)
        {
        }

        public virtual void ClearReadBuffer()
        {
        }

        /// <summary>
        /// Returns null rather than an empty array by default, so a read loop must test for null
        /// before using the length.
        /// </summary>
        public virtual byte[] ReadData()
        {
            return null;
        }

        public virtual void WriteData(byte[] data)
        {
        }

        public virtual void Feed(int nFeeds)
        {
        }

        public virtual void Cut(CustomPrinter.CutType cutType)
        {
        }

        public virtual void Eject(CustomPrinter.EjectType ejectType)
        {
        }

        public virtual void Present(int presentMM)
        {
        }

        /// <summary>
        /// Every PrintText and PrintTextLF overload is empty here; only an override decides how the
        /// shorter forms relate to this fullest form with position, width and font.
        /// </summary>
        public virtual void PrintText(string text, int pixel_la, int pixel_w, PrinterFont font)
        {
        }

        public virtual void PrintTextLF(string text, int pixel_la, int pixel_w, PrinterFont font)
        {
        }

        public virtual void PrintText(string text, PrinterFont font)
        {
        }

        public virtual void PrintTextLF(string text, PrinterFont font)
        {
        }

        public virtual void PrintText(string text)
        {
        }

        public virtual void PrintTextLF(string text)
        {
        }

        /// <summary>
        /// The two PrintImage overloads and the two PrintBarcode overloads differ only in how much
        /// layout the caller supplies; by default every one of them discards its input.
        /// </summary>
        public virtual void PrintImage(BitmapImage image, int left_align, CustomPrinter.ImageScale widthOption, int width)
        {
        }

        public virtual void PrintImage(BitmapImage image)
        {
        }

        public virtual void PrintBarcode(string brcText, CustomPrinter.BarcodeType brcType, CustomPrinter.BarcodeHriType brcHriType, CustomPrinter.BarcodeJustification brcJustification, int brcWidth, int brcHeight)
        {
        }

        public virtual void PrintBarcode(byte[] brcData, CustomPrinter.BarcodeType brcType, CustomPrinter.BarcodeHriType brcHriType, CustomPrinter.BarcodeJustification brcJustification, int brcWidth, int brcHeight)
        {
        }
    }
}
