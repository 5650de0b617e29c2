/*
 * Turns either a bitmap or caller-supplied packed bytes into printer raster commands and sends
 * them over a PrinterConnection. PrintImage checks the scale mode, width and left offset (raster),
 * resolves the -1 and -2 offsets, works out the output size, and reduces the picture to a one-bit
 * BitMatrix with DitherToBitmap. PrintBytes wraps the caller's bytes in a BitMatrix instead. Both
 * then hand the matrix to EmitRasterRows, which writes one plain row per line via PackBits, or to
 * EmitPackedRaster, which writes run-length rows via PackRunLength and jumps over blank rows. The
 * emitters write a header, append rows, send the buffer whenever it reaches FlushThreshold, and
 * send the remainder together with the closing commands.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Custom.RenraNia.Printing
{
    internal sealed partial class PrinterImageEncoder
    {
        /// <summary>
        /// Besides being added to the page length, this becomes the first vertical position written
        /// before any row and the base for every later vertical jump in EmitPackedRaster.
        /// </summary>
        private static int DefaultTopOffset = 16;
        /// <summary>
        /// Written as the horizontal position in both emitters' headers. The left offset is not
        /// applied through this value but as leading zero bits inside each row.
        /// </summary>
        private static int HorizontalPosition = 0;
        /// <summary>
        /// After appending a row, the emitters send the buffer and reset it once it holds at least
        /// this many bytes (200 KiB). A tall image therefore goes out in chunks instead of as one
        /// array.
        /// </summary>
        private static int FlushThreshold = 204800;
        /// <summary>
        /// Each command below is a prefix, then a number written as decimal text by
        /// WriteNumberText, then a suffix. The page-length and margin pairs share a prefix and
        /// differ only in their suffix, and so do the horizontal and vertical position pairs.
        /// </summary>
        private static byte[] ResolutionPrefix = new byte[] { 0x1b, 0x2a, 0x74 };
        private static byte[] ResolutionSuffix = new byte[] { 0x52 };
        private static byte[] PageLengthPrefix = new byte[] { 0x1b, 0x26, 0x6c };
        private static byte[] PageLengthSuffix = new byte[] { 0x50 };
        private static byte[] MarginPrefix = new byte[] { 0x1b, 0x26, 0x6c };
        private static byte[] MarginSuffix = new byte[] { 0x54 };
        /// <summary>
        /// EmitPackedRaster selects CompressedMode before its rows and writes UncompressedMode
        /// before EndRaster. EmitRasterRows only ever selects UncompressedMode.
        /// </summary>
        private static byte[] UncompressedMode = new byte[] { 0x1b, 0x2a, 0x62, 0x30, 0x4d };
        private static byte[] CompressedMode = new byte[] { 0x1b, 0x2a, 0x62, 0x32, 0x4d };
        private static byte[] HorizontalPositionPrefix = new byte[] { 0x1b, 0x2a, 0x70 };
        private static byte[] HorizontalPositionSuffix = new byte[] { 0x58 };
        private static byte[] VerticalPositionPrefix = new byte[] { 0x1b, 0x2a, 0x70 };
        private static byte[] VerticalPositionSuffix = new byte[] { 0x59 };
        private static byte[] RasterRowPrefix = new byte[] { 0x1b, 0x2a, 0x62 };
        private static byte[] RasterRowSuffix = new byte[] { 0x57 };
        /// <summary>
        /// A complete, fixed row command that EmitRasterRows writes in place of any row for which
        /// PackBits returns null, so each image row still produces exactly one row command.
        /// </summary>
        private static byte[] EmptyRasterRow = new byte[] { 0x1b, 0x2a, 0x62, 0x31, 0x57, 0x00 };
        private static byte[] EndRaster = new byte[] { 0x1b, 0x2a, 0x72, 0x42 };

        /// <summary>
        /// raster is the left offset in pixels: 0 keeps the left edge, -1 centres and -2
        /// right-aligns. width matters only for IMAGE_SCALE_TO_WIDTH, and maxwidth is the line
        /// width in pixels. A null image throws ERR_WRONGPICTURE, and a bad scale, width or offset
        /// throws ERR_WRONGPARAMETERVALUE. All of these checks run before anything is dithered or
        /// sent.
        /// </summary>
        public static void PrintImage(PrinterConnection printer, PrinterMode mode, BitmapImage pImage, int resolution, int raster, CustomPrinter.ImageScale imageScale, int width, int maxwidth, bool b_raster_centr, int topOffset = (-1))
        {
            if (pImage == null)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPICTURE, ApiHelpers.DecodeString(903870419, 0, 4));
            }
            // The accepted range is the span between the smallest and largest enum values, so an
            // integer cast outside that span is rejected here.
            CustomPrinter.ImageScale maxScale = BitMatrix.GetEnumValues(typeof(CustomPrinter.ImageScale), 674, 650).Cast<CustomPrinter.ImageScale>().Max();
            CustomPrinter.ImageScale minScale = BitMatrix.GetEnumValues(typeof(CustomPrinter.ImageScale), 777, 801).Cast<CustomPrinter.ImageScale>().Min();
            if ((imageScale > maxScale) || (imageScale < minScale))
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
            if (imageScale == CustomPrinter.ImageScale.IMAGE_SCALE_TO_WIDTH)
            {
                // A width of zero or less falls back to the image's own pixel width, which must
                // then still fit within maxwidth.
                if (width <= 0)
                {
                    width = pImage.PixelWidth;
                    DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(5, 1599335360, 13L) + width);
                }
                if ((width < 1) || (width > maxwidth))
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
                }
            }
            if (raster == 0)
            {
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(1, 1599335324, 9L) + raster);
            }
            else if (raster == -1)
            {
                if (imageScale == CustomPrinter.ImageScale.IMAGE_SCALE_NONE)
                {
                    // Centring example: with maxwidth 576 and a 400-pixel image, the offset is
                    // (576 - 400) / 2 = 88. An image wider than the line gives a negative offset,
                    // which the range check below rejects.
                    raster = (maxwidth - pImage.PixelWidth) / 2;
                }
                else if (imageScale == CustomPrinter.ImageScale.IMAGE_SCALE_TO_FIT)
                {
                    // Fit scaling fills all of the space after the offset, so a resolved offset of
                    // 0 gives the whole line to the picture.
                    raster = 0;
                }
                else if (imageScale == CustomPrinter.ImageScale.IMAGE_SCALE_TO_WIDTH)
                {
                    raster = (maxwidth - width) / 2;
                }
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), ApiHelpers.DecodeString(903870403, 7, 0) + raster);
            }
            else if (raster == -2)
            {
                if (imageScale == CustomPrinter.ImageScale.IMAGE_SCALE_NONE)
                {
                    // Right-align example: with maxwidth 576 and a 400-pixel image, the offset is
                    // 176, so the last image column lands on the last line pixel.
                    raster = maxwidth - pImage.PixelWidth;
                }
                else if (imageScale == CustomPrinter.ImageScale.IMAGE_SCALE_TO_FIT)
                {
                    raster = 0;
                }
                else if (imageScale == CustomPrinter.ImageScale.IMAGE_SCALE_TO_WIDTH)
                {
                    raster = maxwidth - width;
                }
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033810, 8L, 7, null) + raster);
            }
            // Resolved offsets must lie between 0 and maxwidth - 1. Negative values other than -1
            // and -2 reach this check unchanged and are rejected.
            if ((raster < 0) || (raster > (maxwidth - 1)))
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
            // With width scaling, the scaled width plus the offset must fit on the line. For
            // example, width 500 at raster 100 on a 576 line fails, because 600 > 576.
            if ((imageScale == CustomPrinter.ImageScale.IMAGE_SCALE_TO_WIDTH) && ((width + raster) > maxwidth))
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
            // A negative top offset selects DefaultTopOffset (16), which is added to the page
            // length.
            if (topOffset < 0)
            {
                topOffset = DefaultTopOffset;
            }
            // imgWidth and height become the size of the dithered matrix. pictureWidth is the
            // number of columns that fit after the offset and is passed on to DitherToBitmap.
            int pictureWidth = 0;
            int height = pImage.PixelHeight;
            int imgWidth = pImage.PixelWidth;
            switch (imageScale)
            {
                case CustomPrinter.ImageScale.IMAGE_SCALE_NONE:
                    // The source size is kept and only the usable width is cropped. For example, a
                    // 600-pixel image at raster 0 on a 576 line gets pictureWidth 576.
                    if ((imgWidth + raster) <= maxwidth)
                    {
                        pictureWidth = imgWidth;
                    }
                    else
                    {
                        pictureWidth = maxwidth - raster;
                    }
                    break;
                case CustomPrinter.ImageScale.IMAGE_SCALE_TO_FIT:
                    // Height is scaled by the same ratio using integer division. For example, an
                    // 800x600 image fitted to 576 pixels becomes 576 * 600 / 800 = 432 rows.
                    imgWidth = maxwidth - raster;
                    height = imgWidth * pImage.PixelHeight / pImage.PixelWidth;
                    pictureWidth = imgWidth;
                    break;
                case CustomPrinter.ImageScale.IMAGE_SCALE_TO_WIDTH:
                    // Height follows the requested width. For example, width 300 applied to a
                    // 600x400 image gives 300 * 400 / 600 = 200 rows.
                    imgWidth = width;
                    height = imgWidth * pImage.PixelHeight / pImage.PixelWidth;
                    if ((imgWidth + raster) <= maxwidth)
                    {
                        pictureWidth = imgWidth;
                    }
                    else
                    {
                        pictureWidth = maxwidth - raster;
                    }
                    break;
            }
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), ApiHelpers.DecodeString(903870208, 6, 20) + imgWidth + DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033872, 11L, 0, null) + height);
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), ApiHelpers.DecodeString(903870258, 2, 7) + raster);
            // Dithering produces a one-bit matrix at the final size. From here on, both modes work
            // only on this matrix.
            BitMatrix imageBytes = DitherToBitmap(pImage, imgWidth, height, pictureWidth);
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(1, 1599334496, 10L));
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(5, 1599334474, 7L));
            // Raster mode sends one uncompressed row command per image row. Compressed mode
            // run-length packs rows and skips blank ones with vertical jumps.
            if (mode == PrinterMode.Raster)
            {
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(2, 1599334448, 3L));
                EmitRasterRows(printer, imageBytes, resolution, raster, height, maxwidth, b_raster_centr, topOffset);
            }
            else if (mode == PrinterMode.Compressed)
            {
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033886, 1L, 4, null));
                EmitPackedRaster(printer, imageBytes, resolution, raster, height, maxwidth, b_raster_centr, topOffset);
            }
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), ApiHelpers.DecodeString(903870240, 0, 2));
        }

        /// <summary>
        /// Prints bytes that are already packed. pImage and height go straight into a BitMatrix,
        /// with no scaling or dithering. The -1 and -2 offsets follow PrintImage's rules but take
        /// pImage.Length * 8 as the width. For example, 40 bytes give 320, so centring on a 576
        /// line gives (576 - 320) / 2 = 128.
        /// </summary>
        public static void PrintBytes(PrinterConnection printer, PrinterMode mode, byte[] pImage, int resolution, int height, int raster, int maxwidth, bool b_raster_centr, int topOffset = (-1))
        {
            if (raster == 0)
            {
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(1, 1599335324, 8L) + raster);
            }
            else if (raster == -1)
            {
                raster = (maxwidth - (pImage.Length * 8)) / 2;
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), ApiHelpers.DecodeString(903870412, 8, 8) + raster);
            }
            else if (raster == -2)
            {
                raster = maxwidth - (pImage.Length * 8);
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033813, 9L, 0, null) + raster);
            }
            // The same offset range applies as in PrintImage. No check is made here on the data
            // width against maxwidth; PackBits and PackRunLength clamp each row instead.
            if ((raster < 0) || (raster > (maxwidth - 1)))
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
            if (topOffset < 0)
            {
                topOffset = DefaultTopOffset;
            }
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), ApiHelpers.DecodeString(903870262, 6, 17) + raster);
            BitMatrix imageBytes = new BitMatrix(pImage, height);
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(4, 1599334501, 8L));
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(5, 1599334474, 6L));
            if (mode == PrinterMode.Raster)
            {
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(3, 1599334449, 11L));
                EmitRasterRows(printer, imageBytes, resolution, raster, height, maxwidth, b_raster_centr, topOffset);
            }
            else if (mode == PrinterMode.Compressed)
            {
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033884, 14L, 6, null));
                EmitPackedRaster(printer, imageBytes, resolution, raster, height, maxwidth, b_raster_centr, topOffset);
            }
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), ApiHelpers.DecodeString(903870244, 4, 21));
        }

        /// <summary>
        /// blsTwoPhaseAlgo only controls whether the margin command is written. PackRunLength
        /// supplies each row, and a null row is only counted. Before the next printable row, one
        /// vertical position is written, so a blank gap costs no row data.
        /// </summary>
        public static void EmitPackedRaster(PrinterConnection printer, BitMatrix pImage, int resolution, int raster, int height, int maxwidth, bool blsTwoPhaseAlgo, int topOffset)
        {
            PacketBuilder stream = new PacketBuilder();
            // The page length covers the image rows plus the top offset, for example 400 rows with
            // a top offset of 16 gives 416.
            int pageLength = height + topOffset;
            stream.WriteBytes(ByteCommands.SelfTest);
            stream.WriteBytes(ResolutionPrefix);
            stream.WriteNumberText(resolution);
            stream.WriteBytes(ResolutionSuffix);
            stream.WriteBytes(PageLengthPrefix);
            stream.WriteNumberText(pageLength);
            stream.WriteBytes(PageLengthSuffix);
            // With the flag set, a margin command carrying maxwidth + 16 is added, for example 592
            // for a 576 line. With the flag clear, no margin command is written at all.
            if (blsTwoPhaseAlgo)
            {
                stream.WriteBytes(MarginPrefix);
                stream.WriteNumberText(maxwidth + 16);
                stream.WriteBytes(MarginSuffix);
            }
            stream.WriteBytes(CompressedMode);
            stream.WriteBytes(VerticalPositionPrefix);
            stream.WriteNumberText(topOffset);
            stream.WriteBytes(VerticalPositionSuffix);
            stream.WriteBytes(HorizontalPositionPrefix);
            stream.WriteNumberText(HorizontalPosition);
            stream.WriteBytes(HorizontalPositionSuffix);
            PacketBuilder row = null;
            int skippedRows = 0;
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(5, 1599334426, 9L));
            // Trace with topOffset 16: rows 0 to 2 print, and rows 3 to 9 return null. At row 10 a
            // vertical position of 26 is written, followed by row 10's data.
            for (int offsetIndex = 0; offsetIndex < height; offsetIndex++)
            {
                row = PackRunLength(pImage, offsetIndex, maxwidth, raster);
                if (row == null)
                {
                    skippedRows++;
                    continue;
                }
                // Clearing the counter after the jump means consecutive printed rows carry no
                // position command and simply follow one another.
                if (skippedRows != 0)
                {
                    stream.WriteBytes(VerticalPositionPrefix);
                    // The absolute row is offsetIndex plus the top offset, matching the
                    // first vertical position written before the loop.
                    stream.WriteNumberText(offsetIndex + topOffset);
                    stream.WriteBytes(VerticalPositionSuffix);
                    skippedRows = 0;
                }
                stream.WriteBuffer(row);
                // The size is checked only after a printed row has been appended, so the header
                // always goes out with the first chunk. Flushing never splits a row command.
                if (stream.GetLength() >= FlushThreshold)
                {
                    printer.SendBytes(stream.ToByteArray());
                    stream.Reset();
                }
            }
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(3, 1599334412, 13L));
            // Compression is switched back off before the end command. This happens in the same
            // final send, even when the buffer was just flushed and holds nothing else.
            stream.WriteBytes(UncompressedMode);
            stream.WriteBytes(EndRaster);
            printer.SendBytes(stream.ToByteArray());
        }

        /// <summary>
        /// Writes the same header as EmitPackedRaster but selects UncompressedMode. It emits one
        /// command per image row, with no vertical jumps, so the row count on the wire always
        /// equals height.
        /// </summary>
        public static void EmitRasterRows(PrinterConnection printer, BitMatrix pImage, int resolution, int raster, int height, int maxwidth, bool blsTwoPhaseAlgo, int topOffset)
        {
            PacketBuilder stream = new PacketBuilder();
            int pageLength = height + topOffset;
            stream.WriteBytes(ByteCommands.SelfTest);
            stream.WriteBytes(ResolutionPrefix);
            stream.WriteNumberText(resolution);
            stream.WriteBytes(ResolutionSuffix);
            stream.WriteBytes(PageLengthPrefix);
            stream.WriteNumberText(pageLength);
            stream.WriteBytes(PageLengthSuffix);
            if (blsTwoPhaseAlgo)
            {
                stream.WriteBytes(MarginPrefix);
                stream.WriteNumberText(maxwidth + 16);
                stream.WriteBytes(MarginSuffix);
            }
            stream.WriteBytes(UncompressedMode);
            stream.WriteBytes(VerticalPositionPrefix);
            stream.WriteNumberText(topOffset);
            stream.WriteBytes(VerticalPositionSuffix);
            stream.WriteBytes(HorizontalPositionPrefix);
            stream.WriteNumberText(HorizontalPosition);
            stream.WriteBytes(HorizontalPositionSuffix);
            PacketBuilder row = null;
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(6, 1599334425, 15L));
            for (int offsetIndex = 0; offsetIndex < height; offsetIndex++)
            {
                // PackBits returns null only when none of the row fits after the offset. That case
                // is replaced by EmptyRasterRow rather than skipped, to keep rows aligned.
                row = PackBits(pImage, offsetIndex, maxwidth, raster);
                if (row == null)
                {
                    stream.WriteBytes(EmptyRasterRow);
                    continue;
                }
                stream.WriteBuffer(row);
                if (stream.GetLength() >= FlushThreshold)
                {
                    printer.SendBytes(stream.ToByteArray());
                    stream.Reset();
                }
            }
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(1, 1599334414, 15L));
            // The mode was never switched away from uncompressed, so only the end command is
            // needed before the final send.
            stream.WriteBytes(EndRaster);
            printer.SendBytes(stream.ToByteArray());
        }

        /// <summary>
        /// Resamples the source by nearest neighbour and thresholds it at 128 using Floyd–Steinberg
        /// error diffusion (7, 3, 5 and 1 sixteenths). Light pixels are stored as 1 and dark ones
        /// as 0. RowColBuffer column 0 holds error for the current row and column 1 holds error for
        /// the row below.
        /// </summary>
        public static BitMatrix DitherToBitmap(BitmapImage pImage, int FinalImageWidth, int FinalImageHeight, int pictureWidth)
        {
            double xFactor;
            double yFactor;
            int value = 0;
            byte dot = 0;
            int error;
            int yScaled;
            int[,] RowColBuffer;
            BitMatrix binaryImage = null;
            BitmapBuffer workBitmap = new BitmapBuffer(pImage);
            int sourceWidth = workBitmap.GetWidth();
            int sourceHeight = workBitmap.GetHeight();
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(6, 1599334653, 14L));
            binaryImage = new BitMatrix(FinalImageWidth, FinalImageHeight);
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(5, 1599334630, 12L));
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(5, 1599334594, 7L));
            // One error pair per output column. Both halves start at zero, so the first row
            // receives no inherited error.
            RowColBuffer = new int[FinalImageWidth, 2];
            for (int xImage = 0; xImage < FinalImageWidth; xImage++)
            {
                RowColBuffer[xImage, 1] = RowColBuffer[xImage, 0] = 0;
            }
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(6, 1599334591, 1L));
            int threshold = 0x80;
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033705, 3L, 4, null) + threshold);
            // Example: an 800-pixel source scaled to 576 gives an xFactor of about 1.389, so
            // output column 100 reads source column (int)138.9 = 138.
            xFactor = ((double) sourceWidth) / ((double) FinalImageWidth);
            yFactor = ((double) sourceHeight) / ((double) FinalImageHeight);
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), ApiHelpers.DecodeString(903870279, 0, 19) + xFactor);
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033723, 2L, 4, null) + yFactor);
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(7, 1599334560, 7L));
            for (int yImage = 0; yImage < FinalImageHeight; yImage++)
            {
                // Moves the error collected for this row from column 1 into column 0 and clears
                // column 1 for the row below. This covers the first pictureWidth columns.
                for (int xImage = 0; xImage < pictureWidth; xImage++)
                {
                    RowColBuffer[xImage, 0] = RowColBuffer[xImage, 1];
                    RowColBuffer[xImage, 1] = 0;
                }
                // The source row is truncated, not rounded, so when upscaling adjacent output rows
                // can read the same source row.
                yScaled = (int) (yFactor * yImage);
                for (int xImage = 0; xImage < FinalImageWidth; xImage++)
                {
                    value = GetLuminance(workBitmap, (int) (xFactor * xImage), yScaled);
                    // Pure 0 and 255 pixels ignore the incoming error. Because their own error
                    // then comes out as 0, they pass none on, so solid black and white areas stay
                    // solid.
                    if ((value != 0) && (value != 0xff))
                    {
                        value += RowColBuffer[xImage, 0];
                    }
                    // Example: value 100 gives dot 0 and error 100. The right neighbour gets 700
                    // >> 4 = 43, below-left gets 18, below gets 31 and below-right gets 6. A
                    // negative error such as -55 shifts toward minus infinity, so the right
                    // neighbour gets -385 >> 4 = -25.
                    if (value < threshold)
                    {
                        dot = 0;
                        error = value;
                    }
                    else
                    {
                        dot = 1;
                        error = value - 0xff;
                    }
                    binaryImage.SetCell(xImage, yImage, dot);
                    // Each edge guard drops the share that would fall outside the matrix, so error
                    // at the borders is lost rather than wrapped around.
                    if (xImage < (FinalImageWidth - 1))
                    {
                        RowColBuffer[xImage + 1, 0] += (error * 7) >> 4;
                    }
                    if ((xImage > 0) && (yImage < (FinalImageHeight - 1)))
                    {
                        RowColBuffer[xImage - 1, 1] += (error * 3) >> 4;
                    }
                    if (yImage < (FinalImageHeight - 1))
                    {
                        RowColBuffer[xImage, 1] += (error * 5) >> 4;
                    }
                    if ((xImage < (FinalImageWidth - 1)) && (yImage < (FinalImageHeight - 1)))
                    {
                        RowColBuffer[xImage + 1, 1] += error >> 4;
                    }
                }
            }
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), ApiHelpers.DecodeString(903870285, 1, 24));
            return binaryImage;
        }

        /// <summary>
        /// If GetPixelBytes throws, an all-zero pixel is used, so the result is 0. Grey pixels with
        /// equal channels return that channel directly. Other pixels use weights of 0.3, 0.59 and
        /// 0.11, truncated: for example, (200, 100, 50) gives 60 + 59 + 5.5, which becomes 124.
        /// </summary>
        public static int GetLuminance(BitmapBuffer bitmap, int x, int y)
        {
            byte[] pixel;
            try
            {
                pixel = bitmap.GetPixelBytes(x, y);
            }
            catch (Exception)
            {
                pixel = new byte[4];
            }
            int red = pixel[BitmapBuffer.ChannelRed];
            int green = pixel[BitmapBuffer.ChannelGreen];
            int blue = pixel[BitmapBuffer.ChannelBlue];
            if ((red == green) && (green == blue))
            {
                return blue;
            }
            return (int) (((red * 0.3) + (green * 0.59)) + (blue * 0.11));
        }

        /// <summary>
        /// Packs one matrix row into bytes, with the left offset as leading zero bits, then
        /// run-length codes those bytes. It returns null when nothing of the row fits, and
        /// EmitPackedRaster counts that as a blank row.
        /// </summary>
        public static PacketBuilder PackRunLength(BitMatrix image, int offsetIndex, int maxwidth, int raster)
        {
            int count;
            int limit;
            PacketBuilder result = new PacketBuilder();
            PacketBuilder packed = new PacketBuilder();
            // Bits per row are limited to the image width plus the left offset but never beyond
            // maxwidth, and the image gets only the bits left after the offset, so a picture
            // shifted by raster cannot overrun the print line.
            if ((image.Width + raster) <= maxwidth)
            {
                limit = image.Width + raster;
            }
            else
            {
                limit = maxwidth;
            }
            count = image.GetRowLength(offsetIndex);
            if (count > limit - raster)
            {
                count = limit - raster;
            }
            if (count <= 0)
            {
                return null;
            }
            // maxwidth ints is more room than needed, since a row never holds more than maxwidth
            // bits, which is about maxwidth / 8 bytes.
            int[] array = new int[maxwidth];
            int mask = 0x80;
            int bytes = 0;
            int index = 0;
            // Each offset pixel costs one zero bit, and every eighth bit stores a byte. For
            // example, raster 10 stores one zero byte and leaves mask at 0x20, so the image starts
            // at the third bit of the second byte.
            for (int bit = 0; bit < raster; bit++)
            {
                mask = mask >> 1;
                if (mask == 0)
                {
                    array[index++] = bytes;
                    mask = 0x80;
                    bytes = 0;
                }
            }
            for (int bit = 0; bit < count; bit++)
            {
                // Cells equal to 0, which DitherToBitmap uses for dark pixels, set their bit.
                // Cells equal to 1 leave it clear. Bits are filled from the most significant end.
                if (image.GetCell(bit, offsetIndex) == 0)
                {
                    bytes |= mask;
                }
                mask = mask >> 1;
                if (mask == 0)
                {
                    array[index++] = bytes;
                    mask = 0x80;
                    bytes = 0;
                }
            }
            // A partly filled last byte is kept with its unused low bits left at zero.
            if (mask != 0x80)
            {
                array[index++] = bytes;
            }
            // A run of two or more equal bytes is written as the byte twice followed by the count,
            // while a single byte is written once. Runs stop at 250. For example, 00 00 00 FF
            // becomes 00 00 03 FF, with length 4.
            int length = 0;
            int current = -1;
            int previous = -1;
            int runLength = 0;
            for (int offset = 0; offset < index; offset++)
            {
                current = array[offset];
                if (previous == -1)
                {
                    previous = current;
                    runLength = 1;
                }
                else if ((previous == current) && (runLength < 250))
                {
                    runLength++;
                }
                else
                {
                    if (runLength == 1)
                    {
                        packed.WriteLowByte(previous);
                        length++;
                    }
                    else
                    {
                        packed.WriteLowByte(previous);
                        packed.WriteLowByte(previous);
                        packed.WriteLowByte(runLength);
                        length += 3;
                    }
                    previous = current;
                    runLength = 1;
                }
            }
            // This writes the last open run. Because count was at least 1, at least one byte was
            // stored and previous holds a real value here.
            if (runLength == 1)
            {
                packed.WriteLowByte(previous);
                length++;
            }
            else
            {
                packed.WriteLowByte(previous);
                packed.WriteLowByte(previous);
                packed.WriteLowByte(runLength);
                length += 3;
            }
            // The row command carries the number of packed bytes as decimal text between its
            // prefix and suffix, followed by the packed bytes themselves.
            result.WriteBytes(RasterRowPrefix);
            result.WriteNumberText(length);
            result.WriteBytes(RasterRowSuffix);
            result.WriteBuffer(packed);
            return result;
        }

        /// <summary>
        /// Builds the same bit layout as PackRunLength, with the offset as leading zero bits, set
        /// bits for 0 cells and zero padding. It writes the bytes directly with no run-length step,
        /// and its length is the packed byte count.
        /// </summary>
        public static PacketBuilder PackBits(BitMatrix image, int offsetIndex, int maxwidth, int raster)
        {
            int count;
            int limit;
            PacketBuilder result = new PacketBuilder();
            PacketBuilder packed = new PacketBuilder();
            // Example: image width 400, raster 200 and maxwidth 576 give limit 576, so at most 376
            // image bits are taken from the row and the rest is cut off.
            if ((image.Width + raster) <= maxwidth)
            {
                limit = image.Width + raster;
            }
            else
            {
                limit = maxwidth;
            }
            count = image.GetRowLength(offsetIndex);
            if (count > limit - raster)
            {
                count = limit - raster;
            }
            if (count <= 0)
            {
                return null;
            }
            int mask = 0x80;
            int bits = 0;
            for (int bit = 0; bit < raster; bit++)
            {
                mask = mask >> 1;
                if (mask == 0)
                {
                    packed.WriteLowByte(bits);
                    mask = 0x80;
                    bits = 0;
                }
            }
            for (int bit = 0; bit < count; bit++)
            {
                if (image.GetCell(bit, offsetIndex) == 0)
                {
                    bits |= mask;
                }
                mask = mask >> 1;
                if (mask == 0)
                {
                    packed.WriteLowByte(bits);
                    mask = 0x80;
                    bits = 0;
                }
            }
            if (mask != 0x80)
            {
                packed.WriteLowByte(bits);
            }
            result.WriteBytes(RasterRowPrefix);
            // The row length is the number of bytes actually packed, including the zero bytes
            // produced by the offset, written as decimal text.
            result.WriteNumberText(packed.GetLength());
            result.WriteBytes(RasterRowSuffix);
            result.WriteBuffer(packed);
            return result;
        }
    }
}
