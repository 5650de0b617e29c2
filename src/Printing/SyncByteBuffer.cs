/*
 * Thread-safe byte queue: callers append arrays, and a reader takes everything gathered so far in
 * one call, which empties the buffer. Each access locks on the list object, so appends, clears and
 * extractions from different threads do not interleave. Static helpers pass through to substring,
 * assembly lookup, monitor exit and DataWriter buffer detach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Windows.Storage;
using Windows.Storage.Streams;
using System.Windows;
using System.Windows.Controls;
using Windows.Networking.Sockets;
using Windows.Networking.Proximity;
using Windows.Networking;
using Windows.Foundation;

namespace Custom.RenraNia.Printing
{
    internal sealed class SyncByteBuffer
    {
        /// <summary>
        /// Also the lock object. Only the constructor assigns it, so every caller locks the same
        /// instance.
        /// </summary>
        private List<byte> _buffer;
        private List<byte> buffer
        {
            get { return this._buffer; }
            set { this._buffer = value; }
        }

        public SyncByteBuffer()
        {
            this.buffer = new List<byte>();
            this.Clear();
        }

        public void Clear()
        {
            lock (this.buffer)
            {
                this.buffer.Clear();
            }
        }

        public byte[] ExtractBytes()
        {
            // Stays null when nothing is buffered, so callers get null instead of an empty array
            // and must check for it.
            byte[] b = null;
            lock (this.buffer)
            {
                if (this.buffer.Count() > 0)
                {
                    // Copy and clear happen under one lock, so bytes appended concurrently land in
                    // this result or the next one and are never lost.
                    b = this.buffer.ToArray();
                    this.buffer.Clear();
                }
            }

            return b;
        }

        public void AppendBytes(byte[] b)
        {
            if (b == null)
            {
                return;
            }
            lock (this.buffer)
            {
                this.buffer.AddRange(b);
            }
        }

        internal static string GetSubstring<T0>(T0 c, int k, int q, int s, int z) where T0 : class => ((string)(object)c).Substring(k, q);

        internal static System.Reflection.Assembly GetExecutingAssembly(short c, short k) => System.Reflection.Assembly.GetExecutingAssembly();

        /// <summary>
        /// Releases the monitor on c, so the calling thread must already hold it or Exit throws.
        /// </summary>
        internal static void ExitMonitor<T0>(T0 c, char k, char q) => System.Threading.Monitor.Exit(c);
        
        internal static Windows.Storage.Streams.IBuffer DetachWriterBuffer<T0>(T0 c, int k, int q) where T0 : Windows.Storage.Streams.DataWriter => c.DetachBuffer();
    }
}
