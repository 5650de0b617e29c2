/*
 * Provides the base printer driver that subclasses configure through public fields such as page
 * width, image resolution, image format and code page table. Every operation goes through the one
 * PrinterConnection given to the constructor. Status queries clear the read buffer, send a command
 * and expect a fixed-length reply. Text and image printing first check the arguments, the
 * connection and an online status query before sending any bytes. Image and barcode printing then
 * poll the status until the printer stops spooling and paper rolling, or until a long timeout
 * passes. The font last passed to a text method is kept for later calls that give no font.
 */
namespace Custom.RenraNia.Printing
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Media.Imaging;

    internal class PrinterDriver : CustomPrinter
    {
        /// <summary>
        /// This is the font used by the text overloads that take no font. Each font-taking overload
        /// replaces it, but only after its text has been sent.
        /// </summary>
        private PrinterFont currentFont = new PrinterFont();
        public string PrinterName = LockedStringList.ResolveString(6, 1599334969, 2L);
        /// <summary>
        /// Set only by the constructor. GetPortType and the text and image paths check it for null;
        /// the other methods use it directly.
        /// </summary>
        protected PrinterConnection Connection;
        /// <summary>
        /// This is the bound for text offset and width and for barcode size. Subclasses set it; the
        /// barcode check compares it with eight times the encoded byte count.
        /// </summary>
        public int PageWidth;
        public int ImageResolution;
        public bool ImageDithered;
        public PrinterImageEncoder.PrinterMode ImageFormat;
        /// <summary>
        /// This table is used only when a font has no encoding character set. It stays null unless
        /// a subclass assigns it.
        /// </summary>
        public int[,] CodePageTable;
        /// <summary>
        /// Read once, when the type is initialized, from the Version of the executing assembly. It
        /// is returned unchanged by GetAPIVersion.
        /// </summary>
        private static string ApiVersion = LockedStringList.GetAssemblyName(SyncByteBuffer.GetExecutingAssembly(822, 802), 'Ƅ', 419).Version.ToString();

        public PrinterDriver(PrinterConnection connection)
        {
            this.Connection = connection;
        }

        /// <summary>
        /// Disconnects when the object is collected. Every exception is swallowed, including the
        /// one from a null connection, because an exception thrown from a finalizer would end the
        /// process.
        /// </summary>
        ~PrinterDriver()
        {
            try
            {
                this.Close();
            }
            catch(Exception)
            {
            }
        }

        public override void Close()
        {
            this.Connection.Disconnect();
        }

        public override CustomPrinter.CommPortType GetPortType()
        {
            if (this.Connection == null)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED);
            }
            return this.Connection.GetPortType();
        }

        /// <summary>
        /// Online means the full status query produced a status object. A reply of the wrong length
        /// throws from GetPrinterFullStatusBuffer instead of returning false here.
        /// </summary>
        public override bool IsPrinterOnline()
        {
            PrinterStatus status = this.GetPrinterFullStatus();
            if (status != null)
            {
                return true;
            }
            return false;
        }

        public override int GetPrinterId()
        {
            return this.Connection.GetModelCode();
        }

        /// <summary>
        /// The read buffer is cleared before the query so stale bytes are not taken as the reply,
        /// and again afterwards so leftovers do not reach the next command. The bytes read for a
        /// four-byte request are decoded as text.
        /// </summary>
        public override string GetFirmwareVersion()
        {
            byte[] buffer;
            this.ClearReadBuffer();
            buffer = this.SendCommand(ByteCommands.FirmwareVersionQuery, 4);
            this.ClearReadBuffer();
            return ApiHelpers.GetEncoding(865, '\u0347').GetString(buffer, 0, buffer.Length);
        }

        public override string GetAPIVersion()
        {
            return ApiVersion;
        }

        /// <summary>
        /// A valid reply is exactly six bytes, and bytes 2 to 5 become the four status bytes. For
        /// example, the reply 10 0F 01 02 03 04 yields 01 02 03 04. All six bytes are formatted
        /// into one log line. A null reply or any other length raises a communication error.
        /// </summary>
        public override byte[] GetPrinterFullStatusBuffer()
        {
            byte[] buffer;
            this.ClearReadBuffer();
            buffer = this.SendCommand(ByteCommands.FullStatusQuery, 6);
            this.ClearReadBuffer();
            if ((buffer != null) && (buffer.Length == 6))
            {
                byte[] status = new byte[4];
                string message = LockedStringList.ResolveString(0, 1599334975, 11L);
                for (int i = 0; i < 4; i++)
                {
                    status[i] = buffer[2 + i];
                }
                for (int j = 0; j < 6; j++)
                {
                    message = PrinterConnection.ConcatStrings(message, LockedStringList.ResolveString(8, 1599335136, 12L), FontCommands.FormatByte(ref buffer[j], ApiHelpers.DecodeString(903870012, 2, 17), 'ƴ', 'ƣ'), 750, 758);
                }
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033938, 7L, 7, null) + message);
                return status;
            }
            throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR, ApiHelpers.DecodeString(903869964, 8, 4));
        }

        /// <summary>
        /// The four status bytes are converted to a single code with ToInt64BigEndian. That code is
        /// logged and then turned into a PrinterStatus.
        /// </summary>
        public override PrinterStatus GetPrinterFullStatus()
        {
            byte[] buffer = this.GetPrinterFullStatusBuffer();
            long code = BufferUtilities.ToInt64BigEndian(buffer);
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), BarcodeEncoder.ConcatStrings(DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033939, 0L, 6, null), BitMatrix.FormatToString(ref code, LockedStringList.ResolveString(6, 1599335234, 11L), 1017, 1009), 'ǥ', 499));
            return PrinterStatus.FromStatusCode(code);
        }

        public override string GetPrinterName()
        {
            return this.PrinterName;
        }

        public override int GetPageWidth()
        {
            return this.PageWidth;
        }

        public override long GetReadTimeout()
        {
            return this.Connection.ReadTimeout;
        }

        /// <summary>
        /// Accepts 50 to 60000 (0xea60) inclusive. A value such as 49 or 60001 raises a
        /// wrong-parameter error and leaves the connection's timeout unchanged.
        /// </summary>
        public override void SetReadTimeout(int timeout)
        {
            if ((timeout < 50) || (timeout > 0xea60))
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
            this.Connection.ReadTimeout = timeout;
        }

        public override long GetWriteTimeout()
        {
            return this.Connection.WriteTimeout;
        }

        public override void SetWriteTimeout(int timeout)
        {
            // Uses the same 50 to 60000 range as the read timeout.
            if ((timeout < 50) || (timeout > 0xea60))
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
            this.Connection.WriteTimeout = timeout;
        }

        public override void ClearReadBuffer()
        {
            this.Connection.ClearBuffers();
        }

        public override byte[] ReadData()
        {
            return this.Connection.ReceiveBytes();
        }

        public override void WriteData(byte[] data)
        {
            this.Connection.SendBytes(data);
        }

        /// <summary>
        /// Passes the command and the expected reply length to the connection's ReadBytes. Both
        /// callers here clear the read buffer before and after calling it.
        /// </summary>
        protected byte[] SendCommand(byte[] command, int length)
        {
            return this.Connection.ReadBytes(command, length);
        }

        /// <summary>
        /// Zero or negative counts are rejected. One line sends a single line feed. Larger counts
        /// join that many line-feed sequences into one buffer, so three lines go out in a single
        /// SendBytes call.
        /// </summary>
        public override void Feed(int lines)
        {
            if (lines <= 0)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, ApiHelpers.DecodeString(903870015, 4, 10));
            }
            if (lines == 1)
            {
                this.Connection.SendBytes(ByteCommands.LineFeed);
            }
            else
            {
                List<byte> list = new List<byte>();
                for (int i = 0; i < lines; i++)
                {
                    list.AddRange(ByteCommands.LineFeed);
                }
                this.Connection.SendBytes(list.ToArray());
            }
        }

        /// <summary>
        /// Cutting, ejecting and presenting are unsupported in the base driver;
        /// DefaultPrinterDriver overrides Cut.
        /// </summary>
        public override void Cut(CustomPrinter.CutType cutType)
        {
            throw new CustomException(CustomException.ErrorCodes.WNG_UNSUPPORTEDFUNCTION);
        }

        public override void Eject(CustomPrinter.EjectType ejectType)
        {
            throw new CustomException(CustomException.ErrorCodes.WNG_UNSUPPORTEDFUNCTION);
        }

        public override void Present(int steps)
        {
            throw new CustomException(CustomException.ErrorCodes.WNG_UNSUPPORTEDFUNCTION);
        }

        /// <summary>
        /// The font is stored only after PrintTextInternal returns. A call that throws therefore
        /// leaves the previously remembered font in place.
        /// </summary>
        public override void PrintText(string text, int offset, int width, PrinterFont font)
        {
            this.PrintTextInternal(text, offset, width, font, this.PageWidth, this.CodePageTable);
            this.currentFont = font;
        }

        public override void PrintTextLF(string text, int offset, int width, PrinterFont font)
        {
            // The line feed follows only if printing the text succeeded, since any exception skips
            // it.
            this.PrintText(text, offset, width, font);
            this.currentFont = font;
            this.Feed(1);
        }

        public override void PrintText(string text, PrinterFont font)
        {
            this.PrintTextInternal(text, 0, -1, font, this.PageWidth, this.CodePageTable);
            this.currentFont = font;
        }

        public override void PrintTextLF(string text, PrinterFont font)
        {
            this.PrintText(text, font);
            this.currentFont = font;
            this.Feed(1);
        }

        /// <summary>
        /// Uses the remembered font with offset 0 and width -1, which the checks below treat as no
        /// width given.
        /// </summary>
        public override void PrintText(string text)
        {
            this.PrintTextInternal(text, 0, -1, this.currentFont, this.PageWidth, this.CodePageTable);
        }

        public override void PrintTextLF(string text)
        {
            this.PrintText(text, this.currentFont);
            this.Feed(1);
        }

        /// <summary>
        /// Nothing is sent until every check passes. The font must be present and the connection
        /// present and connected. Width must be -1 or from 1 to pageWidth, offset from 0 to
        /// pageWidth, and offset plus width at most pageWidth. The printer must then answer an
        /// online query. For example, with page width 384, offset 300 and width 100 fail because
        /// 400 exceeds 384, while offset 300 with width -1 passes.
        /// </summary>
        private void PrintTextInternal(string text, int offset, int width, PrinterFont font, int pageWidth, int[,] codePageTable)
        {
            if (font == null)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPRINTERFONT);
            }
            if (this.Connection == null)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED);
            }
            if (!this.Connection.IsConnected())
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED);
            }
            if ((width != -1) && (width < 1))
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
            if (width > pageWidth)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
            if (offset < 0)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
            if (offset > pageWidth)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
            if ((offset + (width != -1 ? width : 0)) > pageWidth)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE);
            }
            // This runs a full status query, so a printer that does not reply blocks text output
            // even when the arguments are valid.
            if (!this.IsPrinterOnline())
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR);
            }
            // The three substitutions run in order, so each one works on the result of the one
            // before.
            text = PacketBuilder.ReplaceText(text, DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532034016, 12L, 2, null), LockedStringList.ResolveString(4, 1599335227, 8L), 'Ƕ', 461);
            text = PacketBuilder.ReplaceText(text, DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532034017, 0L, 4, null), LockedStringList.ResolveString(0, 1599335231, 1L), 'Ȉ', 563);
            text = PacketBuilder.ReplaceText(text, DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532034016, 15L, 8, null), LockedStringList.ResolveString(5, 1599335226, 2L), 'Æ', 253);
            // Font settings go before the text. Settings for a new default PrinterFont follow it,
            // so the chosen style does not apply to later output.
            this.Connection.SendBytes(FontCommands.BuildFontCommand(font, offset, width));
            // A font's own encoding character set takes precedence. Without one, the driver's code
            // page table is combined with the font's international character set.
            if (font.EncodingCharSet != null)
            {
                this.Connection.SendBytes(TextEncoder.EncodeWithCharSet(text, font.EncodingCharSet));
            }
            else
            {
                this.Connection.SendBytes(TextEncoder.EncodeWithCodePage(text, codePageTable, font.InternationalCharSet));
            }
            PrinterFont defaultFont = new PrinterFont();
            this.Connection.SendBytes(FontCommands.BuildFontCommand(defaultFont, 0, width));
        }

        public override void PrintImage(BitmapImage image, int alignment, CustomPrinter.ImageScale scale, int width)
        {
            this.PrintImageInternal(image, alignment, scale, width, this.ImageFormat, this.PageWidth, this.ImageDithered);
        }

        public override void PrintImage(BitmapImage image)
        {
            // Uses alignment 0, scale to fit and width 0, with the driver's image format, page
            // width and dithering.
            this.PrintImageInternal(image, 0, CustomPrinter.ImageScale.IMAGE_SCALE_TO_FIT, 0, this.ImageFormat, this.PageWidth, this.ImageDithered);
        }

        /// <summary>
        /// Checks the image, the connection and the online status, then hands the image to
        /// PrinterImageEncoder with the driver's resolution and the final argument -1.
        /// </summary>
        private void PrintImageInternal(BitmapImage image, int alignment, CustomPrinter.ImageScale scale, int width, PrinterImageEncoder.PrinterMode mode, int pageWidth, bool dithered)
        {
            if (image == null)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPICTURE);
            }
            if (this.Connection == null)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED);
            }
            if (!this.Connection.IsConnected())
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED);
            }
            if (!this.IsPrinterOnline())
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR);
            }
            PrinterImageEncoder.PrintImage(this.Connection, mode, image, this.ImageResolution, alignment, scale, width, pageWidth, dithered, -1);
            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(1, 1599335226, 6L));
            DateTime start = ApiHelpers.GetTimestamp(428, 433);
            DateTime now = start;
            // Polls the status roughly every 50 milliseconds until neither spooling nor paper
            // rolling is reported. Errors from a status query are ignored, so a failed poll simply
            // retries.
            while (true)
            {
                try
                {
                    PrinterStatus status = this.GetPrinterFullStatus();
                    if (!status.StsSPOOLING && !status.StsPAPERROLLING)
                    {
                        return;
                    }
                }
                catch(Exception)
                {
                }
                now = ApiHelpers.GetTimestamp(666, 647);
                TimeSpan elapsed = ApiHelpers.GetElapsed(ref now, start, 129, 143);
                // When the elapsed time reaches TimeoutSettings.LongTimeout, the method returns
                // normally without raising an exception.
                if (PacketBuilder.GetTotalMilliseconds(ref elapsed, 500, 'ǭ') >= TimeoutSettings.LongTimeout)
                {
                    return;
                }
                try
                {
                    Thread.Sleep(50);
                }
                catch(Exception)
                {
                }
            }
        }

        public override void PrintBarcode(string text, CustomPrinter.BarcodeType type, CustomPrinter.BarcodeHriType hriType, CustomPrinter.BarcodeJustification justification, int moduleWidth, int height)
        {
            // The text is converted to bytes with the encoding from ApiHelpers.GetEncoding, then
            // passed to the byte overload.
            byte[] barCode = BarcodeEncoder.ToEncodedBytes(ApiHelpers.GetEncoding(193, 'ç'), text, 'Ǉ', 409);
            this.PrintBarcode(barCode, type, hriType, justification, moduleWidth, height);
        }

        public override void PrintBarcode(byte[] data, CustomPrinter.BarcodeType type, CustomPrinter.BarcodeHriType hriType, CustomPrinter.BarcodeJustification justification, int moduleWidth, int height)
        {
            BitmapImage image = null;
            byte[] buffer;
            string message = LockedStringList.ResolveString(7, 1599334968, 13L);
            BarcodeEncoder encoder = new BarcodeEncoder();
            // The encoder returns the bar pattern and, through the ref argument, replaces message
            // with the text used for the human-readable image.
            buffer = encoder.Encode(data, type, ref message, moduleWidth);
            // Each encoded byte takes eight units of width. A 40-byte pattern therefore needs a
            // page width of at least 320, or a wrong-parameter error is raised.
            if (this.PageWidth < (buffer.Length * 8))
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, ApiHelpers.DecodeString(903870041, 4, 7));
            }
            if (hriType != CustomPrinter.BarcodeHriType.NONE)
            {
                // The human-readable image is rendered only when some HRI position is requested,
                // at the bar width of buffer length times eight. It is printed above the bars,
                // below them or on both sides, unscaled, with the barcode's justification.
                image = encoder.RenderImage(message, buffer.Length * 8);
            }
            if ((hriType == CustomPrinter.BarcodeHriType.TOP) || (hriType == CustomPrinter.BarcodeHriType.TOPBOTTOM))
            {
                PrinterImageEncoder.PrintImage(this.Connection, this.ImageFormat, image, this.ImageResolution, (int) justification, CustomPrinter.ImageScale.IMAGE_SCALE_NONE, 0, this.PageWidth, this.ImageDithered, 0);
            }
            PrinterImageEncoder.PrintBytes(this.Connection, this.ImageFormat, buffer, this.ImageResolution, height, (int) justification, this.PageWidth, this.ImageDithered, 0);
            if ((hriType == CustomPrinter.BarcodeHriType.BOTTOM) || (hriType == CustomPrinter.BarcodeHriType.TOPBOTTOM))
            {
                PrinterImageEncoder.PrintImage(this.Connection, this.ImageFormat, image, this.ImageResolution, (int) justification, CustomPrinter.ImageScale.IMAGE_SCALE_NONE, 0, this.PageWidth, this.ImageDithered, 0);
            }
            // Waits the same way as image printing: polling every 50 milliseconds, ignoring failed
            // queries and stopping once spooling and paper rolling end or LongTimeout passes.
            DateTime start = ApiHelpers.GetTimestamp(309, 296);
            DateTime now = start;
            while (true)
            {
                try
                {
                    PrinterStatus status = this.GetPrinterFullStatus();
                    if (!status.StsSPOOLING && !status.StsPAPERROLLING)
                    {
                        return;
                    }
                }
                catch(Exception)
                {
                }
                now = ApiHelpers.GetTimestamp(596, 585);
                TimeSpan elapsed = ApiHelpers.GetElapsed(ref now, start, 906, 900);
                if (PacketBuilder.GetTotalMilliseconds(ref elapsed, 96, 'y') >= TimeoutSettings.LongTimeout)
                {
                    return;
                }
                try
                {
                    Thread.Sleep(50);
                }
                catch(Exception)
                {
                }
            }
        }
    }
}
