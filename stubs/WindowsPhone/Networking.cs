// Stands in for the Windows Phone platform: Windows.Networking host names, TCP and UDP sockets
// (on this machine's sockets) and the Bluetooth peer finder (peers listed in BLUETOOTH_PEERS).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Networking
{
    public class HostName
    {
        public HostName(string hostName)
        {
            this.DisplayName = hostName;
        }

        public string DisplayName { get; }

        /// <summary>
        /// A name of the form host:port (a Bluetooth peer) gives the port when the service is not
        /// a number. A host that is not an IP address goes to STANDIN_NETWORK_HOST (127.0.0.1).
        /// </summary>
        internal static IPEndPoint Resolve(HostName hostName, string serviceName)
        {
            string host = hostName.DisplayName;
            int colon = host.LastIndexOf(':');
            int port;
            if (colon > 0 && colon == host.IndexOf(':') && int.TryParse(host.Substring(colon + 1), out port))
            {
                host = host.Substring(0, colon);
            }
            else
            {
                port = -1;
            }
            if (int.TryParse(serviceName, out int service))
            {
                port = service;
            }
            if (!IPAddress.TryParse(host, out IPAddress address))
            {
                host = Environment.GetEnvironmentVariable("STANDIN_NETWORK_HOST");
                host = string.IsNullOrEmpty(host) ? "127.0.0.1" : host;
                if (!IPAddress.TryParse(host, out address))
                {
                    address = Dns.GetHostAddresses(host, AddressFamily.InterNetwork)[0];
                }
            }
            return new IPEndPoint(address, port);
        }
    }
}

namespace Windows.Networking.Sockets
{
    public class StreamSocketControl
    {
        public bool KeepAlive { get; set; }

        public bool NoDelay { get; set; } = true;

        /// <summary>
        /// This value is stored but never applied to the socket in ConnectAsync. On the platform it
        /// sets the size of the send buffer.
        /// </summary>
        public uint OutboundBufferSizeInBytes { get; set; }
    }

    public class StreamSocket : IDisposable
    {
        private Socket socket;
        private volatile bool disposed;

        public StreamSocket()
        {
            this.InputStream = new SocketStream(this.GetSocket, null);
            this.OutputStream = new SocketStream(this.GetSocket, null);
        }

        public StreamSocketControl Control { get; } = new StreamSocketControl();

        public IInputStream InputStream { get; }

        public IOutputStream OutputStream { get; }

        public IAsyncAction ConnectAsync(HostName remoteHostName, string remoteServiceName)
        {
            return new TaskOperation<bool>(() =>
            {
                IPEndPoint endPoint = HostName.Resolve(remoteHostName, remoteServiceName);
                Socket s = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                s.NoDelay = this.Control.NoDelay;
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, this.Control.KeepAlive);
                this.socket = s;
                if (this.disposed)
                {
                    s.Dispose();
                }
                s.Connect(endPoint);
                return true;
            });
        }

        public void Dispose()
        {
            this.disposed = true;
            Socket s = this.socket;
            if (s != null)
            {
                // Shutting down first closes the connection gracefully and ends a pending read.
                try
                {
                    s.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                s.Dispose();
            }
        }

        private Socket GetSocket() => this.disposed ? null : this.socket;
    }

    public class DatagramSocket : IDisposable
    {
        private Socket socket;
        private volatile bool disposed;

        public event TypedEventHandler<DatagramSocket, DatagramSocketMessageReceivedEventArgs> MessageReceived;

        public IAsyncAction BindServiceNameAsync(string localServiceName)
        {
            return new TaskOperation<bool>(() =>
            {
                int.TryParse(localServiceName, out int port);
                this.Bind(port);
                return true;
            }, true);
        }

        public IAsyncOperation<IOutputStream> GetOutputStreamAsync(HostName remoteHostName, string remoteServiceName)
        {
            return new TaskOperation<IOutputStream>(() =>
            {
                IPEndPoint target = HostName.Resolve(remoteHostName, remoteServiceName);
                if (this.socket == null)
                {
                    this.Bind(0);
                }
                return (IOutputStream)new SocketStream(this.GetSocket, target);
            }, true);
        }

        public void Dispose()
        {
            this.disposed = true;
            this.socket?.Dispose();
        }

        private Socket GetSocket() => this.disposed ? null : this.socket;

        private void Bind(int port)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            s.Bind(new IPEndPoint(IPAddress.Any, port));
            this.socket = s;
            if (this.disposed)
            {
                s.Dispose();
            }
            new Thread(() => this.ReceiveLoop(s)) { IsBackground = true }.Start();
        }

        private void ReceiveLoop(Socket s)
        {
            byte[] data = new byte[65536];
            while (true)
            {
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = s.ReceiveFrom(data, ref sender);
                }
                catch (Exception)
                {
                    return;
                }
                // An exception left on this thread would end the process.
                try
                {
                    this.MessageReceived?.Invoke(this, new DatagramSocketMessageReceivedEventArgs(data.AsSpan(0, length).ToArray(), ((IPEndPoint)sender).Address));
                }
                catch (Exception)
                {
                }
            }
        }
    }

    public class DatagramSocketMessageReceivedEventArgs
    {
        private readonly byte[] data;

        internal DatagramSocketMessageReceivedEventArgs(byte[] data, IPAddress sender)
        {
            this.data = data;
            this.RemoteAddress = new HostName(sender.ToString());
        }

        public HostName RemoteAddress { get; }

        public DataReader GetDataReader() => new DataReader(this.data, this.data.Length);
    }

    /// <summary>
    /// A socket's input or output stream: with a target end point each write goes there as one
    /// datagram, without one it reads and writes the connected TCP socket.
    /// </summary>
    internal sealed class SocketStream : IInputStream, IOutputStream
    {
        private readonly Func<Socket> socket;
        private readonly EndPoint target;
        private volatile bool disposed;

        internal SocketStream(Func<Socket> socket, EndPoint target)
        {
            this.socket = socket;
            this.target = target;
        }

        public IAsyncOperationWithProgress<IBuffer, uint> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            return new TaskOperation<IBuffer>(() =>
            {
                // Only this stub's Buffer works here, and any other IBuffer fails the cast. The
                // platform reads into any IBuffer.
                byte[] data = ((Windows.Storage.Streams.Buffer)buffer).Data;
                int wanted = (int)Math.Min(count, (uint)data.Length);
                int total = 0;
                int read;
                do
                {
                    read = this.Open().Receive(data, total, wanted - total, SocketFlags.None);
                    total += read;
                }
                while (read > 0 && options != InputStreamOptions.Partial && total < wanted);
                // A read that ended because the socket was closed here completes with Error.
                this.Open();
                buffer.Length = (uint)total;
                return buffer;
            });
        }

        public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer)
        {
            byte[] data = Windows.Storage.Streams.Buffer.ToArray(buffer);
            return new TaskOperation<uint>(() =>
            {
                int sent = 0;
                while (sent < data.Length)
                {
                    sent += this.target != null ? this.Open().SendTo(data, sent, data.Length - sent, SocketFlags.None, this.target) : this.Open().Send(data, sent, data.Length - sent, SocketFlags.None);
                }
                return (uint)sent;
            }, this.target != null);
        }

        public void Dispose()
        {
            this.disposed = true;
        }

        private Socket Open() => (this.disposed ? null : this.socket()) ?? throw new ObjectDisposedException("The socket is closed.");
    }
}

namespace Windows.Networking.Proximity
{
    public class PeerInformation
    {
        public PeerInformation(string displayName, HostName hostName)
        {
            this.DisplayName = displayName;
            this.HostName = hostName;
        }

        public string DisplayName { get; }

        public HostName HostName { get; }
    }

    /// <summary>
    /// The phone's Bluetooth radio is not rebuilt: the paired peers are read from BLUETOOTH_PEERS,
    /// name=host:port entries joined by ';'.
    /// </summary>
    public static class PeerFinder
    {
        /// <summary>
        /// Nothing here reads these entries, so FindAllPeersAsync always lists the BLUETOOTH_PEERS
        /// entries. On the platform, these entries choose which peers are found, such as paired
        /// Bluetooth devices.
        /// </summary>
        public static IDictionary<string, string> AlternateIdentities { get; } = new ConcurrentDictionary<string, string>();

        public static IAsyncOperation<IReadOnlyList<PeerInformation>> FindAllPeersAsync()
        {
            return new TaskOperation<IReadOnlyList<PeerInformation>>(() =>
            {
                List<PeerInformation> peers = new List<PeerInformation>();
                string setting = Environment.GetEnvironmentVariable("BLUETOOTH_PEERS") ?? string.Empty;
                foreach (string entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    string[] parts = entry.Split('=', 2, StringSplitOptions.TrimEntries);
                    // An entry with no '=' gives one part, so that text serves as both the display
                    // name and the host name.
                    peers.Add(new PeerInformation(parts[0], new HostName(parts[parts.Length - 1])));
                }
                return (IReadOnlyList<PeerInformation>)peers;
            }, true);
        }
    }
}
