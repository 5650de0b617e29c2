using System;
using System.Security;
using System.Threading;
using Windows.Storage.Streams;

namespace Custom.RenraNia.Printing
{
    internal sealed class BufferUtilities
    {
        /// <summary>
        /// Преобразует массив байт в целое длинное.
        /// </summary>
        public static long ToInt64BigEndian(byte[] bytes)
        {
			checked
			{
				// The bytes are read big-endian: {1, 2} gives (1 << 8) | 2 = 258. An empty array
				// gives 0. Beyond 8 bytes the high bytes are shifted out, because checked does not
				// cover shifts.
				long num = 0L;
				int i = 0;
				while (i < bytes.Length)
				{
					num <<= 8;
					num |= (long)bytes[i];
					i++;
				}
				return num;
			}
        }
        /// <summary>
        /// Преобразует массив байт в поток, предлагаемый к использованию в Phone WP8 API.
        /// </summary>
        public static IBuffer ToBuffer(byte[] src)
        {
            // DetachBuffer hands the data to the caller, so disposing the writer does not release
            // the returned buffer.
            using (DataWriter writer = new DataWriter())
            {
                writer.WriteBytes(src);
                return writer.DetachBuffer();
            }
        }
        /// <summary>
        /// Преобразует поток, предлагаемый в Phone WP8 API, в массив байт.
        /// </summary>
        public static byte[] CopyToBytes(IBuffer buffer, Windows.Storage.Streams.Buffer source)
        {
            // The length comes from buffer, but the bytes are read from source. source must hold
            // at least buffer.Length bytes, or ReadByte throws. A zero-length buffer gives an
            // empty array.
            byte[] dest = new byte[buffer.Length];
			using (DataReader reader = DataReader.FromBuffer(source))
			{
				int i = 0;
				while (i < buffer.Length)
				{
					dest[i] = reader.ReadByte();
					i++;
				}
			}
			return dest;
        }
        /// <summary>
        /// Запускает или прерывает поток в зависимости от переданного кода.
        /// </summary>
        [SecuritySafeCritical]
        internal static void ControlThread(Thread thread, int code, short key)
		{
			// The thread is started when key XOR code equals 126 and aborted when it equals 127.
			// Any other result does nothing.
			switch ((key ^ code) - 126)
			{
			case 0:
				thread.Start();
				break;
			case 1:
				thread.Abort();
				break;
			}
		}

        internal sealed class StateHolder
        {
            internal SyncByteBuffer Store;
        }
	}
}
