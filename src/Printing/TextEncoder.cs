using System.Text;

namespace Custom.RenraNia.Printing
{
    internal sealed class TextEncoder
    {
        /// <summary>
        /// The code page of each international charset, in FontIntCharset order: DEFAULT, RUSSIAN,
        /// TURKISH, EASTEUROPE, ISRAELI, GREEK.
        /// </summary>
        private static int[] CharSetCodePages = new int[] { 437, 866, 857, 852, 862, 737 };

        static TextEncoder()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static byte[] EncodeWithCharSet(string text, Encoding encoding)
        {
            return encoding.GetBytes(text);
        }

        /// <summary>
        /// Selects the printer's character table paired with the charset in codePageTable, then
        /// gives the text in the charset's code page.
        /// </summary>
        public static byte[] EncodeWithCodePage(string text, int[,] codePageTable, PrinterFont.FontIntCharset charset)
        {
            int table = 0;
            for (int i = 0; i < codePageTable.GetLength(0); i++)
            {
                if (codePageTable[i, 0] == (int)charset)
                {
                    table = codePageTable[i, 1];
                }
            }
            PacketBuilder packet = new PacketBuilder();
            packet.WriteByte(27);
            packet.WriteByte(116);
            packet.WriteLowByte(table);
            packet.WriteBytes(Encoding.GetEncoding(CharSetCodePages[(int)charset]).GetBytes(text));
            return packet.ToByteArray();
        }
    }
}
