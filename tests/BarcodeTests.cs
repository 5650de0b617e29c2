using System;
using System.Linq;
using System.Text;
using Custom.RenraNia.Printing;
using Xunit;
using static Custom.RenraNia.Tests.PrinterHarness;
using static Custom.RenraNia.Tests.TextTests;

namespace Custom.RenraNia.Tests
{
    public class BarcodeTests
    {
        // EAN and UPC digit codes, one character a module: L (odd parity) and G (even parity); R
        // is L with bars and spaces swapped.
        private static readonly string[] L = { "0001101", "0011001", "0010011", "0111101", "0100011", "0110001", "0101111", "0111011", "0110111", "0001011" };
        private static readonly string[] G = { "0100111", "0110011", "0011011", "0100001", "0011101", "0111001", "0000101", "0010001", "0001001", "0010111" };

        private static readonly byte[] EndRaster = { 27, 42, 114, 66 };

        /// <summary>
        /// The standard bars of an EAN or UPC symbol: left digits by parity (L or G a digit), the
        /// centre guard, right digits in R (none for UPC-E, which ends in its own guard).
        /// </summary>
        private static string Symbol(string left, string parity, string right)
        {
            string bars = "101";
            for (int i = 0; i < left.Length; i++)
            {
                bars += (parity[i] == 'L' ? L : G)[left[i] - '0'];
            }
            if (right == null)
            {
                return bars + "010101";
            }
            return bars + "01010" + string.Concat(right.Select(d => new string(L[d - '0'].Select(bit => bit == '0' ? '1' : '0').ToArray()))) + "101";
        }

        private static string Bits(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));
        }

        private static string Encode(object data, CustomPrinter.BarcodeType type, out string caption)
        {
            string text = null;
            byte[] bytes = data as byte[] ?? Encoding.ASCII.GetBytes((string)data);
            string bits = Bits(new BarcodeEncoder().Encode(bytes, type, ref text, 1));
            caption = text;
            return bits.TrimEnd('0');
        }

        [Fact]
        public void Ean13ReachesThePrinterAsBarRowsThenItsCaption()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                harness.Driver.PrintBarcode("590123412345", CustomPrinter.BarcodeType.EAN13, CustomPrinter.BarcodeHriType.BOTTOM, CustomPrinter.BarcodeJustification.BARCODE_ALIGN_TO_LEFT, 1, 2);
                byte[] sent = harness.Sent();
                // 95 modules of 5901234123457 make 12 bytes a row, the last bit blank; the first
                // digit is drawn only through the parity of the left six.
                string symbol = Symbol("901234", "LGGLLG", "123457") + "0";
                byte[] bars = Enumerable.Range(0, 12).Select(i => Convert.ToByte(symbol.Substring(i * 8, 8), 2)).ToArray();
                byte[] row = Concat(new byte[] { 27, 42, 98 }, "12", new byte[] { 87 }, bars);
                byte[] barRaster = Concat(new byte[] { 27, 38, 108 }, "2", new byte[] { 80, 27, 42, 98, 48, 77, 27, 42, 112 }, "0", new byte[] { 89, 27, 42, 112 }, "0", new byte[] { 88 }, row, row, EndRaster);
                int barsAt = IndexOf(sent, barRaster);
                Assert.NotEqual(-1, barsAt);

                // The caption follows as a raster of its own, with printed rows.
                byte[] caption = sent.Skip(barsAt + barRaster.Length).ToArray();
                Assert.Equal(0, IndexOf(caption, new byte[] { 28, 60, 69, 80, 79, 83, 62, 24, 27, 42, 116 }));
                Assert.Matches("\u001b\\*b([2-9]|[0-9][0-9])W", Encoding.Latin1.GetString(caption));
                Assert.Equal(caption.Length - 4, IndexOf(caption, EndRaster));

                // With no caption, the bars are all that is sent.
                harness.Driver.PrintBarcode("590123412345", CustomPrinter.BarcodeType.EAN13, CustomPrinter.BarcodeHriType.NONE, CustomPrinter.BarcodeJustification.BARCODE_ALIGN_TO_LEFT, 1, 2);
                sent = harness.Sent();
                Assert.Equal(sent.Length - barRaster.Length, IndexOf(sent, barRaster));
                Assert.Equal(8 + 3 + 3 + 1, IndexOf(sent, barRaster));
            }
        }

        [Fact]
        public void TooWideOrBadDataIsRefused()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => harness.Driver.PrintBarcode("590123412345", CustomPrinter.BarcodeType.EAN13, CustomPrinter.BarcodeHriType.NONE, CustomPrinter.BarcodeJustification.BARCODE_ALIGN_TO_LEFT, 7, 10));
                AssertRefused(CustomException.ErrorCodes.ERR_DATABARCODE, () => harness.Driver.PrintBarcode("59012341234A", CustomPrinter.BarcodeType.EAN13, CustomPrinter.BarcodeHriType.NONE, CustomPrinter.BarcodeJustification.BARCODE_ALIGN_TO_LEFT, 1, 10));
                AssertRefused(CustomException.ErrorCodes.ERR_DATABARCODE, () => harness.Driver.PrintBarcode("1234", CustomPrinter.BarcodeType.UPCA, CustomPrinter.BarcodeHriType.NONE, CustomPrinter.BarcodeJustification.BARCODE_ALIGN_TO_LEFT, 1, 10));
                AssertRefused(CustomException.ErrorCodes.ERR_DATABARCODE, () => harness.Driver.PrintBarcode("A12E", CustomPrinter.BarcodeType.CODABAR, CustomPrinter.BarcodeHriType.NONE, CustomPrinter.BarcodeJustification.BARCODE_ALIGN_TO_LEFT, 1, 10));
                Assert.Empty(harness.Sent());
            }
        }

        [Fact]
        public void EanAndUpcCheckDigitsAreComputedAndCoded()
        {
            string caption;
            Assert.Equal(Symbol("036000", "LLLLLL", "291452"), Encode("03600029145", CustomPrinter.BarcodeType.UPCA, out caption));
            Assert.Equal("036000291452", caption);
            Assert.Equal(Symbol("9638", "LLLL", "5074"), Encode("9638507", CustomPrinter.BarcodeType.EAN8, out caption));
            Assert.Equal("96385074", caption);
            // UPC-A 04210000526 has check digit 4, compresses to 425261, and number system 0 with
            // check digit 4 gives the parity GLGGLL.
            Assert.Equal(Symbol("425261", "GLGGLL", null), Encode("04210000526", CustomPrinter.BarcodeType.UPCE, out caption));
            Assert.Equal("425261", caption);
        }

        [Fact]
        public void ItfCode32AndCodabarTextFollowTheirRules()
        {
            string caption;
            // An odd digit count gets its check digit at the end.
            Encode("123", CustomPrinter.BarcodeType.ITF, out caption);
            Assert.Equal("1236", caption);
            Encode("1234", CustomPrinter.BarcodeType.ITF, out caption);
            Assert.Equal("1234", caption);
            // Code 32: doubled digits at odd places, summed digit by digit; shown after an 'A'.
            Encode("12345678", CustomPrinter.BarcodeType.CODE32, out caption);
            Assert.Equal("A123456788", caption);
            Encode("A1234B", CustomPrinter.BarcodeType.CODABAR, out caption);
            Assert.Equal("A1234B", caption);
        }

        [Fact]
        public void Code39AddsMissingStartAndStopCharacters()
        {
            const string star = "100010111011101";
            string caption;
            foreach (string data in new[] { "CLOSEONLY*", "CLOSEONLY", "*CLOSEONLY*" })
            {
                string bits = Encode(data, CustomPrinter.BarcodeType.CODE39, out caption);
                Assert.Equal("*CLOSEONLY*", caption);
                Assert.StartsWith(star, bits);
                Assert.EndsWith(star, bits);
                Assert.Equal(11 * 16 - 1, bits.Length);
            }
        }

        [Fact]
        public void Code93AddsItsCAndKCheckCharacters()
        {
            string caption;
            string bits = Encode("TEST93", CustomPrinter.BarcodeType.CODE93, out caption);
            // TEST93 takes the check characters '+' and '6', after the start and six symbols.
            Assert.Equal("101110110", bits.Substring(9 * 7, 9));
            Assert.Equal("100100010", bits.Substring(9 * 8, 9));
            Assert.Equal("\u001bTEST93\u001b", caption);
        }

        [Fact]
        public void Code128CodesEverySetBCharacterAndItsChecksum()
        {
            string caption;
            // Start B, '`' (value 64), the checksum 104 + 64 = 168 mod 103 = 65, stop.
            Assert.Equal("11010010000" + "10100001100" + "10010110000" + "1100011101011", Encode("{B`", CustomPrinter.BarcodeType.CODE128, out caption));
            Assert.Equal("`", caption);
            // Set C takes a value a byte and shows it as two digits.
            Encode(new byte[] { (byte)'{', (byte)'C', 12, 34 }, CustomPrinter.BarcodeType.CODE128, out caption);
            Assert.Equal("1234", caption);
            AssertRefused(CustomException.ErrorCodes.ERR_DATABARCODE, () => Encode("AB", CustomPrinter.BarcodeType.CODE128, out caption));
        }
    }
}
