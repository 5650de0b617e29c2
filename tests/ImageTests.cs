/*
 * Tests how images become printer bytes. MakeImage writes a grey PNG into a BitmapImage,
 * PrintImage on a harness driver sends a header, raster rows and EndRaster, and Sent captures them
 * for comparison with sequences built by Concat and Row. The last two tests call
 * PrinterImageEncoder directly. DitherToBitmap turns an image into a BitMatrix where 0 marks a
 * printed dot. PackRunLength turns one row into a raster command, or null for a blank row.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Custom.RenraNia.Printing;
using StbImageWriteSharp;
using Xunit;
using static Custom.RenraNia.Tests.PrinterHarness;
using static Custom.RenraNia.Tests.TextTests;

namespace Custom.RenraNia.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// The bytes that close every image job after its last row.
        /// </summary>
        private static readonly byte[] EndRaster = { 27, 42, 114, 66 };

        /// <summary>
        /// A PNG of the given size whose pixels have the grey level that shade gives, set into a
        /// BitmapImage as an app does.
        /// </summary>
        internal static BitmapImage MakeImage(int width, int height, Func<int, int, byte> shade)
        {
            // Three equal bytes per pixel give grey. Pixel index i / 3 gives x = index % width and
            // y = index / width; for width 16, i = 51 is pixel 17, so x is 1 and y is 1.
            byte[] rgb = new byte[width * height * 3];
            for (int i = 0; i < rgb.Length; i++)
            {
                rgb[i] = shade(i / 3 % width, i / 3 / width);
            }
            using (MemoryStream png = new MemoryStream())
            {
                new ImageWriter().WritePng(rgb, width, height, ColorComponents.RedGreenBlue, png);
                // Rewinds the stream so SetSource reads the PNG from its start.
                png.Position = 0;
                BitmapImage image = new BitmapImage();
                image.SetSource(png);
                return image;
            }
        }

        // 16 x 2: the first row is 8 black then 8 white pixels, the second row is white.
        private static BitmapImage HalfBlackRow()
        {
            return MakeImage(16, 2, (x, y) => (byte)(y == 0 && x < 8 ? 0 : 255));
        }

        private static byte[] Row(int zeros, params byte[] dots)
        {
            // A raster row is 27, 42, 98, then the byte count in ASCII digits, then 87, the
            // leading zero bytes and the dot bytes. Row(3, 0xFF, 0xFF) therefore carries the count
            // "5".
            return Concat(new byte[] { 27, 42, 98 }, (zeros + dots.Length).ToString(), new byte[] { 87 }, new byte[zeros], dots);
        }

        [Fact]
        public void UnscaledImageReachesThePrinterAsRasterRows()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                harness.Driver.PrintImage(HalfBlackRow(), 0, CustomPrinter.ImageScale.IMAGE_SCALE_NONE, 0);
                // The first row's 8 black dots fill one byte, 0xFF. The white second row still
                // goes out as a one-byte row holding 0, just before EndRaster.
                byte[] expected = Concat(new byte[] { 28, 60, 69, 80, 79, 83, 62, 24 },
                    new byte[] { 27, 42, 116 }, "204", new byte[] { 82 },
                    new byte[] { 27, 38, 108 }, "18", new byte[] { 80 },
                    new byte[] { 27, 42, 98, 48, 77 },
                    new byte[] { 27, 42, 112 }, "16", new byte[] { 89 },
                    new byte[] { 27, 42, 112 }, "0", new byte[] { 88 },
                    Row(0, 0xFF), new byte[] { 27, 42, 98, 49, 87, 0 }, EndRaster);
                Assert.Equal(expected, harness.Sent());
            }
            using (PrinterHarness harness = new PrinterHarness(153))
            {
                harness.Driver.PrintImage(HalfBlackRow(), 0, CustomPrinter.ImageScale.IMAGE_SCALE_NONE, 0);
                // Model 153 sends the same rows and end bytes.
                Assert.NotEqual(-1, IndexOf(harness.Sent(), Concat(Row(0, 0xFF), new byte[] { 27, 42, 98, 49, 87, 0 }, EndRaster)));
            }
        }

        [Fact]
        public void AlignmentShiftsTheDotsAndToFitScalesToThePage()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                harness.Driver.PrintImage(HalfBlackRow(), (int)CustomPrinter.ImageJustification.IMAGE_ALIGN_TO_CENTER, CustomPrinter.ImageScale.IMAGE_SCALE_NONE, 0);
                // Centring puts (608 - 16) / 2 = 296 blank dots first, which is 37 zero bytes.
                Assert.NotEqual(-1, IndexOf(harness.Sent(), Row((608 - 16) / 2 / 8, 0xFF)));
                harness.Driver.PrintImage(HalfBlackRow(), (int)CustomPrinter.ImageJustification.IMAGE_ALIGN_TO_RIGHT, CustomPrinter.ImageScale.IMAGE_SCALE_NONE, 0);
                // Right alignment leaves 608 - 16 = 592 blank dots, which is 74 zero bytes.
                Assert.NotEqual(-1, IndexOf(harness.Sent(), Row((608 - 16) / 8, 0xFF)));
                // Scaling to width 32 doubles the image, so its 8 black dots become 16, two 0xFF
                // bytes. The 24-dot offset adds 3 zero bytes before them.
                harness.Driver.PrintImage(HalfBlackRow(), 24, CustomPrinter.ImageScale.IMAGE_SCALE_TO_WIDTH, 32);
                Assert.NotEqual(-1, IndexOf(harness.Sent(), Row(3, 0xFF, 0xFF)));
                // A black line as wide as the page, shifted by 8 dots, is cut at the page's end.
                harness.Driver.PrintImage(MakeImage(608, 1, (x, y) => 0), 8, CustomPrinter.ImageScale.IMAGE_SCALE_NONE, 0);
                // One zero byte of shift leaves 75 of the page's 76 bytes, so the line keeps 600
                // black dots.
                Assert.NotEqual(-1, IndexOf(harness.Sent(), Row(1, Enumerable.Repeat((byte)0xFF, 75).ToArray())));

                // The whole image (PrintImage with no options) fits the 608-dot page: 76 rows, the
                // first half 304 dots black.
                harness.Driver.PrintImage(HalfBlackRow());
                byte[] sent = harness.Sent();
                // Scaling to 608 dots makes the image 38 times larger: 16 dots become 608 and 2
                // rows become 76.
                Assert.NotEqual(-1, IndexOf(sent, Concat(new byte[] { 27, 38, 108 }, "92", new byte[] { 80 })));
                // The black half is 304 dots, 38 bytes of 0xFF per row, and consecutive rows
                // repeat it. No row with 39 such bytes shows the black does not spill past the
                // middle.
                Assert.NotEqual(-1, IndexOf(sent, Concat(Row(0, Enumerable.Repeat((byte)0xFF, 38).ToArray()), Row(0, Enumerable.Repeat((byte)0xFF, 38).ToArray()))));
                Assert.Equal(-1, IndexOf(sent, Row(0, Enumerable.Repeat((byte)0xFF, 39).ToArray())));
            }
        }

        [Fact]
        public void MissingImageAndWidthPastThePageAreRefused()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                // A null image is refused as a wrong picture, not a wrong parameter.
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPICTURE, () => harness.Driver.PrintImage(null));
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => harness.Driver.PrintImage(HalfBlackRow(), 0, CustomPrinter.ImageScale.IMAGE_SCALE_TO_WIDTH, 609));
                // Offset 600 plus width 16 runs past the 608-dot page even though each value alone
                // fits.
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => harness.Driver.PrintImage(HalfBlackRow(), 600, CustomPrinter.ImageScale.IMAGE_SCALE_TO_WIDTH, 16));
                // None of the refused calls sent any bytes.
                Assert.Empty(harness.Sent());
            }
        }

        [Fact]
        public void DitheringKeepsBlackAndWhiteSolidAndSpreadsGrey()
        {
            int Printed(byte grey)
            {
                // Counts printed dots, cells equal to 0, in an 8 x 8 image of one grey level
                // dithered to 8 dots.
                BitMatrix bits = PrinterImageEncoder.DitherToBitmap(MakeImage(8, 8, (x, y) => grey), 8, 8, 8);
                int count = 0;
                for (int y = 0; y < 8; y++)
                {
                    for (int x = 0; x < 8; x++)
                    {
                        count += bits.GetCell(x, y) == 0 ? 1 : 0;
                    }
                }
                return count;
            }
            Assert.Equal(64, Printed(0));
            Assert.Equal(0, Printed(255));
            // Mid grey must print between a quarter and three quarters of the 64 dots.
            Assert.InRange(Printed(128), 16, 48);
        }

        [Fact]
        public void PackRunLengthWritesRunsTwiceWithTheirCountAndSkipsBlankRows()
        {
            // The three equal 0xFF bytes are written as 0xFF, 0xFF and the run length 3, and the
            // single 0x81 is written as it is. The count "4" is the encoded length, not the row's
            // width.
            PacketBuilder row = PrinterImageEncoder.PackRunLength(new BitMatrix(new byte[] { 0xFF, 0xFF, 0xFF, 0x81 }, 1), 0, 608, 0);
            Assert.Equal(Concat(new byte[] { 27, 42, 98 }, "4", new byte[] { 87, 0xFF, 0xFF, 3, 0x81 }), row.ToByteArray());
            // A row with no dots set gives null instead of a command.
            Assert.Null(PrinterImageEncoder.PackRunLength(new BitMatrix(new byte[] { 0, 0 }, 1), 0, 608, 0));
            // Shifted by 8 dots on a 16-dot line, only the first 8 dots of the row fit.
            Assert.Equal(Concat(new byte[] { 27, 42, 98 }, "2", new byte[] { 87, 0, 0xFF }), PrinterImageEncoder.PackRunLength(new BitMatrix(new byte[] { 0xFF, 0xFF }, 1), 0, 16, 8).ToByteArray());
        }
    }
}
