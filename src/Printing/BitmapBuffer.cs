using System.Windows.Media.Imaging;

namespace Custom.RenraNia.Printing
{
    /// <summary>
    /// The pixels of an image, read as ARGB values.
    /// </summary>
    internal sealed class BitmapBuffer
    {
        /// <summary>
        /// Indexes into the four bytes of a pixel, which come low byte first.
        /// </summary>
        public const int ChannelBlue = 0;
        public const int ChannelGreen = 1;
        public const int ChannelRed = 2;

        private int[] pixels;
        private int width;
        private int height;

        public BitmapBuffer(BitmapImage image)
        {
            WriteableBitmap bitmap = new WriteableBitmap(image);
            this.pixels = PrinterFactory.GetBitmapPixels<WriteableBitmap>(bitmap, 100, 43);
            this.width = bitmap.PixelWidth;
            this.height = PrinterConnection.GetPixelHeight<WriteableBitmap>(bitmap, 97, 'b');
        }

        public int GetWidth()
        {
            return this.width;
        }

        public int GetHeight()
        {
            return this.height;
        }

        public byte[] GetPixelBytes(int x, int y)
        {
            return BarcodeEncoder.GetIntegerBytes(this.pixels[(y * this.width) + x], 100, 'I');
        }
    }
}
