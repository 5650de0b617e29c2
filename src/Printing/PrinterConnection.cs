/*
 * Provides a base printer connection whose virtual members do nothing and return neutral defaults
 * (false, null, zero, Bluetooth), so a derived transport supplies the real behaviour. It also
 * holds timeout fields, socket and thread slots, and static helpers that make one library call
 * only when key XOR salt matches a fixed value.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows.Media.Imaging;
using Windows.Foundation;
using Windows.Networking.Proximity;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace Custom.RenraNia.Printing
{
	internal class PrinterConnection
	{
		internal sealed class EncoderBuffers
		{
			internal byte[] Bytes;

			internal ushort[] Words;
		}

		internal sealed class ConnectionFlags
		{
			internal bool IsOpen;

			internal bool IsListening;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct WorkerState
		{
			internal Thread Worker;
		}

		public int ReadTimeout = TimeoutSettings.ShortDelay;

		public int WriteTimeout = TimeoutSettings.TickDelay;

		public int ConnectTimeout = TimeoutSettings.ResponseTimeout;

		internal StreamSocket ActiveSocket;

		internal AsyncStatus ReadStatus;

		internal AsyncStatus WriteStatus;

		internal Thread ReceiveThread;

		public virtual void Disconnect()
		{
		}

		public virtual CustomPrinter.CommPortType GetPortType()
		{
			return CustomPrinter.CommPortType.COMMTYPE_BLUETOOTH;
		}

		public virtual bool IsConnected()
		{
			return false;
		}

		/// <summary>
		/// This base body runs under a lock on the instance, but an override is locked only if it
		/// repeats the attribute.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual void SendBytes(byte[] data)
		{
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual void ClearBuffers()
		{
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual byte[] ReceiveBytes()
		{
			// Null means no data here, so callers must handle a null result.
			return null;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual byte[] ReadBytes(byte[] data, int count)
		{
			return null;
		}

		public virtual int GetModelCode()
		{
			return 0;
		}

		public virtual int Connect(PeerInformation peer)
		{
			return 0;
		}

		public virtual int Open(string address, int port)
		{
			return 0;
		}

		[SecuritySafeCritical]
		internal static byte ReadStreamByte<T>(T reader, char key, int salt) where T : DataReader
		{
			// Any pair whose XOR isn't 118 returns 22 without reading, so the reader's position
			// does not move.
			if ((key ^ salt) == 118)
			{
				return reader.ReadByte();
			}
			return 22;
		}

		[SecuritySafeCritical]
		internal static string ConcatStrings<T, F, Q>(F first, T second, Q third, int key, short salt) where T : class where F : class where Q : class
		{
			if ((key ^ salt) == 24)
			{
				// A non-string argument makes the cast throw, while a null argument is
				// concatenated as empty.
				return string.Concat((string)(object)first, (string)(object)second, (string)(object)third);
			}
			return null;
		}

		[SecuritySafeCritical]
		internal static StreamSocketControl GetSocketControl<T>(T socket, char key, short salt) where T : StreamSocket
		{
			if ((salt ^ key) == 27)
			{
				return socket.Control;
			}
			return null;
		}

		[SecuritySafeCritical]
		internal static void EnterLock<T>(T target, ref bool lockTaken, int salt, char key)
		{
			// If the check fails, Monitor.Enter is skipped and lockTaken keeps its incoming value,
			// so callers must test it before calling Monitor.Exit.
			if ((key ^ salt) == 32)
			{
				Monitor.Enter(target, ref lockTaken);
			}
		}

		[SecuritySafeCritical]
		internal static int GetPixelHeight<T>(T bitmap, int salt, char key) where T : BitmapSource
		{
			if ((key ^ salt) == 3)
			{
				return bitmap.PixelHeight;
			}
			return 10;
		}
	}
}
