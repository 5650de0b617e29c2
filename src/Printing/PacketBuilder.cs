/*
 * Collects bytes in order in a growable list so that a packet can be built up piece by piece and
 * then copied out as an array. Every write adds to the end. A number can go in as its decimal text
 * or as one truncated byte, and one builder's contents can be added to another. Reset swaps in a
 * new empty list. Small static helpers pass straight through to socket connect, host name, text
 * block, time span and string calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using Windows.Networking.Proximity;
using Windows.Networking;
using System.Windows.Media;

namespace Custom.RenraNia.Printing
{
    internal sealed class PacketBuilder
    {
        /// <summary>
        /// Backing store for every write. Reset replaces it, and ToByteArray returns a copy, so
        /// arrays already handed out are not changed by later writes or resets.
        /// </summary>
        private List<byte> _buffer;
        private List<byte> buffer
        {
            get { return _buffer; }
            set { _buffer = value; }
        }

        public PacketBuilder()
        {
            this.buffer = new List<byte>();
        }

        public void Reset()
        {
            this.buffer = new List<byte>();
        }

        public byte[] ToByteArray()
        {
            return this.buffer.ToArray();
        }

        public void WriteByte(byte b)
        {
            this.buffer.Add(b);
        }

        public void WriteBytes(byte[] b)
        {
            // A null array writes nothing and does not throw.
            if (b != null)
            {
                for (int i = 0; i < b.Length; i++)
                {
                    this.buffer.Add(b[i]);
                }
            }
        }

        /// <summary>
        /// Writes the digits as text, not as binary: 255 becomes the three bytes of "255". Each
        /// digit is ASCII, so UTF-8 gives one byte per character.
        /// </summary>
        public void WriteNumberText(Int32 b)
        {
            UTF8Encoding encoder = new UTF8Encoding();
            string toAsciiStr = Convert.ToString(b);
            this.WriteBytes(encoder.GetBytes(toAsciiStr));
        }

        /// <summary>
        /// The cast keeps only the low 8 bits: 300 (0x12C) is written as 44 (0x2C), and -1 as 255.
        /// </summary>
        public void WriteLowByte(int b)
        {
            this.WriteByte((byte)b);
        }

        /// <summary>
        /// Copies b's bytes as they are at this moment; later writes to b do not show up here.
        /// </summary>
        public void WriteBuffer(PacketBuilder b)
        {
            this.WriteBytes(b.ToByteArray());
        }

        public int GetLength()
        {
            return this.buffer.Count();
        }

        internal static System.Runtime.CompilerServices.TaskAwaiter GetActionAwaiter<T0>(T0 c, char k, char q) where T0 : Windows.Foundation.IAsyncAction => c.GetAwaiter();

        internal static Windows.Networking.HostName GetPeerHostName<T0>(T0 c, int k, short q) where T0 : Windows.Networking.Proximity.PeerInformation => c.HostName;

        internal static string GetDisplayName<T0>(T0 c, int k, int q) where T0 : Windows.Networking.HostName => c.DisplayName;

        /// <summary>
        /// q is cast to string, so it must be a string or null, or the cast throws.
        /// </summary>
        internal static Windows.Foundation.IAsyncAction ConnectSocketAsync<T0, T1, T2>(T0 c, T1 k, T2 q, int z, char s) where T0 : Windows.Networking.Sockets.StreamSocket where T1 : Windows.Networking.HostName where T2 : class => c.ConnectAsync(k, (string)(object)q);
        
        internal static void SetTextForeground<T0, T1>(T0 c, T1 k, short q, int s) where T0 : System.Windows.Controls.TextBlock where T1 : System.Windows.Media.Brush => c.Foreground = k;

        internal static double GetTotalMilliseconds(ref System.TimeSpan c, int k, char q) => c.TotalMilliseconds;
        
        /// <summary>
        /// c, k and q are all cast to string, so each must be a string or null.
        /// </summary>
        internal static string ReplaceText<T0, T1, T2>(T2 c, T0 k, T1 q, char z, int s) where T0 : class where T1 : class where T2 : class => ((string)(object)c).Replace((string)(object)k, (string)(object)q);
    }
}
