/*
 * Connects to a printer over TCP to exchange raw bytes, and finds printers by sending a UDP
 * request and collecting the replies. Open closes any earlier sockets, connects through
 * ConnectSocket under a polled timeout, starts ReceiveLoop on a background thread and then asks
 * for the model code. ReceiveLoop keeps appending each chunk from ReadChunk to the receiveState
 * store, while WaitForData, ReadBytes and GetModelCode take bytes out of that store by polling it.
 * Writes go through WriteRange, which waits on writeStatus set by a completion callback. Discovery
 * uses static state that every instance shares: one datagram socket and one list of replying
 * addresses.
 */
namespace Custom.RenraNia.Printing {
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using static CustomPrinter;
    using Windows.Foundation;
    using Windows.Networking;
    using Windows.Networking.Sockets;
    using Windows.Storage.Streams;

    internal sealed class WifiPrinterConnection : PrinterConnection {
        /// <summary>
        /// Set to Started before each write and overwritten by OnWriteCompleted from the completion
        /// callback; WriteRange polls it to learn when the write has ended.
        /// </summary>
        private AsyncStatus writeStatus;
        /// <summary>
        /// Holds the byte store that ReceiveLoop fills and WaitForData drains; ClearBuffers empties
        /// it so that a reply is not mixed with bytes received earlier.
        /// </summary>
        private BufferUtilities.StateHolder receiveState;
        /// <summary>
        /// Static, so every instance shares it; DiscoverPrinters resets it before each search and
        /// OnMessageReceived appends the sender address of each matching reply.
        /// </summary>
        private static LockedStringList discoveredPrinters = new LockedStringList();
        /// <summary>
        /// Only one discovery socket exists at a time; SendDiscoveryRequest disposes the previous
        /// one before creating a new one.
        /// </summary>
        private static DatagramSocket discoverySocket = null;

        /// <summary>
        /// The store is created here so that ClearBuffers and ReceiveLoop can use it before any
        /// connection is opened.
        /// </summary>
        public WifiPrinterConnection() {
            receiveState = new BufferUtilities.StateHolder();
            receiveState.Store = new SyncByteBuffer();
        }

        /// <summary>
        /// Stops the receive thread and releases the socket if the object is collected without
        /// Disconnect having been called.
        /// </summary>
        ~WifiPrinterConnection() {
            this.CloseSockets();
        }

        /// <summary>
        /// Errors from the try body are logged under a different event text and are not rethrown to
        /// the caller.
        /// </summary>
        public override void Disconnect() {
            try {
                this.CloseSockets();
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(5, 1599335016, 8L));
            } catch (Exception) {
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(7, 1599335006, 13L));
            }
        }

        public override CustomPrinter.CommPortType GetPortType() {
            return CommPortType.COMMTYPE_WIFI;
        }

        /// <summary>
        /// Reports only whether a socket object exists, not whether the printer is still reachable;
        /// ConnectSocket and CloseSockets set it to null on a failed connect and on close.
        /// </summary>
        public override bool IsConnected() {
            if (ActiveSocket != null) {
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void SendBytes(byte[] data) {
            this.Write(data);
        }

        public override void ClearBuffers() {
            receiveState.Store.Clear();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override byte[] ReceiveBytes() {
            return this.WaitForData();
        }

        /// <summary>
        /// Pending bytes are cleared first so that the reply read afterwards belongs to this
        /// request; the write and the read run under one lock, so no other synchronized call on
        /// this instance can run between them.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override byte[] ReadBytes(byte[] data, int count) {
            this.ClearBuffers();
            this.Write(data);
            return this.ReadBytes(count);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override int GetModelCode() {
            byte[] response;
            if (ActiveSocket == null) {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED);
            }
            try {
                // The self-test command is written before the store is cleared, so bytes received
                // up to the clear are discarded before the model query is sent.
                this.Write(ByteCommands.SelfTest);
                this.ClearBuffers();
                this.Write(ByteCommands.ModelQuery);
                response = this.WaitForData();
            } catch (Exception) {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR);
            }
            if (response == null || response.Length != 1) {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR);
            }
            // A single reply byte other than 255 is the model code itself; 255 means the code does
            // not fit in one byte, so a second query is made for a two-byte value.
            if (response[0] != 255) {
                return response[0];
            }
            try {
                this.ClearBuffers();
                this.Write(ByteCommands.LongModelQuery);
                response = this.WaitForData();
            } catch (Exception) {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR);
            }
            if (response != null && response.Length == 2) {
                // The first byte is the high byte: replies 0x01 and 0x2C give 0x012C, that is 300.
                return response[1] | response[0] << 8;
            }
            throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR);
        }

        /// <summary>
        /// Binds the new socket to local port 15001 so that replies arrive there, then sends the
        /// encoded request to port 15000 of a fixed host name. OnMessageReceived handles the
        /// replies for as long as this socket is not replaced.
        /// </summary>
        private static async Task SendDiscoveryRequest(byte[] data) {
            if (discoverySocket != null) {
                discoverySocket.Dispose();
                discoverySocket = null;
            }
            discoverySocket = new DatagramSocket();
            discoverySocket.MessageReceived += OnMessageReceived;
            int localPort = 15001;
            await discoverySocket.BindServiceNameAsync(localPort.ToString());
            int remotePort = 15000;
            IOutputStream outputStream = await discoverySocket.GetOutputStreamAsync(new HostName(LockedStringList.ResolveString(0, 1599335039, 9L)), remotePort.ToString());
            IBuffer buffer = BufferUtilities.ToBuffer(data);
            await outputStream.WriteAsync(buffer);
        }

        /// <summary>
        /// Runs once for each received datagram: it copies the payload into a byte array, decodes
        /// it as text and records the sender address only when the text contains both expected
        /// markers; any other reply is ignored.
        /// </summary>
        private static void OnMessageReceived(DatagramSocket sender, DatagramSocketMessageReceivedEventArgs args) {
            DataReader reader = args.GetDataReader();
            uint length = args.GetDataReader().UnconsumedBufferLength;
            byte[] data = new byte[length];
            for (var i = 0; i < length; i++) {
                data[i] = reader.ReadByte();
            }
            DeepSeaObfuscator.ObfuscationAttribute.GetBufferFromReader(reader, 688, 720);
            reader.Dispose();
            string message = ApiHelpers.GetEncoding(173, '\u008B').GetString(data, 0, (int) length);
            if (!message.Contains(LockedStringList.ResolveString(7, 1599335139, 11L))) {
                return;
            }
            if (!message.Contains(ApiHelpers.DecodeString(903870205, 3, 24))) {
                return;
            }
            discoveredPrinters.Append(args.RemoteAddress.DisplayName);
        }

        /// <summary>
        /// Returns the addresses collected during the wait; with a timeout of zero or less the loop
        /// does not run, and the list is taken right after the request task is queued.
        /// </summary>
        public static string[] DiscoverPrinters(int timeout) {
            EncodedTextHolder holder = new EncodedTextHolder();
            // Cleared before sending so that results from an earlier search are not returned
            // again.
            discoveredPrinters.Reset();
            holder.text = LockedStringList.ResolveString(3, 1599335134, 4L);
            holder.encoding = new UTF8Encoding();
            // The broadcast is started on a pool thread and not awaited, so send errors, such as a
            // local port already in use, are kept in its task and not seen here.
            Task.Run(new Action(holder.SendEncodedText));
            DateTime start;
            DateTime now = start = DateTime.Now;
            now = DateTime.Now;
            TimeSpan elapsed = now - start;
            // The caller is always blocked for the full timeout, in PollInterval steps, while
            // replies are collected in the background.
            while (elapsed.TotalMilliseconds < timeout) {
                try {
                    Thread.Sleep(TimeoutSettings.PollInterval);
                } catch (Exception) {
                }
                now = DateTime.Now;
                elapsed = now - start;
            }
            return discoveredPrinters.TakeAll();
        }

        /// <summary>
        /// The address and port are passed to ConnectSocket, which uses them as a host name and a
        /// service name string.
        /// </summary>
        public override int Open(string address, int port) {
            int status;
            try {
                // Closing first lets Open be called again on the same instance without leaving the
                // previous socket or receive thread in place.
                this.CloseSockets();
                ConnectSocket(address, port);
                if (ActiveSocket == null) {
                    throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033972, 3L, 4, null));
                }
                // The receive thread must be running before GetModelCode, because that method
                // depends on replies gathered by ReceiveLoop.
                ReceiveThread = new Thread(new ThreadStart(ReceiveLoop)) { IsBackground = true };
                ReceiveThread.Start();
                // The status returned by Open is the model code from GetModelCode. Any failure,
                // including a timeout, surfaces as a not-connected error.
                status = this.GetModelCode();
            } catch (Exception) {
                // This also stops the receive thread started above, so a failed Open leaves no
                // receive thread running.
                this.CloseSockets();
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033973, 12L, 5, null));
            }
            return status;
        }

        private void ConnectSocket(string address, int port) {
            HostName host = null;
            IAsyncAction connectAction = null;
            try {
                ActiveSocket = new StreamSocket();
                // Keep-alive is enabled, Nagle batching is left on, and the outbound buffer is
                // limited to 256 bytes.
                ActiveSocket.Control.KeepAlive = true;
                ActiveSocket.Control.NoDelay = false;
                ActiveSocket.Control.OutboundBufferSizeInBytes = 256;
                host = new HostName(address);
                // ConnectAsync is started but not awaited; the loop below polls its Status every
                // PollInterval milliseconds.
                connectAction = ActiveSocket.ConnectAsync(host, port.ToString());
            } catch (Exception) {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033971, 3L, 3, null));
            }
            AsyncStatus status;
            DateTime start = DateTime.Now;
            while (true) {
                status = connectAction.Status;
                // Error and Canceled also end the loop; the check after the loop turns them into a
                // not-connected error.
                if (status == AsyncStatus.Completed || status == AsyncStatus.Error || status == AsyncStatus.Canceled) {
                    try {
                        connectAction.Close();
                    } catch (Exception) {
                    }
                    break;
                }
                DateTime now = DateTime.Now;
                TimeSpan elapsed = now - start;
                // The connect attempt is bounded by ConnectTimeout. On timeout the status stays
                // Started, so the check below treats it as a failure.
                if (elapsed.TotalMilliseconds >= this.ConnectTimeout) {
                    try {
                        connectAction.Close();
                    } catch (Exception) {
                    }
                    break;
                }
                try {
                    Thread.Sleep(TimeoutSettings.PollInterval);
                } catch (Exception) {
                }
            }
            if (status != AsyncStatus.Completed) {
                // The socket is released and nulled so that IsConnected reports false after a
                // failed connect.
                ActiveSocket.Dispose();
                ActiveSocket = null;
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033975, 3L, 7, null));
            }
        }

        /// <summary>
        /// Can be called when nothing is open, because both steps check for null and every
        /// exception is swallowed, so it returns true in every case.
        /// </summary>
        public bool CloseSockets() {
            try {
                if (ReceiveThread != null) {
                    BufferUtilities.ControlThread(ReceiveThread, 553, 598);
                    ReceiveThread = null;
                }
            } catch (Exception) {
                // Where a thread cannot be aborted, ReceiveLoop ends once it is no longer the
                // receive thread.
                ReceiveThread = null;
            }
            if (ActiveSocket != null) {
                try {
                    // The input and output streams are disposed before the socket itself.
                    ActiveSocket.InputStream.Dispose();
                    ActiveSocket.OutputStream.Dispose();
                    ActiveSocket.Dispose();
                    ActiveSocket = null;
                } catch (Exception) {
                }
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void Write(byte[] data) {
            this.WriteRange(data, 0, data.Length);
        }

        private void WriteRange(byte[] data, int offset, int count) {
            // Copies the requested range into its own array, so the buffer handed to the socket
            // holds exactly count bytes; an offset plus count that runs past the end of data
            // throws here.
            byte[] chunk = new byte[count];
            for (var i = 0; i < count; i++) {
                chunk[i] = data[i + offset];
            }
            IAsyncOperationWithProgress<uint, uint> writeOperation = null;
            try {
                // Reset before the write starts, so that a status left over from the previous
                // write cannot end this wait at once.
                this.writeStatus = AsyncStatus.Started;
                IBuffer buffer = BufferUtilities.ToBuffer(chunk);
                writeOperation = ActiveSocket.OutputStream.WriteAsync(buffer);
                writeOperation.Completed = OnWriteCompleted;
            } catch (Exception) {
                // If the write could not be started, writeStatus stays Started, so the loop below
                // runs until WriteTimeout and then throws.
                writeOperation?.Close();
            }
            AsyncStatus status;
            DateTime start = DateTime.Now;
            while (true) {
                status = this.writeStatus;
                if (status == AsyncStatus.Completed || status == AsyncStatus.Error || status == AsyncStatus.Canceled) {
                    try {
                        writeOperation.Close();
                    } catch (Exception) {
                    }
                    break;
                }
                DateTime now = DateTime.Now;
                TimeSpan elapsed = now - start;
                // The write is bounded by WriteTimeout. Anything other than Completed within that
                // time throws a communication error.
                if (elapsed.TotalMilliseconds >= this.WriteTimeout) {
                    try {
                        writeOperation.Close();
                    } catch (Exception) {
                    }
                    break;
                }
                try {
                    Thread.Sleep(TimeoutSettings.PollInterval);
                } catch (Exception) {
                }
            }
            if (status == AsyncStatus.Completed) {
                return;
            }
            throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR);
        }

        private void ReceiveLoop() {
            // The loop condition is the stop signal: once ReceiveThread holds another thread or
            // null, the current thread leaves after its pending ReadChunk returns.
            while (ReceiveThread == Thread.CurrentThread) {
                try {
                    // Read failures and null chunks are swallowed here so the loop keeps running
                    // until CloseSockets drops this thread.
                    receiveState.Store.AppendBytes(ReadChunk());
                } catch (Exception) {
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private byte[] WaitForData() {
            DateTime start = DateTime.Now;
            while (true) {
                // ExtractBytes returns null while nothing is stored; a non-null result is returned
                // as it is, so callers such as ReadBytes may need several calls to gather a full
                // reply.
                byte[] data = receiveState.Store.ExtractBytes();
                if (data != null) {
                    return data;
                }
                DateTime now = DateTime.Now;
                TimeSpan elapsed = now - start;
                // The wait is bounded by ReadTimeout and returns null when nothing arrives,
                // with the store polled every PollInterval milliseconds.
                if (elapsed.TotalMilliseconds >= this.ReadTimeout) {
                    return null;
                }
                try {
                    Thread.Sleep(TimeoutSettings.PollInterval);
                } catch (Exception) {
                }
            }
        }

        private byte[] ReadChunk() {
            // A new state object for each read ties each completion callback to its own buffer and
            // result.
            ReadBufferState state = new ReadBufferState();
            state.owner = this;
            state.result = null;
            state.readBuffer = null;
            int size = 256;
            IAsyncOperationWithProgress<IBuffer, uint> readOperation = null;
            state.buffer = new Windows.Storage.Streams.Buffer((uint) size);
            try {
                ReadStatus = AsyncStatus.Started;
                // Partial lets the read complete with fewer than 256 bytes as soon as any data has
                // arrived.
                readOperation = ActiveSocket.InputStream.ReadAsync(state.buffer, (uint) size, InputStreamOptions.Partial);
                readOperation.Completed = state.OnReadCompleted;
            } catch (Exception) {
                ReadStatus = AsyncStatus.Error;
            }
            // This has no timeout. It returns only when OnReadCompleted, or a read that could not
            // start, moves ReadStatus off Started, so it blocks the receive thread until the read
            // finishes or fails.
            while (ReadStatus == AsyncStatus.Started) {
                try {
                    Thread.Sleep(TimeoutSettings.PollInterval);
                } catch (Exception) {
                }
            }
            return state.result;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public byte[] ReadBytes(int count) {
            List<byte> received = new List<byte>();
            while (true) {
                try {
                    byte[] chunk = this.WaitForData();
                    received.AddRange(chunk);
                } catch (Exception) {
                    return null;
                }
                if (received.Count >= count) {
                    return received.ToArray();
                }
            }
        }

        /// <summary>
        /// Runs on the completion thread; writeStatus is the only link between this callback and
        /// the polling loop in WriteRange.
        /// </summary>
        private void OnWriteCompleted(IAsyncOperationWithProgress<uint, uint> operation, AsyncStatus status) {
            this.writeStatus = status;
        }

        /// <summary>
        /// Carries the request text and its encoding into the pool thread that DiscoverPrinters
        /// starts.
        /// </summary>
        private sealed class EncodedTextHolder {
            public string text;
            public Encoding encoding;

            public void SendEncodedText() {
                _ = WifiPrinterConnection.SendDiscoveryRequest(encoding.GetBytes(text));
            }
        }

        /// <summary>
        /// Per-read state passed from ReadChunk to the completion callback; owner lets the callback
        /// set ReadStatus on the connection that started the read.
        /// </summary>
        private sealed class ReadBufferState {
            public byte[] result;
            public IBuffer readBuffer;
            public Windows.Storage.Streams.Buffer buffer;
            public WifiPrinterConnection owner;

            public void OnReadCompleted(IAsyncOperationWithProgress<IBuffer, uint> operation, AsyncStatus status) {
                if (status == AsyncStatus.Completed) {
                    this.readBuffer = operation.GetResults();
                    this.result = BufferUtilities.CopyToBytes(this.readBuffer, this.buffer);
                }
                // The result is stored before the status changes, so ReadChunk sees the bytes once
                // ReadStatus leaves Started. A read that does not complete leaves the result null.
                this.owner.ReadStatus = status;
            }
        }
    }
}
