using System;
using System.Windows;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace Custom.RenraNia.Printing
{
    /// <summary>
    /// The 1-bit picture between dithering and packing. A cell is 0 where a dot is printed and 1
    /// where it is not.
    /// </summary>
    internal sealed class BitMatrix
    {
        private byte[,] cells;

        /// <summary>
        /// A blank picture of width by height cells.
        /// </summary>
        public BitMatrix(int width, int height)
        {
            cells = new byte[height, width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    cells[y, x] = 1;
                }
            }
        }

        /// <summary>
        /// One row of 8 dots per byte, most significant bit first, repeated for height rows; a set
        /// bit is a printed dot.
        /// </summary>
        public BitMatrix(byte[] bytes, int height) : this(bytes.Length * 8, height)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < bytes.Length * 8; x++)
                {
                    if ((bytes[x / 8] & (0x80 >> (x % 8))) != 0)
                    {
                        cells[y, x] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// The number of cells in a row, which is the picture's width.
        /// </summary>
        public int Width
        {
            get { return cells.GetLength(1); }
        }

        public void SetCell(int x, int y, byte dot)
        {
            cells[y, x] = dot;
        }

        public byte GetCell(int x, int y)
        {
            return cells[y, x];
        }

        /// <summary>
        /// One past the last printed cell of the row, or 0 for a blank row.
        /// </summary>
        public int GetRowLength(int row)
        {
            for (int x = Width; x > 0; x--)
            {
                if (cells[row, x - 1] == 0)
                {
                    return x;
                }
            }
            return 0;
        }

        internal static int GetHResult<T0>(T0 c, int k, char q) where T0 : Exception => c.HResult;

        internal static IOutputStream GetOutputStream<T0>(T0 c, char k, char q) where T0 : StreamSocket => c.OutputStream;

        internal static string FormatToString(ref long c, string k, int q, int s) => c.ToString(k);

        internal static Array GetEnumValues(Type c, int k, int q) => c.GetEnumValues();

        internal static FontWeight SelectBoldWeight(int c, int k) => FontWeights.Bold;

        internal static void SetElementWidth<T0>(T0 c, double k, int q, int s) where T0 : FrameworkElement => c.Width = k;
    }
}
