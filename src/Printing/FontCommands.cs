/*
 * Turns a PrinterFont, a left offset and a print width into one byte packet. The same class holds
 * small generic helpers, each of which does one property set, call or format only when its two key
 * arguments pass an XOR check. BuildFontCommand appends to a PacketBuilder in a fixed order:
 * style, justification, character size, left margin and then, unless width is -1, print area
 * width. It then returns the bytes it has gathered. A helper whose check fails does nothing or
 * returns null.
 */
using System;
using System.Threading.Tasks;
using System.Windows;


namespace Custom.RenraNia.Printing
{
    sealed class FontCommands
    {
        /// <summary>
        /// Builds one command packet from the font settings, the left offset and the print width. A
        /// width of -1 leaves out the width command.
        /// </summary>
        public static byte[] BuildFontCommand(PrinterFont font, int offset, int width)
        {
            // widthBits[i] is i moved into the high nibble and heightBits[i] is i in the low
            // nibble, so OR-ing one entry of each packs both indexes into a single byte. An enum
            // value outside 0..7 throws IndexOutOfRangeException when the size is built.
            byte[] widthBits = { 0x00, 0x10, 0x20, 0x30, 0x40, 0x50, 0x60, 0x70 };
            byte[] heightBits = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 };

            // style collects one bit per attribute: 1 for font B, 8 for emphasized, 64 for italic
            // and 128 for underline. For example, font B with underline gives 1 | 128 = 129.
            int style = 0, size = 0;
            PacketBuilder packet = new PacketBuilder();

            // The attribute checks are independent, so any combination is valid, and each
            // attribute that is set is also logged.
            if (font.CharFontType == PrinterFont.FontType.FONT_TYPE_B)
            {
                style |= 1;
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(3, 1599335123, 12L));
            }
            if (font.Emphasized)
            {
                style |= 8;
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(1, 1599335105, 4L));
            }
            if (font.Italic)
            {
                style |= 64;
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033922, 6L, 7, null));
            }
            if (font.Underline)
            {
                style |= 128;
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), ApiHelpers.DecodeString(903870181, 3, 14));
            }

            packet.WriteBytes(ByteCommands.PrintModePrefix);
            packet.WriteLowByte(style);
            packet.WriteBytes(ByteCommands.JustificationPrefix);

            // The numeric value of the Justification enum is written with no mapping.
            packet.WriteLowByte((int)font.Justification);
            // Example: CharHeight index 1 and CharWidth index 2 give 0x01 | 0x20 = 0x21.
            size = heightBits[(int)font.CharHeight] | widthBits[(int)font.CharWidth];

            DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), DeepSeaObfuscator.ObfuscateAssemblyAttribute.JoinValues<object, object>(ApiHelpers.DecodeString(903869969, 4, 5), size, 948, 'Ν'));

            packet.WriteBytes(ByteCommands.CharacterSizePrefix);
            packet.WriteLowByte(size);

            // The offset is split low byte first. For example, 300 gives offsetLow 44 (0x2C) and
            // offsetHigh 1. offsetHigh keeps every bit above the low eight.
            int offsetLow = offset & 0xff,
                offsetHigh = offset >> 8;

            packet.WriteBytes(ByteCommands.LeftMarginPrefix);
            packet.WriteLowByte(offsetLow);
            packet.WriteLowByte(offsetHigh);

            // -1 marks that there is no width; any other value, including a negative one,
            // is written.
            if (width != -1)
            {
                // This uses the same low-then-high split as the offset, so 576 gives widthLow 64
                // (0x40) and widthHigh 2.
                int widthLow = width & 0xff,
                    widthHigh = width >> 8;

                packet.WriteBytes(ByteCommands.PrintAreaWidthPrefix);
                packet.WriteLowByte(widthLow);
                packet.WriteLowByte(widthHigh);
            }

            return packet.ToByteArray();
        }

        /// <summary>
        /// Sets TextBlock.FontSize only when check XOR key equals 44. Any other pair leaves the
        /// control unchanged.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal static void SetFontSize<T0>(T0 textBlock, double fontSize, int key, char check) where T0 : System.Windows.Controls.TextBlock
        {
            if (((check ^ key) - 44) == 0)
                textBlock.FontSize = fontSize;
        }

        /// <summary>
        /// Formats value using format cast to string, only when key XOR check equals 23, and
        /// otherwise returns null. A format that is not a string throws InvalidCastException, and
        /// value is passed by ref but never changed.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal static string FormatByte<T0>(ref byte value, T0 format, char key, char check) where T0 : class
        {
            string result = null;
            if (((key ^ check) - 23) == 0)
                result = value.ToString((String)(object)format);
            return result;
        }

        /// <summary>
        /// Starts task only when key XOR check equals 117. Otherwise the task is left unstarted.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal static void StartTask<T0>(T0 task, Int16 key, Int16 check) where T0 : System.Threading.Tasks.Task
        {
            if (((key ^ check) - 117) == 0)
                task.Start();
        }

        /// <summary>
        /// Joins the arguments as strings in the order first, second, third, fourth, only when key
        /// XOR check equals 89, and otherwise returns null. A null argument adds nothing, and an
        /// argument that is not a string throws InvalidCastException.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal static string ConcatStrings<T0, T1, T2, T3>(T2 first, T0 second, T3 third, T1 fourth, Int16 key, int check)
            where T0 : class where T1 : class where T2 : class where T3 : class
        {
            string result = null;
            if (((key ^ check) - 89) == 0)
                result = (String)(Object)first + (String)(Object)second + (String)(Object)third + (String)(Object)fourth;
            return result;
        }
    }
}
