/*
 * Tests the bytes that text, font, feed and cut calls send. Each test prints through a
 * PrinterHarness driver and compares Sent against sequences built with Concat, or checks a refused
 * call's code with AssertRefused, which ConnectionTests and ImageTests also import. A text job
 * goes out as the font command, a code-table selection (27, 116, table), the encoded text, the
 * default font command again and, for the LF variants, a line feed.
 */
using System;
using System.Text;
using Xunit;
using static Custom.RenraNia.Tests.PrinterHarness;

namespace Custom.RenraNia.Tests
{
    public class TextTests
    {
        // The font command for the default font with no width: style, justification, size, offset.
        private static readonly byte[] DefaultFont = { 27, 33, 0, 27, 97, 0, 29, 33, 0, 29, 76, 0, 0 };

        [Fact]
        public void PrintTextLFSendsFontTableTextDefaultFontAndLineFeed()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                harness.Driver.PrintTextLF("Hello");
                // The font command appears twice: the given font before the text and the default
                // font after it, followed by the line feed.
                Assert.Equal(Concat(DefaultFont, new byte[] { 27, 116, 0 }, "Hello", DefaultFont, new byte[] { 10 }), harness.Sent());
            }
        }

        [Fact]
        public void FontStylesJustificationAndSizeReachThePrinter()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                PrinterFont font = new PrinterFont();
                font.Emphasized = true;
                font.Underline = true;
                font.Justification = PrinterFont.FontJustification.FONT_JUSTIFICATION_CENTER;
                font.CharWidth = PrinterFont.FontSize.FONT_SIZE_X2;
                font.CharHeight = PrinterFont.FontSize.FONT_SIZE_X2;
                harness.Driver.PrintText("A", font);
                byte[] sent = harness.Sent();
                // The job starts at byte 0 of what was sent. The style byte 136 carries emphasised
                // and underline together, 1 selects centre, and 0x11 carries the doubled width and
                // height.
                Assert.Equal(0, IndexOf(sent, new byte[] { 27, 33, 136, 27, 97, 1, 29, 33, 0x11, 29, 76, 0, 0, 27, 116, 0, (byte)'A' }));

                // The overload with no font prints in the font given last.
                harness.Driver.PrintText("B");
                // The later call with no font reuses the font given to the call before, so the
                // style byte is again 136.
                Assert.Equal(0, IndexOf(harness.Sent(), new byte[] { 27, 33, 136 }));
            }
        }

        [Fact]
        public void CharsetSelectsTheTableAndCodePageAndAnEncodingTakesPrecedence()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                PrinterFont font = new PrinterFont();
                font.InternationalCharSet = PrinterFont.FontIntCharset.FONT_CS_RUSSIAN;
                harness.Driver.PrintText("При", font);
                // CP866: П 0x8F, р 0xE0, и 0xA8.
                Assert.NotEqual(-1, IndexOf(harness.Sent(), new byte[] { 27, 116, 2, 0x8F, 0xE0, 0xA8 }));

                font.EncodingCharSet = Encoding.UTF8;
                // Once an encoding is set, the text goes out as UTF-8 right after the default font
                // command.
                harness.Driver.PrintText("При", font);
                byte[] sent = harness.Sent();
                Assert.NotEqual(-1, IndexOf(sent, Concat(DefaultFont, Encoding.UTF8.GetBytes("При"))));
                // No code-table selection is sent at all when an encoding is used.
                Assert.Equal(-1, IndexOf(sent, new byte[] { 27, 116 }));
            }
        }

        [Fact]
        public void OffsetAndWidthReachThePrinterAndBadValuesAreRefused()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                harness.Driver.PrintTextLF("x", 10, 200, new PrinterFont());
                byte[] sent = harness.Sent();
                // Offset 10 goes into 29, 76 as 10, 0. Width 200 adds 29, 87, 200, 0, placed
                // before the code-table selection.
                Assert.Equal(0, IndexOf(sent, new byte[] { 27, 33, 0, 27, 97, 0, 29, 33, 0, 29, 76, 10, 0, 29, 87, 200, 0, 27, 116, 0 }));
                // PrintTextLF ends the job with a line feed.
                Assert.Equal(10, sent[sent.Length - 1]);

                // Width 609 is past the 608-dot page, offset -1 is negative, and offset 500 plus
                // width 200 runs past the page's end.
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => harness.Driver.PrintText("x", 0, 609, new PrinterFont()));
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => harness.Driver.PrintText("x", -1, 100, new PrinterFont()));
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => harness.Driver.PrintText("x", 500, 200, new PrinterFont()));
                // A null font is refused with its own code, ERR_WRONGPRINTERFONT.
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPRINTERFONT, () => harness.Driver.PrintText("x", null));
                // None of the refused calls sent any bytes.
                Assert.Empty(harness.Sent());
            }
        }

        [Fact]
        public void PrinterFontRefusesValuesOutOfRange()
        {
            PrinterFont font = new PrinterFont();
            // Each property setter checks its value. Width and height of 8 or -1, justification 3,
            // font type 2 and charset 6 are all out of range.
            AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => font.CharWidth = (PrinterFont.FontSize)8);
            AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => font.CharHeight = (PrinterFont.FontSize)(-1));
            AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => font.Justification = (PrinterFont.FontJustification)3);
            AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => font.CharFontType = (PrinterFont.FontType)2);
            AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => font.InternationalCharSet = (PrinterFont.FontIntCharset)6);

            // Choosing a charset drops an encoding chosen before it.
            font.EncodingCharSet = Encoding.UTF8;
            // Setting a charset after an encoding clears the encoding, so the charset is the one
            // that applies.
            font.InternationalCharSet = PrinterFont.FontIntCharset.FONT_CS_GREEK;
            Assert.Null(font.EncodingCharSet);
        }

        [Fact]
        public void FeedSendsOneLineFeedPerLine()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                harness.Driver.Feed(3);
                Assert.Equal(new byte[] { 10, 10, 10 }, harness.Sent());
                // Zero lines is refused rather than sending nothing.
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => harness.Driver.Feed(0));
            }
        }

        [Fact]
        public void EachDriverCutsOrReportsTheCutUnsupported()
        {
            // Every accepted cut starts with these font-reset bytes.
            byte[] reset = { 27, 33, 0, 29, 33, 0 };
            using (PrinterHarness harness = new PrinterHarness(95))
            {
                harness.Driver.Cut(CustomPrinter.CutType.CUT_TOTAL);
                // Model 95 feeds five lines and sends two commands. A total cut and a partial cut
                // differ only in the third byte, 0x31 against 0x32.
                Assert.Equal(Concat(reset, new byte[] { 10, 10, 10, 10, 10, 0x1c, 0xc0, 0x31, 0x1c, 0xc0, 0x30 }), harness.Sent());
                harness.Driver.Cut(CustomPrinter.CutType.CUT_PARTIAL);
                Assert.Equal(Concat(reset, new byte[] { 10, 10, 10, 10, 10, 0x1c, 0xc0, 0x32, 0x1c, 0xc0, 0x30 }), harness.Sent());
                // This driver has no eject or present, and reports them with the warning code
                // WNG_UNSUPPORTEDFUNCTION.
                AssertRefused(CustomException.ErrorCodes.WNG_UNSUPPORTEDFUNCTION, () => harness.Driver.Eject(CustomPrinter.EjectType.EJ_EJECT));
                AssertRefused(CustomException.ErrorCodes.WNG_UNSUPPORTEDFUNCTION, () => harness.Driver.Present(10));
            }
            using (PrinterHarness harness = new PrinterHarness(161))
            {
                harness.Driver.Cut(CustomPrinter.CutType.CUT_TOTAL);
                // Model 161 answers a total cut with four line feeds and no cut command, and
                // refuses a partial cut as unsupported.
                Assert.Equal(Concat(reset, new byte[] { 10, 10, 10, 10 }), harness.Sent());
                AssertRefused(CustomException.ErrorCodes.WNG_UNSUPPORTEDFUNCTION, () => harness.Driver.Cut(CustomPrinter.CutType.CUT_PARTIAL));
            }
            using (PrinterHarness harness = new PrinterHarness(153))
            {
                harness.Driver.Cut(CustomPrinter.CutType.CUT_TOTAL);
                // Model 153 feeds three lines for a total cut.
                Assert.Equal(Concat(reset, new byte[] { 10, 10, 10 }), harness.Sent());
                AssertRefused(CustomException.ErrorCodes.WNG_UNSUPPORTEDFUNCTION, () => harness.Driver.Cut(CustomPrinter.CutType.CUT_PARTIAL));
                // An undefined cut type is a wrong parameter, not an unsupported function.
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => harness.Driver.Cut((CustomPrinter.CutType)5));
            }
        }

        internal static void AssertRefused(CustomException.ErrorCodes code, Action action)
        {
            // Assert.Throws passes only when the action throws exactly CustomException; a derived
            // type fails the test. The error code must then match.
            Assert.Equal(code, Assert.Throws<CustomException>(action).GetErrorCode());
        }
    }
}
