// Stands in for the Windows Phone platform: Windows.Storage.Streams buffers, readers, writers
// and stream interfaces.
using System;
using System.IO;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public enum InputStreamOptions
    {
        None,
        Partial,
        ReadAhead
    }

    public interface IBuffer
    {
        uint Length { get; set; }
    }

    public interface IInputStream : IDisposable
    {
        IAsyncOperationWithProgress<IBuffer, uint> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
    }

    public interface IOutputStream : IDisposable
    {
        IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer);
    }

    /// <summary>
    /// A backing array of the capacity's size; Length counts the bytes in use.
    /// </summary>
    public class Buffer : IBuffer
    {
        internal readonly byte[] Data;

        public Buffer(uint capacity)
        {
            this.Data = new byte[capacity];
        }

        internal Buffer(byte[] data)
        {
            this.Data = data;
            this.Length = (uint)data.Length;
        }

        public uint Length { get; set; }

        internal static byte[] ToArray(IBuffer buffer) => ((Buffer)buffer).Data.AsSpan(0, (int)buffer.Length).ToArray();
    }

    public class DataWriter : IDisposable
    {
        private MemoryStream data = new MemoryStream();

        public void WriteBytes(byte[] value)
        {
            this.data.Write(value, 0, value.Length);
        }

        public IBuffer DetachBuffer()
        {
            Buffer buffer = new Buffer(this.data.ToArray());
            this.data = new MemoryStream();
            return buffer;
        }

        public void Dispose()
        {
        }
    }

    public class DataReader : IDisposable
    {
        private readonly byte[] data;
        private readonly int length;
        private int position;

        internal DataReader(byte[] data, int length)
        {
            this.data = data;
            this.length = length;
        }

        public uint UnconsumedBufferLength => (uint)(this.length - this.position);

        /// <summary>
        /// Any IBuffer other than this stub's Buffer fails the cast here. The platform reads from
        /// any buffer.
        /// </summary>
        public static DataReader FromBuffer(IBuffer buffer) => new DataReader(((Buffer)buffer).Data, (int)buffer.Length);

        public byte ReadByte()
        {
            if (this.position >= this.length)
            {
                throw new InvalidOperationException("No unconsumed bytes are left in the buffer.");
            }
            return this.data[this.position++];
        }

        public IBuffer DetachBuffer() => new Buffer(this.data.AsSpan(0, this.length).ToArray());

        public void Dispose()
        {
        }
    }
}
