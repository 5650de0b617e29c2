// Stand-in printer: a stand-in for the printer device, answering the library's queries on loopback.
// TCP: answers 29 73 1|255|3 and 16 4 20, keeps and shows other bytes. UDP: answers the discovery reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInPrinter;

public sealed class Printer : IDisposable
{
    private readonly object sync = new();
    private readonly List<byte> received = new();
    private readonly List<TcpClient> clients = new();
    private readonly List<Thread> threads = new();
    private TcpListener listener;
    private Socket udp;
    private int clientNumber;
    private volatile bool running;

    public int ModelCode { get; set; } = 95;
    public string Firmware { get; set; } = "1.00";
    public uint Status { get; set; }   // 4 status bytes, high byte first
    public string DiscoveryReply { get; set; }   // null: no UDP discovery
    public TextWriter Output { get; set; }   // null: show nothing
    public int DiscoveryPort { get; set; } = 15000;
    public int Port { get; private set; }

    public byte[] Received
    {
        get { lock (sync) { return received.ToArray(); } }
    }

    public void ClearReceived()
    {
        lock (sync) { received.Clear(); }
    }

    // Port 0 picks a free port (see Port). UDP only when DiscoveryReply is set.
    public void Start(int port = 0)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        if (DiscoveryReply != null)
        {
            try
            {
                udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                udp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Bind(new IPEndPoint(IPAddress.Loopback, DiscoveryPort));
            }
            catch
            {
                Stop();
                throw;
            }
        }
        running = true;
        Run(AcceptLoop);
        if (udp != null)
        {
            Run(UdpLoop);
        }
    }

    public void Stop()
    {
        running = false;
        Thread[] all;
        lock (sync)
        {
            try { listener?.Stop(); } catch { }
            try { udp?.Close(); } catch { }
            foreach (TcpClient c in clients)
            {
                try { c.Close(); } catch { }
            }
            clients.Clear();
            all = threads.ToArray();
            threads.Clear();
        }
        foreach (Thread t in all)
        {
            if (t != Thread.CurrentThread)
            {
                t.Join(2000);
            }
        }
    }

    public void Dispose()
    {
        Stop();
    }

    private void Run(ThreadStart body)
    {
        Thread t = new(() => { try { body(); } catch { } }) { IsBackground = true };
        t.Start();
        lock (sync) { threads.Add(t); }
    }

    private void AcceptLoop()
    {
        while (running)
        {
            TcpClient client = listener.AcceptTcpClient();
            int n = Interlocked.Increment(ref clientNumber);
            lock (sync) { clients.Add(client); }
            if (!running)
            {
                client.Close();
                return;
            }
            Run(() => ClientLoop(client, n));
        }
    }

    private void ClientLoop(TcpClient client, int n)
    {
        List<byte> pending = new();
        List<byte> data = new();
        Show(n, "connected");
        try
        {
            client.NoDelay = true;
            NetworkStream stream = client.GetStream();
            byte[] buffer = new byte[4096];
            int count;
            while (running && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    Step(buffer[i], pending, data, stream, n);
                }
                Keep(data, n);
            }
        }
        catch
        {
        }
        data.AddRange(pending);
        Keep(data, n);
        lock (sync) { clients.Remove(client); }
        try { client.Close(); } catch { }
        Show(n, "disconnected");
    }

    // Byte-by-byte state machine; pending holds a started 29 73 or 16 4 sequence.
    private void Step(byte b, List<byte> pending, List<byte> data, Stream stream, int n)
    {
        if (pending.Count == 0 && (b == 29 || b == 16))
        {
            pending.Add(b);
        }
        else if (pending.Count == 0)
        {
            data.Add(b);
        }
        else if (pending.Count == 1 && b == (pending[0] == 29 ? 73 : 4))
        {
            pending.Add(b);
        }
        else if (pending.Count == 1)
        {
            data.Add(pending[0]);
            pending.Clear();
            Step(b, pending, data, stream, n);
        }
        else
        {
            // Only 29 73 with 1, 255 or 3, and 16 4 20, get a reply; all other bytes are only kept
            // in Received and shown, where a printer would act on them.
            byte[] reply = Reply(pending[0], b);
            if (reply == null)
            {
                data.AddRange(pending);
                data.Add(b);
            }
            else
            {
                // The data before a query is kept before the reply goes out, so a client that has
                // its reply finds that data in Received.
                Keep(data, n);
                stream.Write(reply, 0, reply.Length);
            }
            pending.Clear();
        }
    }

    private byte[] Reply(byte first, byte last)
    {
        int m = ModelCode;
        uint s = Status;
        if (first == 16)
        {
            return last == 20 ? new byte[] { 16, 15, (byte)(s >> 24), (byte)(s >> 16), (byte)(s >> 8), (byte)s } : null;
        }
        switch (last)
        {
            case 1: return new[] { (byte)(m > 254 ? 255 : m) };
            case 255: return new[] { (byte)(m >> 8), (byte)m };
            case 3: return Encoding.Latin1.GetBytes(Firmware ?? "");
            default: return null;
        }
    }

    private void Keep(List<byte> data, int n)
    {
        if (data.Count > 0)
        {
            lock (sync) { received.AddRange(data); }
            Show(n, Describe(data));
            data.Clear();
        }
    }

    private void UdpLoop()
    {
        byte[] buffer = new byte[2048];
        while (running)
        {
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            int count = udp.ReceiveFrom(buffer, ref from);
            udp.SendTo(Encoding.UTF8.GetBytes(DiscoveryReply ?? ""), from);
            Show(0, from + ": " + Describe(new ArraySegment<byte>(buffer, 0, count)) + " (replied)");
        }
    }

    // Printable ASCII as text, runs of other bytes as hex in angle brackets: ab<1B 2A>cd
    public static string Describe(IEnumerable<byte> bytes)
    {
        StringBuilder sb = new();
        bool hex = false;
        foreach (byte b in bytes)
        {
            bool text = b >= 32 && b <= 126;
            sb.Append(text ? (hex ? ">" : "") : (hex ? " " : "<"));
            sb.Append(text ? ((char)b).ToString() : b.ToString("X2"));
            hex = !text;
        }
        return sb.Append(hex ? ">" : "").ToString();
    }

    private void Show(int n, string line)
    {
        try
        {
            lock (sync) { Output?.WriteLine((n > 0 ? "[client " + n + "] " : "[udp] ") + line); }
        }
        catch
        {
            // a closed writer only loses the display
        }
    }
}
