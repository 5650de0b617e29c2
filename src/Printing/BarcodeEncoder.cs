/*
 * Turns a short byte string into a left-aligned 1-bit bar pattern for one of ten barcode types and
 * rebuilds the printable caption in the same buffer. Encode clears the shared buffers, copies the
 * data into the 50-byte text buffer and hands it to one encoder. Each encoder checks the
 * characters, may append check digits or start and stop characters, and feeds bar patterns through
 * EmitBits into a bit stream kept in the word buffer. BuildOutput then shifts that stream to the
 * front and packs it into bytes, and Encode reads the caption back from whatever the encoder left
 * in the text buffer. RenderImage separately draws a caption string into a white bitmap, and a few
 * static helpers run one action only when their two key arguments combine to a fixed value.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Custom.RenraNia.Printing
{
    /// <summary>
    /// All encoding state lives in the two buffers and the module width. Every Encode call clears
    /// and refills them, so nothing from an earlier call leaks into the next, but one instance
    /// cannot serve two Encode calls at the same time.
    /// </summary>
    internal sealed class BarcodeEncoder
    {
        /// <summary>
        /// Number of times each pattern bit is repeated in the stream. With 0, EmitBits emits
        /// nothing, so BuildOutput finds an empty stream and throws.
        /// </summary>
        private int moduleWidth;
        /// <summary>
        /// Bytes (50 entries) holds the input and, after encoding, the caption. Words (255 entries)
        /// is the bit accumulator, of which ShiftInBit and BuildOutput use only the first 50 words,
        /// or 800 bits.
        /// </summary>
        private PrinterConnection.EncoderBuffers buffers;

        private int ModuleWidth
        {
            get { return moduleWidth; }
            set { moduleWidth = value; }
        }

        #region Public Methods

        /// <summary>
        /// The 50-byte and 50-word limits set here are also hard-coded in the loops below, so the
        /// sizes must change together.
        /// </summary>
        public BarcodeEncoder()
        {
            buffers = new PrinterConnection.EncoderBuffers();
            byte[] bytes = new byte[50];
            buffers.Bytes = bytes;
            ushort[] words = new ushort[255];
            buffers.Words = words;
            ResetBuffers();
        }

        /// <summary>
        /// barWidth becomes the module width. humanReadable receives the caption the chosen encoder
        /// leaves in the byte buffer, which can differ from the input: an appended check digit, '*'
        /// delimiters, removed code-set selectors or compressed UPC-E digits. The result is the bar
        /// pattern, one bit per module, first bar at the top bit of the first byte.
        /// </summary>
        public byte[] Encode(byte[] data, CustomPrinter.BarcodeType barcodeType, ref string humanReadable, int barWidth)
        {
            int length;
            byte[] result;
            CustomPrinter.BarcodeType type;
            // Clearing comes first because the checking loops stop at the first zero byte.
            // Leftover bytes from a longer earlier input would otherwise be read as data.
            ResetBuffers();
            #region Copy data in buffer
            // Input longer than the 50-byte buffer makes Array.Copy throw. Bytes after a zero
            // inside data are copied but ignored by every encoder except Code128, which ends at
            // 255 instead.
            Array.Copy(data, 0, buffers.Bytes, 0, data.Length);
            #endregion
            ModuleWidth = barWidth;

            // Exactly one encoder runs. An unlisted type throws before any bits are written.
            type = barcodeType;
            if (type == CustomPrinter.BarcodeType.CODE32) EncodeCode32();
            else if (type == CustomPrinter.BarcodeType.CODE128)
            {
                // Only Code128 ends its data with 255 rather than 0, because a zero byte is a
                // valid value there (set C reads it as a number). The data must therefore leave
                // one free byte for this marker.
                buffers.Bytes[data.Length] = 255;
                EncodeCode128();
            }
            else if (type == CustomPrinter.BarcodeType.CODE93) EncodeCode93();
            else if (type == CustomPrinter.BarcodeType.ITF) EncodeItf();
            else if (type == CustomPrinter.BarcodeType.CODE39) EncodeCode39();
            else if (type == CustomPrinter.BarcodeType.EAN8) EncodeEan8();
            else if (type == CustomPrinter.BarcodeType.EAN13) EncodeEan13();
            else if (type == CustomPrinter.BarcodeType.UPCE) EncodeUpcE();
            else if (type == CustomPrinter.BarcodeType.UPCA) EncodeUpcA();
            else if (type == CustomPrinter.BarcodeType.CODABAR) EncodeCodabar();
            else throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, LockedStringList.ResolveString(6, 1599334919, 0L));

            // An encoder that throws never reaches this point, so after a failed call
            // humanReadable keeps its previous value.
            result = BuildOutput();
            // Either 0 or 255 can end the caption. If neither appears, all 50 bytes are used.
            for (length = 0; length < 50; length++)
            {
                if (buffers.Bytes[length] == 0 || buffers.Bytes[length] == 255)
                {
                    break;
                }
            }

            humanReadable = ApiHelpers.GetEncoding(30, '8').GetString(buffers.Bytes, 0, length);

            return result;
        }

        /// <summary>
        /// Convert text to format Bitmap 
        /// </summary>
        public BitmapImage RenderImage(string text, int width)
        {
            int bitmapWidth;
            int bitmapHeight;
            int fontSize;
            TextBlock textBlock;
            WriteableBitmap bitmap;
            Canvas background;
            BitmapImage image;

            textBlock = new TextBlock();
            BluetoothPrinterConnection.SetTextAlignment<TextBlock>(textBlock, TextAlignment.Left, 119, 76);
            PacketBuilder.SetTextForeground<TextBlock, Brush>(textBlock, new SolidColorBrush(ApiHelpers.GetColor('ˊ', 682)), 1012, 977);
            BluetoothPrinterConnection.SetText<string, TextBlock>(textBlock, PrinterConnection.ConcatStrings<string, string, string>(LockedStringList.ResolveString(1, 1599335145, 7L), text, LockedStringList.ResolveString(0, 1599335144, 9L), 865, 889), 'ˣ', '˶');
            SetFontWeight<TextBlock>(textBlock, BitMatrix.SelectBoldWeight(1017, 1009), 'Ȱ', 550);

            // Grows the font one point at a time until the reported element size exceeds two
            // thirds of the target width, then steps back one point. With width 300 the limit is
            // 200. If no size up to 39 exceeds it, the font stays at 39.
            for (fontSize = 1; fontSize < 40; fontSize++)
            {
                FontCommands.SetFontSize<TextBlock>(textBlock, fontSize, 867, '\u034F');
                if ((int)DeepSeaObfuscator.ObfuscationAttribute.GetElementSize<FrameworkElement>(textBlock, 102, 121) <= width * 2 / 3) continue;
                FontCommands.SetFontSize<TextBlock>(textBlock, fontSize - 1, 903, 'Ϋ');
                break;
            }
            // These settings come after the sizing loop, so they do not affect which font size was
            // chosen.
            BluetoothPrinterConnection.SetTextAlignment<TextBlock>(textBlock, TextAlignment.Center, 400, 427);
            ApiHelpers.SetHorizontalAlignment<FrameworkElement>(textBlock, HorizontalAlignment.Center, 273, 358);
            BluetoothPrinterConnection.SetVerticalAlignment<FrameworkElement>(textBlock, VerticalAlignment.Center, 456, 'Ƅ');
            BitMatrix.SetElementWidth<FrameworkElement>(textBlock, width, 226, 254);
            // Layout is invalidated so that the size query below, which sets the bitmap height,
            // reflects the new width and alignment.
            ApiHelpers.InvalidateLayout<UIElement>(textBlock, 214, 203);

            //    WriteableBitmap for Convert to Image
            bitmapWidth = width;
            bitmapHeight = (int)DeepSeaObfuscator.ObfuscationAttribute.GetElementSize<FrameworkElement>(textBlock, 663, 695);

            // The bitmap is exactly width pixels wide and as tall as the laid-out text.
            bitmap = new WriteableBitmap(bitmapWidth, bitmapHeight);
            background = new Canvas();
            background.Background = new SolidColorBrush(Colors.White);
            background.Width = bitmapWidth;
            background.Height = bitmapHeight;
            // The white canvas is rendered first so the text is drawn over an opaque background;
            // the later Render call paints on top. JPEG keeps no transparency.
            bitmap.Render(background, null);
            bitmap.Render(textBlock, null);
            // Invalidate pushes the rendered elements into the pixel buffer before SaveJpeg reads
            // it.
            bitmap.Invalidate();

            //  Make BitmapImage from WriteableBitmap for return
            image = new BitmapImage();
            using (MemoryStream stream = new MemoryStream())
            {
                // JPEG quality is 100. SetSource reads the stream from its position while it is
                // still open, before the using block disposes it, so it is rewound first.
                bitmap.SaveJpeg(stream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100);
                stream.Seek(0, SeekOrigin.Begin);
                image.SetSource(stream);
            }

            return image;
        }
        #endregion
        #region Private Methods Bit level Code
        /// <summary>
        /// Left-aligns the bit stream left by an encoder and packs it into bytes, high byte of each
        /// word first.
        /// </summary>
        private byte[] BuildOutput()
        {
            int index, length;
            byte[] output;
            ushort word;
            byte[] trimmed;
            // Shifts in zeros until the first 1 bit reaches the top of Words[0]. Any leading 0
            // bits an encoder emitted are dropped this way. An all-zero stream stops after 800
            // shifts.
            for (index = 0; index < 800; index++)
            {
                if ((buffers.Words[0] & 0x8000) != 0)
                {
                    break;
                }
                ShiftInBit(0);
            }
            // Finds the last word holding any set bit; trailing all-zero words are not output.
            length = 50;
            for (index = 50; index > 0; index--)
            {
                if (buffers.Words[index - 1] != 0)
                {
                    length = index;
                    break;
                }
            }

            // index reaches 0 only when all 50 words are zero, for example when a module width of
            // 0 made every EmitBits call emit nothing.
            if (index == 0)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, ApiHelpers.DecodeString(903870090, 1, 23));
            }

            // Each word becomes two bytes, high byte first, so the first bar bit is the top bit of
            // output[0].
            output = new byte[length * 2];

            for (index = 0; index < length; index++)
            {
                word = buffers.Words[index];
                output[index * 2] = (byte)((word >> 8) & 0xFF);
                output[(index * 2) + 1] = (byte)(word & 0xFF);
            }

            // At most one trailing zero byte is removed. A last word of 0xAB00 gives bytes AB 00,
            // which become AB alone.
            if (output[length * 2 - 1] == 0)
            {
                trimmed = new byte[output.Length - 1];
                Array.Copy(output, 0, trimmed, 0, trimmed.Length);
                output = trimmed;
            }

            return output;
        }

        /// <summary>
        /// Treats Words[0..49] as one 800-bit shift register with Words[0] most significant. Every
        /// bit moves one place left, the top bit of each word carries into the bottom of the word
        /// before it, and the new bit enters at the bottom of Words[49]. The top bit of Words[0]
        /// falls off, so a stream longer than 800 bits loses its earliest bits.
        /// </summary>
        private void ShiftInBit(byte bit)
        {
            int index;
            buffers.Words[0] <<= 1;
            for (index = 1; index < 50; index++)
            {
                // The carry is read before this word shifts. The word before it has already
                // shifted and has a free low bit to receive it.
                if ((buffers.Words[index] & 0x8000) != 0)
                {
                    buffers.Words[index - 1] |= 0x0001;
                }
                buffers.Words[index] <<= 1;
            }
            if (bit != 0)
            {
                buffers.Words[49] |= 0x0001;
            }
        }

        /// <summary>
        /// Emits the top bitCount bits of value, most significant first, each repeated ModuleWidth
        /// times. EmitBits(160, 3) with width 2 gives 1,1,0,0,1,1. For bitCount above 8 the extra
        /// bits are 0, because the byte is empty after eight shifts. The return value is always 0.
        /// </summary>
        private byte EmitBits(byte value, byte bitCount)
        {
            byte repeat;
            while (bitCount > 0)
            {
                for (repeat = 0; repeat < ModuleWidth; repeat++)
                {
                    // value & 128 is 0 or 128, and ShiftInBit turns it into a 0 or 1 bit.
                    ShiftInBit((byte)(value & 128));
                }
                value <<= 1;
                bitCount--;
            }
            return 0;
        }

        /// <summary>
        /// Zeroes both buffers in full, including the 205 words of Words beyond the 50 the shift
        /// register uses.
        /// </summary>
        private void ResetBuffers()
        {
            int index;
            for (index = 0; index < 50; index++)
            {
                buffers.Bytes[index] = 0;
            }
            for (index = 0; index < 255; index++)
            {
                buffers.Words[index] = 0;
            }
        }
        #endregion
        #region Private methods Barcodes
        /// <summary>
        /// Computes the UPC-A check digit over Bytes[0..10], stores it at Bytes[11] through
        /// HexDigits and ends the text at 12. Even positions are weighted 3 and odd positions 1.
        /// The check digit is the distance up to the next multiple of 10. For 03600029145: 3 ×
        /// (0+6+0+2+1+5) = 42, plus 3+0+0+9+4 = 16, gives 58, so the digit is 2.
        /// </summary>
        private void ComputeUpcCheckDigit()
        {
            byte index, sum;
            #region CHECKDIGIT for UPC
            sum = 0;
            for (index = 0; index < 11; index += 2)
            {
                // The digits are character codes, so subtracting '0' gives 0–9. The largest sum, 3
                // × 54 + 45 = 207, still fits in a byte.
                sum += (byte)(buffers.Bytes[index] - '0');
            }
            sum *= 3;

            for (index = 1; index < 11; index += 2)
            {
                sum += (byte)(buffers.Bytes[index] - '0');
            }

            index = 0;
            // Rounds index up to the first multiple of 10 at or above sum. A sum that is already a
            // multiple of 10, including 0, gives check digit 0.
            while (index < sum)
            {
                index += 10;
            }
            buffers.Bytes[11] = BarcodeTables.HexDigits[index - sum];
            #endregion
            buffers.Bytes[12] = 0;
        }

        /// <summary>
        /// Serves EAN-13 (length 12) and EAN-8 (length 7). Weight 3 goes to odd positions for 12
        /// digits and to even positions for 7; in both cases that is the digit next to the check
        /// digit and every second one before it. 400638133393 gives 3 × 23 + 20 = 89, check 1.
        /// 9638507 gives 3 × 24 + 14 = 86, check 4. The largest 12-digit sum, 216, fits in a byte.
        /// </summary>
        private void ComputeEanCheckDigit(byte length)
        {
            byte index, sum, first;
            #region CheckSum for EAN
            sum = 0;
            first = (byte)(length == 12 ? 1 : 0);
            for (index = first; index < length; index += 2)
            {
                sum += (byte)(buffers.Bytes[index] - '0');
            }
            sum *= 3;
            for (index = (byte)(1 - first); index < length; index += 2)
            {
                sum += (byte)(buffers.Bytes[index] - '0');
            }
            index = 0;
            while (index < sum)
            {
                index += 10;
            }
            buffers.Bytes[length] = BarcodeTables.HexDigits[index - sum];
            buffers.Bytes[length + 1] = 0;
            #endregion
        }

        /// <summary>
        /// Accepts 11 digits, in which case the check digit is appended, or 12, in which case the
        /// last digit is used as given. Emits 3 + 6 × 7 + 5 + 6 × 7 + 3 = 95 modules.
        /// </summary>
        private void EncodeUpcA()
        {
            byte index, value;
            for (index = 0; index < 50; index++)
            {
                value = buffers.Bytes[index];
                if (value == 0)
                {
                    break;
                }
                // Only bytes before the first zero are checked, so index ends as the digit count.
                if (value < '0' || value > '9')
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870118, 6, 23));
                }
            }
            if (index == 11)
            {
                // Calc checkdigit UPC
                ComputeUpcCheckDigit();
            }
            else if (index != 12)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870116, 4, 26));
            }
            if (EmitBits(BarcodeTables.UpcEdgeGuard, 3) != 0) return;
            for (index = 0; index < 6; index++)
            {
                // & 15 turns a digit character into 0–9 for indexing. CodeEPatterns and
                // CodeFPatterns hold the same values as CodeAPatterns and CodeCPatterns.
                if (EmitBits(BarcodeTables.CodeEPatterns[buffers.Bytes[index] & 15], 7) != 0) break;
            }
            EmitBits(BarcodeTables.UpcCenterGuard, 5);
            for (index = 6; index < 12; index++)
            {
                if (EmitBits(BarcodeTables.CodeFPatterns[buffers.Bytes[index] & 15], 7) != 0) break;
            }
            EmitBits(BarcodeTables.UpcEdgeGuard, 3);
        }


        /// <summary>
        /// Checks a 12-digit number, or 11 digits plus a computed check digit, then compresses it
        /// in place to six digits. It emits 3 + 6 × 7 + 6 = 51 modules. Because the compression
        /// overwrites the byte buffer, the caption Encode returns is the six compressed digits.
        /// </summary>
        private void EncodeUpcE()
        {
            byte index, value, parity;
            #region Error Checking
            for (index = 0; index < 50; index++)
            {
                value = buffers.Bytes[index];
                if (value == 0)
                {
                    break;
                }
                if (value < '0' || value > '9')
                {
                    // Setting index to 13 sends every rejection to the single throw below, since
                    // 13 is neither 11 nor 12.
                    index = 13;
                    break;
                }
                // The first digit may only be 0 or 1; it later selects the parity row.
                if (index == 0 && value > '1')
                {
                    index = 13;
                    break;
                }
                // A nonzero digit at position 5 requires the digit at position 10 to be 5–9.
                // Bytes[10] is read here before the scan has reached it.
                if (index == 5 && value != '0')
                {
                    value = buffers.Bytes[10];
                    if (value < '5' || value > '9')
                    {
                        index = 13;
                        break;
                    }
                }
            }
            if (index == 11)
            {
                ComputeUpcCheckDigit();
            }
            else if (index != 12)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870117, 5, 17));
            }
            #endregion
            if (EmitBits(BarcodeTables.UpcEdgeGuard, 3) != 0) return;
            // Parity depends on the first digit and the check digit. It is read before the shifts
            // below overwrite Bytes[0]; Bytes[11] is not touched by them.
            parity = BarcodeTables.UpcEParity[buffers.Bytes[0] & 1, buffers.Bytes[11] & 15];
            // First case: position 5 is nonzero, so positions 1–5 are kept and position 10 is
            // appended.
            if (buffers.Bytes[5] != '0')
            {
                buffers.Bytes[0] = buffers.Bytes[1];
                buffers.Bytes[1] = buffers.Bytes[2];
                buffers.Bytes[2] = buffers.Bytes[3];
                buffers.Bytes[3] = buffers.Bytes[4];
                buffers.Bytes[4] = buffers.Bytes[5];
                buffers.Bytes[5] = buffers.Bytes[10];
            }
            else if (buffers.Bytes[4] != '0')
            {
                buffers.Bytes[0] = buffers.Bytes[1];
                buffers.Bytes[1] = buffers.Bytes[2];
                buffers.Bytes[2] = buffers.Bytes[3];
                buffers.Bytes[3] = buffers.Bytes[4];
                buffers.Bytes[4] = buffers.Bytes[10];
                buffers.Bytes[5] = (byte)'4';
            }
            else if (buffers.Bytes[3] > '2')
            {
                buffers.Bytes[0] = buffers.Bytes[1];
                buffers.Bytes[1] = buffers.Bytes[2];
                buffers.Bytes[2] = buffers.Bytes[3];
                buffers.Bytes[3] = buffers.Bytes[9];
                buffers.Bytes[4] = buffers.Bytes[10];
                buffers.Bytes[5] = (byte)'3';
            }
            else
            {
                // Fourth case: positions 1, 2, 8, 9 and 10, then the old position-3 digit (0, 1 or
                // 2 here). That digit is saved first because Bytes[3] is overwritten before it is
                // used.
                index = buffers.Bytes[3];
                buffers.Bytes[0] = buffers.Bytes[1];
                buffers.Bytes[1] = buffers.Bytes[2];
                buffers.Bytes[2] = buffers.Bytes[8];
                buffers.Bytes[3] = buffers.Bytes[9];
                buffers.Bytes[4] = buffers.Bytes[10];
                buffers.Bytes[5] = index;
            }
            // Ends the caption after six digits.
            buffers.Bytes[6] = 0;
            for (index = 0; index < 6; index++)
            {
                // Parity bits are read from bit 5 down to bit 0, one per digit. A set bit selects
                // CodeGPatterns and a clear one selects CodeEPatterns.
                if ((parity & 32) != 0)
                {
                    if (EmitBits(BarcodeTables.CodeGPatterns[buffers.Bytes[index] & 15], 7) != 0) break;
                }
                else if (EmitBits(BarcodeTables.CodeEPatterns[buffers.Bytes[index] & 15], 7) != 0) break;
                parity <<= 1;
            }
            // The end guard is 6 modules, unlike the 3-module guard at the start.
            EmitBits(BarcodeTables.UpcEEndGuard, 6);
        }

        /// <summary>
        /// Accepts 12 digits plus a computed check digit, or 13 taken as given. The first digit is
        /// not drawn as bars. Its ParityMatrix row chooses CodeA or CodeB patterns for digits 1–6,
        /// and 95 modules are emitted in all.
        /// </summary>
        private void EncodeEan13()
        {
            byte index, value;
            #region Check params Data for EAN13
            for (index = 0; index < 50; index++)
            {
                value = buffers.Bytes[index];
                if (value == 0)
                {
                    break;
                }
                if (value < '0' || value > '9')
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870115, 3, 27));
                }
            }
            if (index == 12)
            {
                ComputeEanCheckDigit(index);
            }
            else if (index != 13)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870118, 6, 13));
            }
            #endregion
            #region Encoding to Barcode
            if (EmitBits(BarcodeTables.EanEdgeGuard, 3) != 0) return;
            for (index = 1; index < 7; index++)
            {
                // ParityMatrix is indexed by the first digit and by the digit's place 0–5 in the
                // left half. Row 0 is all zeros, so a leading 0 uses CodeA throughout.
                if (BarcodeTables.ParityMatrix[buffers.Bytes[0] & 15, index - 1] != 0)
                {
                    if (EmitBits(BarcodeTables.CodeBPatterns[buffers.Bytes[index] & 15], 7) != 0) break;
                }
                else if (EmitBits(BarcodeTables.CodeAPatterns[buffers.Bytes[index] & 15], 7) != 0) break;
            }
            EmitBits(BarcodeTables.EanCenterGuard, 5);
            for (index = 7; index < 13; index++)
            {
                // Every right-half digit uses CodeCPatterns, whatever the first digit.
                if (EmitBits(BarcodeTables.CodeCPatterns[buffers.Bytes[index] & 15], 7) != 0) break;
            }
            EmitBits(BarcodeTables.EanEdgeGuard, 3);
            #endregion
        }

        /// <summary>
        /// Accepts 7 digits plus a computed check digit, or 8 as given. Emits four CodeA digits,
        /// the center guard and four CodeC digits: 3 + 28 + 5 + 28 + 3 = 67 modules.
        /// </summary>
        private void EncodeEan8()
        {
            byte index, value;
            for (index = 0; index < 50; index++)
            {
                value = buffers.Bytes[index];
                if (value == 0)
                {
                    break;
                }
                if (value < '0' || value > '9')
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870115, 3, 11));
                }
            }
            if (index == 7)
            {
                ComputeEanCheckDigit(index);
            }
            else if (index != 8)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870116, 4, 9));
            }
            if (EmitBits(BarcodeTables.EanEdgeGuard, 3) != 0) return;
            for (index = 0; index < 4; index++)
            {
                if (EmitBits(BarcodeTables.CodeAPatterns[buffers.Bytes[index] & 15], 7) != 0) break;
            }
            EmitBits(BarcodeTables.EanCenterGuard, 5);
            for (index = 4; index < 8; index++)
            {
                if (EmitBits(BarcodeTables.CodeCPatterns[buffers.Bytes[index] & 15], 7) != 0) break;
            }
            EmitBits(BarcodeTables.EanEdgeGuard, 3);
        }

        /// <summary>
        /// Checks the character set, makes sure the text is wrapped in '*' start and stop
        /// characters (adding either one if absent) and emits 16 bits per character. The '*'
        /// characters stay in the buffer, so they also appear in the caption.
        /// </summary>
        private void EncodeCode39()
        {
            byte index, length, value;
            int stars, pattern;
            #region Check params Data for Code39
            // stars records the delimiters: 1 for a leading '*', plus 2 when a later '*' ends the
            // scan. So 0 means neither, 1 start only, 2 stop only and 3 both.
            stars = 0;
            if (buffers.Bytes[0] == 42)
            {
                stars = 1;
            }
            for (index = 0; index < 50; index++)
            {
                // Skip a leading '*'
                if (index == 0 && stars != 0)
                {
                    index++;
                }
                value = buffers.Bytes[index];
                if (value == 0)
                {
                    break;
                }
                // A '*' after the first position ends the data; anything after it is ignored.
                if (value == '*')
                {
                    stars += 2;
                    break;
                }
                // Accepted characters are digits, upper-case letters, '-', '.', '/', space, '$',
                // '%' and '+'. The range checks reject everything above 'Z' and between '9' and
                // 'A'; the >= '-' test then passes the rest of that range.
                if (value > 'Z')
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870114, 2, 29));
                }
                if (value > '9' && value < 'A')
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870116, 4, 3));
                }
                if (value >= '-')
                {
                    continue;
                }
                if (value == ' ' || value == '$' || value == '%' || value == '+')
                {
                    continue;
                }
                throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870115, 3, 6));
            }
            #endregion
            // length counts the characters to encode, including any start and stop characters that
            // are added. When a closing '*' was found (stars 2 or 3), it also counts it, since the
            // scan stopped on it without counting.
            length = index;
            if (stars >= 2)
            {
                length++;
            }
            // STOP CHAR   '*'
            if (stars < 2)
            {
                buffers.Bytes[index] = 42;
                buffers.Bytes[index + 1] = 0;
                length++;
            }
            // START   '*'
            if (stars == 2 || stars == 0)
            {
                length++;
                for (index = length; index > 0; index--)
                {
                    buffers.Bytes[index] = buffers.Bytes[index - 1];
                }
                buffers.Bytes[0] = 42;
            }

            //ENCODE BARCODE CODE39
            for (index = 0; index < length; index++)
            {
                // Each character indexes Code39Patterns by its code minus 32. The 16-bit entry is
                // emitted high byte first.
                pattern = BarcodeTables.Code39Patterns[buffers.Bytes[index] - 32];
                if (EmitBits((byte)(pattern >> 8), 8) != 0) return;
                if (EmitBits((byte)pattern, 8) != 0) return;
            }
        }

        /// <summary>
        /// Interleaves digit pairs: the first digit of a pair sets five bar widths and the second
        /// five space widths. They are emitted alternately between a 4-bit start and a 5-bit stop.
        /// </summary>
        private void EncodeItf()
        {
            byte index, length, tens, digit, bars, spaces, bit;
            int sum;
            #region Check params Data for ITF
            for (index = 0; index < 50; index++)
            {
                // length briefly holds each character here; it becomes the digit count further
                // down.
                length = buffers.Bytes[index];
                if (length == 0)
                {
                    break;
                }
                if (length < '0' || length > '9')
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870115, 3, 4));
                }
            }
            #endregion
            #region Check digit for odd length
            // An odd digit count gets a check digit (weights 3 and 1, starting with 3 on the first
            // digit), added at the end so the count becomes even. ITF encodes digits in pairs.
            // For example, 123 gives 3·4 + 2 = 14, so the check digit is 6 and the data becomes
            // 1236.
            if ((index & 1) != 0)
            {
                sum = 0;
                for (digit = 0; digit < index; digit += 2)
                {
                    sum += buffers.Bytes[digit] - '0';
                }
                sum *= 3;
                for (digit = 1; digit < index; digit += 2)
                {
                    sum += buffers.Bytes[digit] - '0';
                }
                tens = (byte)(sum / 10);
                sum = (tens + 1) * 10 - sum;
                sum %= 10;
                buffers.Bytes[index] = (byte)(sum + '0');
                index++;
            }
            #endregion
            #region Encode Barcode ITF
            length = index;
            if (EmitBits(BarcodeTables.ItfStart, 4) != 0) return;
            // Empty input emits only start and stop, since a count of 0 is even and skips both the
            // check digit and this loop.
            for (index = 0; index < length; index += 2)
            {
                // ItfWidths entries are read from the top bit down, one bit per element; a set bit
                // makes that element wide.
                bars = BarcodeTables.ItfWidths[buffers.Bytes[index] & 15];
                spaces = BarcodeTables.ItfWidths[buffers.Bytes[index + 1] & 15];
                for (bit = 0; bit < 5; bit++)
                {
                    if ((bars & 128) != 0)
                    {
                        // A wide bar is 3 modules of 1 bits (224 has its top three bits set) and a
                        // narrow bar is 1 module. Spaces follow the same widths with 0 bits.
                        if (EmitBits(224, 3) != 0) break;
                    }
                    else if (EmitBits(128, 1) != 0) break;
                    bars <<= 1;
                    if ((spaces & 128) != 0)
                    {
                        if (EmitBits(0, 3) != 0) break;
                    }
                    else if (EmitBits(0, 1) != 0) break;
                    spaces <<= 1;
                }
            }
            EmitBits(BarcodeTables.ItfStop, 5);
            #endregion
        }

        /// <summary>
        /// Checks the character set and emits each character's table pattern. No start or stop
        /// characters are added, so the symbol holds only the characters given.
        /// </summary>
        private void EncodeCodabar()
        {
            byte index, length, value, entry;
            #region Check params Data for Codabar
            for (index = 0; index < 50; index++)
            {
                value = buffers.Bytes[index];
                if (value == 0)
                {
                    break;
                }
                // Accepted characters are digits, ':', 'A'–'D', '$', '+', '-', '.' and '/'.
                // Lower-case letters and anything above 'D' fail this first test.
                if (value > 'D')
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870116, 4, 24));
                }
                if (value > ':' && value < 'A')
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870116, 4, 4));
                }
                if (value >= '0')
                {
                    continue;
                }
                if (value == '$' || value == '+' || value == '-' || value == '.' || value == '/')
                {
                    continue;
                }
                throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870112, 0, 16));
            }
            #endregion
            #region ENCODE BARCODE
            length = index;
            for (index = 0; index < length; index++)
            {
                // Linear search on column 0. Every accepted character has a row, so entry stays
                // below 20.
                for (entry = 0; entry < 20; entry++)
                {
                    if (BarcodeTables.CodabarPatterns[entry, 0] == buffers.Bytes[index])
                        break;
                }
                if (EmitBits(BarcodeTables.CodabarPatterns[entry, 2], 8) != 0) return;
                // Column 1 is the pattern length in bits: 8 come from column 2 and the remaining
                // length − 8 from column 3. A 12-bit entry emits 8 + 4 bits and a 14-bit entry 8 +
                // 6.
                if (EmitBits(BarcodeTables.CodabarPatterns[entry, 3], (byte)(BarcodeTables.CodabarPatterns[entry, 1] - 8)) != 0) return;
            }
            #endregion
        }

        /// <summary>
        /// Maps each input byte to one or two Code93 symbols, appends the C and K check symbols and
        /// emits 9 bits per symbol between start and stop patterns. It then rewrites the caption
        /// with the 27 marker at both ends.
        /// </summary>
        private void EncodeCode93()
        {
            byte index, position, value, symbol, end;
            int checksum;
            byte[] expanded;
            expanded = new byte[50];
            #region CHECK Params Data for Code93
            for (index = 0; index < 50; index++)
            {
                symbol = buffers.Bytes[index];
                if (symbol == 0)
                {
                    break;
                }
                // Only values up to 127 are accepted, matching the 128 rows of ExtendedCharMap.
                if (symbol > 127)
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870119, 7, 8));
                }
            }
            #endregion
            #region Expand to Code93 full ASCII
            for (index = 0; index < 50; index++)
            {
                expanded[index] = buffers.Bytes[index];
            }
            value = buffers.Bytes[0];
            index = 0;
            position = 0;
            // A 0 in the map's second column means the byte needs one symbol. position counts
            // source bytes and index counts symbols, which can reach twice as many.
            while (value != 0 && position < 50)
            {
                expanded[index++] = BarcodeTables.ExtendedCharMap[value, 0];
                symbol = BarcodeTables.ExtendedCharMap[value, 1];
                if (symbol != 0)
                {
                    expanded[index++] = symbol;
                }
                position++;
                value = buffers.Bytes[position];
            }
            #endregion
            #region Calc checksum C
            expanded[index] = 0;
            end = index;
            // C weights count down from the end: the last symbol gets 1, and the weight wraps from
            // 1 back to 20. With 22 symbols the first two get 2 and 1, and the third gets 20.
            index = (byte)(end % 20);
            checksum = 0;
            value = expanded[0];
            position = 0;
            while (value > 0)
            {
                if (index == 0)
                {
                    index = 20;
                }
                for (symbol = 0; symbol < 47; symbol++)
                {
                    if (BarcodeTables.Code93Patterns[symbol, 0] == value)
                        break;
                }
                // symbol is the row index found in Code93Patterns, and that index is the
                // character's checksum value.
                checksum += symbol * index;
                index--;
                position++;
                value = expanded[position];
            }
            // This is checksum mod 47. Rows 29, 14, 28, 29, 9, 3 weighted 6 down to 1 give 464,
            // and 464 − 9 × 47 = 41, so C is row 41.
            symbol = (byte)(checksum - ((checksum / 47) * 47));
            expanded[end] = BarcodeTables.Code93Patterns[symbol, 0];
            #endregion
            #region Calc checksum K
            end++;
            // K covers the data plus C, with weights wrapping at 15. For the example above, the
            // seven rows weighted 7 down to 1 give 617, and 617 − 13 × 47 = 6, so K is row 6.
            index = (byte)(end % 15);
            expanded[end] = 0;
            checksum = 0;
            value = expanded[0];
            position = 0;
            while (value > 0)
            {
                if (index == 0)
                {
                    index = 15;
                }
                for (symbol = 0; symbol < 47; symbol++)
                {
                    if (BarcodeTables.Code93Patterns[symbol, 0] == value)
                        break;
                }
                checksum += symbol * index;
                index--;
                position++;
                value = expanded[position];
            }
            symbol = (byte)(checksum - ((checksum / 47) * 47));
            expanded[end] = BarcodeTables.Code93Patterns[symbol, 0];
            #endregion
            #region Encode Barcode
            end++;
            expanded[end] = 0;
            // Each symbol is emitted as 9 bits of a byte, which gives the byte's 8 bits plus a
            // trailing 0.
            if (EmitBits(BarcodeTables.Code93StartStop, 9) == 0)
            {
                for (index = 0; index < end; index++)
                {
                    value = expanded[index];
                    for (position = 0; position < 47; position++)
                    {
                        if (value == BarcodeTables.Code93Patterns[position, 0])
                            break;
                    }
                    if (EmitBits(BarcodeTables.Code93Patterns[position, 1], 9) != 0) break;
                }
            }
            // The closing pattern uses 8 bits, and EmitBits(64, 2) then adds a 0 and a 1.
            EmitBits(BarcodeTables.Code93StartStop, 8);
            EmitBits(64, 2);
            #endregion
            #region Human readable text
            for (index = 0; index < 50; index++)
            {
                if (buffers.Bytes[index] == 0)
                {
                    break;
                }
            }
            // The two end bytes are written before shifting so the last character can move into
            // position n. For "AB": byte 4 is 0, byte 3 is 27, "AB" moves to bytes 1–2, and byte 0
            // becomes 27. Bytes below 32 and 127 are shown as 254.
            buffers.Bytes[index + 2] = 0;
            buffers.Bytes[index + 1] = 27;
            for (; index > 0; index--)
            {
                symbol = buffers.Bytes[index - 1];
                if (symbol < 32 || symbol == 127)
                {
                    buffers.Bytes[index] = 254;
                }
                else
                {
                    buffers.Bytes[index] = symbol;
                }
            }
            buffers.Bytes[0] = 27;
            #endregion
        }

        /// <summary>
        /// Reads '{' plus 'A', 'B' or 'C' as code-set selectors, emits the matching start pattern,
        /// 11 bits per symbol, a mod-103 check symbol and a 13-bit stop. At the same time it edits
        /// the caption: selectors are removed, set C values are spelled out as two digits, and set
        /// A values above 95 are replaced.
        /// </summary>
        private void EncodeCode128()
        {
            int index;
            byte position, scan, value, codeSet, weight;
            int checksum;
            byte[] symbols;
            symbols = new byte[50];
            // codeSet 0, 1 and 2 are sets A, B and C, and double as the column index into
            // Code128Values.
            codeSet = 0;
            position = 0;
            #region CHECK PARAMS Data
            for (index = 0; index < 50; index++)
            {
                value = buffers.Bytes[index];
                // symbols keeps every byte as given, including '{', the selector letters and the
                // closing 255. The data loop below reads only this copy.
                symbols[position++] = value;
                if (value == 255)
                {
                    break;
                }
                if (value > 127)
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870113, 1, 30));
                }
                // A '{' and the following letter are removed from the caption by shifting the rest
                // left two places.
                if (value == '{')
                {
                    value = buffers.Bytes[index + 1];
                    symbols[position++] = value;
                    if (value == 'C') codeSet = 2;
                    else if (value == 'B') codeSet = 1;
                    else if (value == 'A') codeSet = 0;
                    // Remove the code set selector from the readable text
                    for (scan = (byte)index; scan < 50; scan++)
                    {
                        value = buffers.Bytes[scan + 2];
                        buffers.Bytes[scan] = value;
                        if (value == 255)
                        {
                            break;
                        }
                    }
                    // Cancels the loop's increment so the byte that moved into this slot is
                    // examined next.
                    index--;
                }
                else if (codeSet == 2)
                {
                    // In set C each byte is a number shown in the caption as its tens and units,
                    // looked up in HexDigits. A byte of 42 becomes the digits 4 and 2. The rest of
                    // the caption moves right one place and the byte at position 49 is lost.
                    for (scan = 49; scan > index; scan--)
                    {
                        buffers.Bytes[scan] = buffers.Bytes[scan - 1];
                    }
                    buffers.Bytes[index] = BarcodeTables.HexDigits[value / 10];
                    buffers.Bytes[index + 1] = BarcodeTables.HexDigits[value - value / 10 * 10];
                    index++;
                }
                else if (codeSet == 0 && value > 95)
                {
                    // Only the caption is changed here; the encoded symbol still uses the original
                    // byte.
                    buffers.Bytes[index] = 254;
                }
            }
            #endregion
            #region Check Start Char
            // The data must start with '{' and a set letter. That pair picks the start pattern and
            // the checksum's starting value of 103, 104 or 105.
            if (symbols[0] != '{')
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870113, 1, 8));
            }
            if (symbols[1] == 'C')
            {
                EmitBits(BarcodeTables.StartCodeC[0], 8);
                EmitBits(BarcodeTables.StartCodeC[1], 3);
                checksum = 105;
                codeSet = 2;
            }
            else if (symbols[1] == 'B')
            {
                EmitBits(BarcodeTables.StartCodeB[0], 8);
                EmitBits(BarcodeTables.StartCodeB[1], 3);
                checksum = 104;
                codeSet = 1;
            }
            else if (symbols[1] == 'A')
            {
                EmitBits(BarcodeTables.StartCodeA[0], 8);
                EmitBits(BarcodeTables.StartCodeA[1], 3);
                checksum = 103;
                codeSet = 0;
            }
            else
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870115, 3, 25));
            }
            #endregion
            #region Encode Data
            // The first symbol after the start is weighted 1. Set-switch symbols take a weight
            // too.
            weight = 1;
            for (index = 2; index < 50; index++)
            {
                value = symbols[index];
                if (value == 255)
                {
                    break;
                }
                if (value == '{')
                {
                    continue;
                }
                // A byte right after '{' is a set letter. It is searched only in rows 96–102 of
                // the current set's column, emitted as that row's pattern, and then becomes the
                // current set.
                if (symbols[index - 1] == '{')
                {
                    // Code set switch
                    for (position = 96; position < 103; position++)
                    {
                        if (BarcodeTables.Code128Values[position, codeSet] != value) continue;
                        EmitBits(BarcodeTables.Code128Values[position, 3], 8);
                        if (EmitBits(BarcodeTables.Code128Values[position, 4], 3) != 0) break;
                        if (value == 'C') codeSet = 2;
                        else if (value == 'B') codeSet = 1;
                        else if (value == 'A') codeSet = 0;
                        checksum += position * weight;
                        weight++;
                        break;
                    }
                }
                else
                {
                    // Other bytes are matched in the current set's column over rows 0–102. A byte
                    // with no match emits nothing and adds nothing to the checksum.
                    for (position = 0; position < 103; position++)
                    {
                        if (BarcodeTables.Code128Values[position, codeSet] != value) continue;
                        EmitBits(BarcodeTables.Code128Values[position, 3], 8);
                        if (EmitBits(BarcodeTables.Code128Values[position, 4], 3) != 0) break;
                        checksum += position * weight;
                        weight++;
                        break;
                    }
                }
            }
            #endregion
            #region Checksum and Stop
            // This is checksum mod 103, which selects the check symbol's row. Start B (104)
            // followed by values at rows 33 and 34 gives 104 + 33 × 1 + 34 × 2 = 205, and 205 −
            // 103 = 102.
            value = (byte)(checksum - ((checksum / 103) * 103));
            EmitBits(BarcodeTables.Code128Values[value, 3], 8);
            EmitBits(BarcodeTables.Code128Values[value, 4], 3);
            EmitBits(BarcodeTables.StopPattern[0], 8);
            EmitBits(BarcodeTables.StopPattern[1], 5);
            // The first 255 becomes 0 so the caption ends there.
            for (index = 0; index < 50; index++)
            {
                if (buffers.Bytes[index] == 255)
                {
                    buffers.Bytes[index] = 0;
                    return;
                }
            }
            #endregion
        }

        /// <summary>
        /// Takes 8 digits plus a computed check digit, or 9 as given, turns the number into six
        /// base-32 characters between '*' delimiters and draws them with the Code39 patterns. The
        /// caption becomes 'A' followed by the nine digits.
        /// </summary>
        private void EncodeCode32()
        {
            byte index, digit;
            int sum, number, factor;
            byte[] symbols;
            symbols = new byte[8];
            #region Check params Data for Code32
            for (index = 0; index < 50; index++)
            {
                digit = buffers.Bytes[index];
                if (digit == 0)
                {
                    break;
                }
                if (digit < '0' || digit > '9')
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870119, 7, 13));
                }
            }
            if (index < 8 || index > 9)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, ApiHelpers.DecodeString(903870115, 3, 14));
            }
            #endregion
            #region Check digit
            // Digits at odd positions are doubled and summed digit by digit; even positions are
            // added plainly; the check digit is the sum mod 10. For 01234567: 0+2+4+6 = 12,
            // doubled odd digits give 2+6+1+5 = 14, so the total 26 gives check 6.
            if (index == 8)
            {
                sum = 0;
                for (index = 1; index < 8; index += 2)
                {
                    // For d = 7, d/5 is 1 and 2 × (7 − 5) is 4, so this adds 5, the digit sum of
                    // 14. For d below 5 it adds 2d.
                    digit = (byte)((buffers.Bytes[index] - '0') / 5);
                    sum += 2 * (buffers.Bytes[index] - '0' - digit * 5);
                    sum += digit;
                }
                for (index = 0; index < 7; index += 2)
                {
                    sum += buffers.Bytes[index] - '0';
                }
                digit = (byte)(sum - sum / 10 * 10);
                buffers.Bytes[8] = (byte)(digit + '0');
                buffers.Bytes[9] = 0;
            }
            #endregion
            #region Convert to base 32
            // Reads the nine digits as one decimal number, at most 999,999,999, which fits in an
            // int.
            number = buffers.Bytes[8] - '0';
            factor = 10;
            for (index = 7; index > 0; index--)
            {
                number += (buffers.Bytes[index] - '0') * factor;
                factor *= 10;
            }
            number += (buffers.Bytes[0] - '0') * factor;
            // '*' Start Char
            symbols[0] = 42;
            // Six base-32 digits are enough because 32^6 = 1,073,741,824 exceeds any nine-digit
            // number. The least significant digit goes to symbols[6]. For 1000 = 31 × 32 + 8,
            // symbols[6] takes alphabet entry 8, symbols[5] entry 31, and the rest entry 0.
            for (index = 6; index > 0; index--)
            {
                factor = number >> 5;
                symbols[index] = BarcodeTables.Code32Alphabet[(byte)(number - (factor << 5))];
                number = factor;
            }
            // '*' Stop Char
            symbols[7] = 42;
            #endregion
            // Human readable text starts with 'A'
            for (index = 9; index > 0; index--)
            {
                buffers.Bytes[index] = buffers.Bytes[index - 1];
            }
            buffers.Bytes[0] = 65;
            #region ENCODE BARCODE
            for (index = 0; index < 8; index++)
            {
                // All eight symbols, delimiters included, use Code39Patterns indexed by code minus
                // 32, 16 bits each.
                sum = BarcodeTables.Code39Patterns[symbols[index] - 32];
                if (EmitBits((byte)(sum >> 8), 8) != 0) return;
                if (EmitBits((byte)sum, 8) != 0) return;
            }
            #endregion
        }
        #endregion

        [SecuritySafeCritical]
        internal static byte[] ToEncodedBytes<T0, T1>(T0 encoding, T1 text, char key, int seed) where T0 : Encoding where T1 : class
        {
            // Returns null unless key XOR seed equals 94; otherwise returns the encoding's bytes
            // for the text.
            if ((key ^ seed) - 94 != 0)
            {
                return null;
            }
            return encoding.GetBytes((string)(object)text);
        }

        [SecuritySafeCritical]
        internal static void SetFontWeight<T0>(T0 textBlock, FontWeight weight, char key, int seed) where T0 : TextBlock
        {
            // Sets the weight only when key XOR seed equals 22; otherwise it does nothing.
            if ((key ^ seed) - 22 == 0)
            {
                textBlock.FontWeight = weight;
            }
        }

        [SecuritySafeCritical]
        internal static void Pause(int milliseconds, int key, short seed)
        {
            // Blocks the calling thread for the given time, but only when key XOR seed equals 16.
            if ((key ^ seed) - 16 == 0)
            {
                Thread.Sleep(milliseconds);
            }
        }

        [SecuritySafeCritical]
        internal static string ConcatStrings<T0, T1>(T1 first, T0 second, char key, int seed) where T0 : class where T1 : class
        {
            // Returns null unless seed XOR key equals 22; otherwise joins first and second in that
            // order.
            if ((seed ^ key) - 22 != 0)
            {
                return null;
            }
            return string.Concat((string)(object)first, (string)(object)second);
        }

        [SecuritySafeCritical]
        internal static byte[] GetIntegerBytes(int value, short key, char seed)
        {
            // Returns null unless key XOR seed equals 45; otherwise returns the four bytes of
            // value in the machine's byte order.
            if ((key ^ seed) - 45 != 0)
            {
                return null;
            }
            return BitConverter.GetBytes(value);
        }

        #region Constants Tables
        /// <summary>
        /// Every table is a static field without readonly, shared by all encoders, so writing to
        /// one would change all later encodings.
        /// </summary>
        private sealed class BarcodeTables
        {
            /// <summary>
            /// Turns a 0–9 value into the byte stored in the caption, for the UPC and EAN check
            /// digits and for Code128 set C digits.
            /// </summary>
            public static byte[] HexDigits = new byte[] { 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 65, 66, 67, 68, 69, 70 };
            public static byte[] CodeAPatterns = new byte[] { 26, 50, 38, 122, 70, 98, 94, 118, 110, 22 };
            public static byte[] CodeBPatterns = new byte[] { 78, 102, 54, 66, 58, 114, 10, 34, 18, 46 };
            public static byte[] CodeCPatterns = new byte[] { 228, 204, 216, 132, 184, 156, 160, 136, 144, 232 };
            public static byte EanCenterGuard = 80;
            public static byte EanEdgeGuard = 160;
            /// <summary>
            /// Rows are indexed by the EAN-13 first digit and columns by the left-half position
            /// 0–5. A nonzero entry selects CodeBPatterns.
            /// </summary>
            public static byte[,] ParityMatrix = new byte[,] { { 0, 0, 0, 0, 0, 0 }, { 0, 0, 1, 0, 1, 1 }, { 0, 0, 1, 1, 0, 1 }, { 0, 0, 1, 1, 1, 0 }, { 0, 1, 0, 0, 1, 1 }, { 0, 1, 1, 0, 0, 1 }, { 0, 1, 1, 1, 0, 0 }, { 0, 1, 0, 1, 0, 1 }, { 0, 1, 0, 1, 1, 0 }, { 0, 1, 1, 0, 1, 0 } };
            /// <summary>
            /// Indexed by character code minus 32. Each entry is emitted as 16 bits, high byte
            /// first.
            /// </summary>
            public static int[] Code39Patterns = new int[] { 36538, 0, 0, 0, 34954, 41506, 0, 0, 0, 0, 35770, 35362, 0, 35566, 58042, 34978, 41914, 59566, 47278, 60970, 41902, 59626, 47338, 41710, 59578, 47290, 0, 0, 0, 0, 0, 0, 0, 59950, 47662, 61066, 44590, 60298, 48010, 43246, 59962, 47674, 44602, 60046, 47758, 61090, 44686, 60322, 48034, 43918, 60130, 47842, 44770, 58030, 36526, 58282, 35758, 58090, 36586 };
            /// <summary>
            /// Column 0 is the character, column 1 the pattern length in bits, and columns 2 and 3
            /// the pattern bytes.
            /// </summary>
            public static byte[,] CodabarPatterns = new byte[,] { { 48, 12, 168, 224 }, { 49, 12, 174, 32 }, { 50, 12, 162, 224 }, { 51, 12, 226, 160 }, { 52, 12, 186, 32 }, { 53, 12, 234, 32 }, { 54, 12, 138, 224 }, { 55, 12, 139, 160 }, { 56, 12, 142, 160 }, { 57, 12, 232, 160 },
                                                       { 45, 12, 163, 160 }, { 36, 12, 184, 160 }, { 58, 14, 235, 184 }, { 47, 14, 238, 184 }, { 46, 14, 238, 232 }, { 43, 14, 187, 184 }, { 65, 14, 184, 136 }, { 66, 14, 136, 184 }, { 67, 14, 162, 56 }, { 68, 14, 163, 136 } };
            public static byte[] CodeEPatterns = new byte[] { 26, 50, 38, 122, 70, 98, 94, 118, 110, 22 };
            public static byte[] CodeFPatterns = new byte[] { 228, 204, 216, 132, 184, 156, 160, 136, 144, 232 };
            public static byte[] CodeGPatterns = new byte[] { 78, 102, 54, 66, 58, 114, 10, 34, 18, 46 };
            public static byte UpcEdgeGuard = 160;
            public static byte UpcCenterGuard = 80;
            public static byte UpcEEndGuard = 84;
            /// <summary>
            /// Indexed by [first digit &amp; 1, check digit]. Only the low six bits of each entry
            /// are read.
            /// </summary>
            public static byte[,] UpcEParity = new byte[,] { { 56, 52, 50, 49, 44, 38, 35, 42, 41, 37 }, { 7, 11, 13, 14, 19, 25, 28, 21, 22, 26 } };
            public static byte[] ItfWidths = new byte[] { 48, 136, 72, 192, 40, 160, 96, 24, 144, 80 };
            public static byte ItfStart = 160;
            public static byte ItfStop = 232;
            /// <summary>
            /// Column 0 is the symbol and column 1 its pattern. The row index, 0 to 46, is the
            /// symbol's checksum value.
            /// </summary>
            public static byte[,] Code93Patterns = new byte[,] { { 48, 138 }, { 49, 164 }, { 50, 162 }, { 51, 161 }, { 52, 148 }, { 53, 146 }, { 54, 145 }, { 55, 168 }, { 56, 137 }, { 57, 133 }, { 65, 212 }, { 66, 210 }, { 67, 209 }, { 68, 202 }, { 69, 201 }, { 70, 197 }, { 71, 180 }, { 72, 178 }, { 73, 177 }, { 74, 154 },
                                                        { 75, 141 }, { 76, 172 }, { 77, 166 }, { 78, 163 }, { 79, 150 }, { 80, 139 }, { 81, 218 }, { 82, 217 }, { 83, 214 }, { 84, 211 }, { 85, 203 }, { 86, 205 }, { 87, 182 }, { 88, 179 }, { 89, 155 }, { 90, 157 }, { 45, 151 }, { 46, 234 }, { 32, 233 }, { 36, 229 }, { 47, 183 },
                                                        { 43, 187 }, { 37, 215 }, { 241, 147 }, { 242, 237 }, { 243, 235 }, { 244, 153 } };
            public static byte Code93StartStop = 175;

            /// <summary>
            /// One row per 7-bit input byte. Column 0 is the first symbol, and column 1 is a second
            /// symbol or 0 for none.
            /// </summary>
            public static byte[,] ExtendedCharMap = new byte[,] { { 242, 85 }, { 241, 65 }, { 241, 66 }, { 241, 67 }, { 241, 68 }, { 241, 69 }, { 241, 70 }, { 241, 71 }, { 241, 72 }, { 241, 73 },
                                                        { 241, 74 }, { 241, 75 }, { 241, 76 }, { 241, 77 }, { 241, 78 }, { 241, 79 }, { 241, 80 }, { 241, 81 }, { 241, 82 }, { 241, 83 },
                                                        { 241, 84 }, { 241, 85 }, { 241, 86 }, { 241, 87 }, { 241, 88 }, { 241, 89 }, { 241, 90 }, { 242, 65 }, { 242, 66 }, { 242, 67 },
                                                        { 242, 68 }, { 242, 69 }, { 32, 0 }, { 243, 65 }, { 243, 66 }, { 243, 67 }, { 36, 0 }, { 37, 0 }, { 243, 70 }, { 243, 71 }, { 243, 72 },
                                                        { 243, 73 }, { 243, 74 }, { 43, 0 }, { 243, 76 }, { 45, 0 }, { 46, 0 }, { 47, 0 }, { 48, 0 }, { 49, 0 }, { 50, 0 },
                                                        { 51, 0 }, { 52, 0 }, { 53, 0 }, { 54, 0 }, { 55, 0 }, { 56, 0 }, { 57, 0 }, { 243, 90 }, { 242, 70 }, { 242, 71 },
                                                        { 242, 72 }, { 242, 73 }, { 242, 74 }, { 242, 86 }, { 65, 0 }, { 66, 0 }, { 67, 0 }, { 68, 0 }, { 69, 0 }, { 70, 0 },
                                                        { 71, 0 }, { 72, 0 }, { 73, 0 }, { 74, 0 }, { 75, 0 }, { 76, 0 }, { 77, 0 }, { 78, 0 }, { 79, 0 }, { 80, 0 },
                                                        { 81, 0 }, { 82, 0 }, { 83, 0 }, { 84, 0 }, { 85, 0 }, { 86, 0 }, { 87, 0 }, { 88, 0 }, { 89, 0 }, { 90, 0 },
                                                        { 242, 75 }, { 242, 76 }, { 242, 77 }, { 242, 78 }, { 242, 79 }, { 242, 87 }, { 244, 65 }, { 244, 66 }, { 244, 67 }, { 244, 68 },
                                                        { 244, 69 }, { 244, 70 }, { 244, 71 }, { 244, 72 }, { 244, 73 }, { 244, 74 }, { 244, 75 }, { 244, 76 }, { 244, 77 }, { 244, 78 },
                                                        { 244, 79 }, { 244, 80 }, { 244, 81 }, { 244, 82 }, { 244, 83 }, { 244, 84 }, { 244, 85 }, { 244, 86 }, { 244, 87 }, { 244, 88 },
                                                        { 244, 89 }, { 244, 90 }, { 242, 80 }, { 242, 81 }, { 242, 82 }, { 242, 83 }, { 242, 84 } };
            /// <summary>
            /// Columns 0–2 hold the value matched in sets A, B and C, and columns 3 and 4 the
            /// pattern, emitted as 8 and then 3 bits. The row index is the checksum value.
            /// </summary>
            public static byte[,] Code128Values = new byte[,] { { 32, 32, 0, 217, 128 }, { 33, 33, 1, 205, 128 }, { 34, 34, 2, 204, 192 }, { 35, 35, 3, 147, 0 }, { 36, 36, 4, 145, 128 }, { 37, 37, 5, 137, 128 }, { 38, 38, 6, 153, 0 }, { 39, 39, 7, 152, 128 }, { 40, 40, 8, 140, 128 }, { 41, 41, 9, 201, 0 },
                                                        { 42, 42, 10, 200, 128 }, { 43, 43, 11, 196, 128 }, { 44, 44, 12, 179, 128 }, { 45, 45, 13, 155, 128 }, { 46, 46, 14, 153, 192 }, { 47, 47, 15, 185, 128 }, { 48, 48, 16, 157, 128 }, { 49, 49, 17, 156, 192 }, { 50, 50, 18, 206, 64 }, { 51, 51, 19, 203, 128 },
                                                        { 52, 52, 20, 201, 192 }, { 53, 53, 21, 220, 128 }, { 54, 54, 22, 206, 128 }, { 55, 55, 23, 237, 192 }, { 56, 56, 24, 233, 128 }, { 57, 57, 25, 229, 128 }, { 58, 58, 26, 228, 192 }, { 59, 59, 27, 236, 128 }, { 60, 60, 28, 230, 128 }, { 61, 61, 29, 230, 64 },
                                                        { 62, 62, 30, 219, 0 }, { 63, 63, 31, 216, 192 }, { 64, 64, 32, 198, 192 }, { 65, 65, 33, 163, 0 }, { 66, 66, 34, 139, 0 }, { 67, 67, 35, 136, 192 }, { 68, 68, 36, 177, 0 }, { 69, 69, 37, 141, 0 }, { 70, 70, 38, 140, 64 }, { 71, 71, 39, 209, 0 },
                                                        { 72, 72, 40, 197, 0 }, { 73, 73, 41, 196, 64 }, { 74, 74, 42, 183, 0 }, { 75, 75, 43, 177, 192 }, { 76, 76, 44, 141, 192 }, { 77, 77, 45, 187, 0 }, { 78, 78, 46, 184, 192 }, { 79, 79, 47, 142, 192 }, { 80, 80, 48, 238, 192 }, { 81, 81, 49, 209, 192 },
                                                        { 82, 82, 50, 197, 192 }, { 83, 83, 51, 221, 0 }, { 84, 84, 52, 220, 64 }, { 85, 85, 53, 221, 192 }, { 86, 86, 54, 235, 0 }, { 87, 87, 55, 232, 192 }, { 88, 88, 56, 226, 192 }, { 89, 89, 57, 237, 0 }, { 90, 90, 58, 236, 64 }, { 91, 91, 59, 227, 64 },
                                                        { 92, 92, 60, 239, 64 }, { 93, 93, 61, 200, 64 }, { 94, 94, 62, 241, 64 }, { 95, 95, 63, 166, 0 }, { 0, 96, 64, 161, 128 }, { 1, 97, 65, 150, 0 }, { 2, 98, 66, 144, 192 }, { 3, 99, 67, 133, 128 }, { 4, 100, 68, 132, 192 }, { 5, 101, 69, 178, 0 },
                                                        { 6, 102, 70, 176, 128 }, { 7, 103, 71, 154, 0 }, { 8, 104, 72, 152, 64 }, { 9, 105, 73, 134, 128 }, { 10, 106, 74, 134, 64 }, { 11, 107, 75, 194, 64 }, { 12, 108, 76, 202, 0 }, { 13, 109, 77, 247, 64 }, { 14, 110, 78, 194, 128 }, { 15, 111, 79, 143, 64 },
                                                        { 16, 112, 80, 167, 128 }, { 17, 113, 81, 151, 128 }, { 18, 114, 82, 147, 192 }, { 19, 115, 83, 188, 128 }, { 20, 116, 84, 158, 128 }, { 21, 117, 85, 158, 64 }, { 22, 118, 86, 244, 128 }, { 23, 119, 87, 242, 128 }, { 24, 120, 88, 242, 64 }, { 25, 121, 89, 219, 192 },
                                                        { 26, 122, 90, 222, 192 }, { 27, 123, 91, 246, 192 }, { 28, 124, 92, 175, 0 }, { 29, 125, 93, 163, 192 }, { 30, 126, 94, 139, 192 }, { 31, 127, 95, 189, 0 }, { 51, 51, 96, 188, 64 }, { 50, 50, 97, 245, 0 }, { 83, 83, 98, 244, 64 }, { 67, 67, 99, 187, 192 },
                                                        { 66, 52, 66, 189, 192 }, { 52, 65, 65, 235, 192 }, { 49, 49, 49, 245, 192 } };
            /// <summary>
            /// Each start pattern is emitted as 8 bits from the first byte and 3 from the second.
            /// </summary>
            public static byte[] StartCodeA = new byte[] { 208, 128 };
            public static byte[] StartCodeB = new byte[] { 210, 0 };
            public static byte[] StartCodeC = new byte[] { 211, 128 };
            // 0xC7 0x58 
            public static byte[] StopPattern = new byte[] { 199, 88 };
            /// <summary>
            /// Thirty-two entries, indexed by each base-32 digit of the Code32 number.
            /// </summary>
            public static byte[] Code32Alphabet = new byte[] { 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 66, 67, 68, 70, 71, 72, 74, 75, 76, 77, 78, 80,
                                                          81, 82, 83, 84, 85, 86, 87, 88, 89, 90 };
        }
        #endregion
    }
}
