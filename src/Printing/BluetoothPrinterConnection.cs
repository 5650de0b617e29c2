/*
 * Connects to a printer over a Bluetooth stream socket and exchanges raw bytes with it. FindPeers
 * lists the peers that PeerFinder reports. Connect closes any earlier link, opens the socket
 * within a polled timeout, sets up a background worker and then queries the model code. The worker
 * runs ReceiveLoop, which reads socket chunks of up to 256 bytes into receiveBuffer; WaitForData
 * and ReadAtLeast drain that buffer within ReadTimeout, and WriteRange sends data within
 * WriteTimeout. The instance I/O methods are marked Synchronized, so calls from different threads
 * on one instance run one at a time, and the finalizer runs CloseConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking.Proximity;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
namespace Custom.RenraNia.Printing
{
    internal sealed class BluetoothPrinterConnection : PrinterConnection
    {
        /// <summary>
        /// HResult value that, together with ErrorGeneric, selects the first of two error messages
        /// in FindPeers and Connect.
        /// </summary>
        private const int ErrorDeviceNotConnected = -2147023729;
        private const int ErrorGeneric = -2146233088;

        /// <summary>
        /// Shared by all instances and created on the first FindPeers call. Task.Run uses it to
        /// start the asynchronous peer search.
        /// </summary>
        static System.Func<System.Threading.Tasks.Task<Windows.Networking.Proximity.PeerInformation[]>> findPeersFactory;
        /// <summary>
        /// Holds the receive worker thread. ReceiveLoop keeps running only while this field points
        /// at its own thread, so setting it to null stops the loop.
        /// </summary>
        private PrinterConnection.WorkerState workerState;
        /// <summary>
        /// The worker thread fills this buffer, and WaitForData and ClearBuffers empty it. It is
        /// the only path by which received bytes reach callers.
        /// </summary>
        private SyncByteBuffer receiveBuffer = new SyncByteBuffer();
        public BluetoothPrinterConnection()
            : base()
        {
        }
        /// <summary>
        /// Releases the worker and socket if the object is collected without an explicit
        /// Disconnect.
        /// </summary>
        ~BluetoothPrinterConnection()
        {
            this.CloseConnection();
        }
        /// <summary>
        /// A failure during close is logged and not rethrown, so Disconnect never reports an error
        /// to its caller.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                this.CloseConnection();
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(6, 1599335019, 15L));
            }
            catch (System.Exception)
            {
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(6, 1599335007, 4L));
            }
        }
        public override CustomPrinter.CommPortType GetPortType()
        {
            return CustomPrinter.CommPortType.COMMTYPE_BLUETOOTH;
        }
        /// <summary>
        /// Reports a connection whenever a socket object exists. OpenSocket assigns that socket
        /// before the connect completes, so this also returns true while a connect is still
        /// pending.
        /// </summary>
        public override bool IsConnected()
        {
            if (base.ActiveSocket != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Synchronized locks on this instance. A send therefore cannot interleave with ReadBytes
        /// or GetModelCode on another thread.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override void SendBytes(byte[] data)
        {
            this.Write(data);
        }
        public override void ClearBuffers()
        {
            this.receiveBuffer.Clear();
        }
        /// <summary>
        /// Returns whatever bytes arrive before ReadTimeout, or null if none arrive.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override byte[] ReceiveBytes()
        {
            return WaitForData();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override byte[] ReadBytes(byte[] data, int count)
        {
            // Bytes left over from earlier traffic are discarded first, so the count is met only
            // by the reply to this request.
            this.ClearBuffers();
            this.Write(data);
            return ReadAtLeast(count);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override int GetModelCode()
        {
            if (base.ActiveSocket == null)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED);
            }
            byte[] response;
            try
            {
                // After the self-test command is sent, the buffer is cleared so that bytes which
                // arrived in response to it are not read as the model reply.
                this.Write(ByteCommands.SelfTest);
                this.ClearBuffers();
                this.Write(ByteCommands.ModelQuery);
                response = WaitForData();
            }
            catch (System.Exception)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR);
            }
            // A timeout gives a null response, and anything other than exactly one byte is treated
            // as a communication failure.
            if (null == response || response.Length != 1)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR);
            }
            // A single reply byte other than 255 is itself the model code; 255 means the code did
            // not fit and a second query is needed.
            if (response[0] != 255)
            {
                return response[0];
            }
            try
            {
                this.ClearBuffers();
                this.Write(ByteCommands.LongModelQuery);

                response = WaitForData();
            }
            catch (System.Exception)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR);
            }
            if (response == null || response.Length != 2)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR);
            }
            // With a 0xFF first reply the code arrives as two bytes, high byte first; bytes 0x01
            // 0x2C give 256 + 44 = 300.
            return response[1] | response[0] << 8;
        }
        /// <summary>
        /// Copies the read-only list from PeerFinder into an array so the result fits the
        /// Task&lt;PeerInformation[]&gt; factory type.
        /// </summary>
        private static async System.Threading.Tasks.Task<PeerInformation[]> FindAllPeersArrayAsync()
        {
            IReadOnlyList<PeerInformation> peers = await PeerFinder.FindAllPeersAsync();
            return peers.ToArray();
        }
        public static PeerInformation[] FindPeers()
        {
            IReadOnlyList<PeerInformation> peers;
            int index;
            PeerInformation peer;
            List<PeerInformation> result = null;
            // Sets an alternate identity entry before every search, so the entry is in place
            // before FindAllPeersAsync runs.
            PeerFinder.AlternateIdentities[DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033955, 1L, 0, null)] = LockedStringList.ResolveString(0, 1599334975, 15L);
            try
            {
                if (null == findPeersFactory)
                {
                    findPeersFactory = StartFindAllPeers;
                }
                // Blocks the calling thread until the asynchronous search finishes. Task.Run runs
                // the search on the thread pool.
                peers = Task.Run<PeerInformation[]>(findPeersFactory).Result;
                // An empty search returns null instead of an empty array, so callers must check
                // for null.
                if (peers.Count == 0)
                {
                    return null;
                }
                result = new List<PeerInformation>();
                for (index = 0; index < peers.Count; index++)
                {
                    peer = peers[index];
                    // Null entries are skipped, so the returned array can be shorter than the list
                    // that was found.
                    if (peer != null)
                    {
                        DeepSeaObfuscator.ObfuscateAssemblyAttribute.GetPeerDisplayName<PeerInformation>(peer, '°', 138);
                        PacketBuilder.GetDisplayName<Windows.Networking.HostName>(PacketBuilder.GetPeerHostName<PeerInformation>(peer, 106, 82), 647, 701);
                        result.Add(peers[index]);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Every exception becomes ERR_INITCOMMUNICATIONERROR. Only the message differs:
                // one is used when the HResult equals either named constant, and another for all
                // other failures.
                if (BitMatrix.GetHResult<System.Exception>(ex, 164, '¼') == ErrorDeviceNotConnected || BitMatrix.GetHResult<System.Exception>(ex, 1020, 'Ϥ') == ErrorGeneric)
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_INITCOMMUNICATIONERROR, ApiHelpers.DecodeString(903870097, 7, 5));
                }
                throw new CustomException(CustomException.ErrorCodes.ERR_INITCOMMUNICATIONERROR, LockedStringList.ResolveString(7, 1599334971, 2L));
            }
            return result.ToArray();
        }
        /// <summary>
        /// Any exception, including a CustomException from OpenSocket or GetModelCode, is caught
        /// below, the connection is closed, and an ERR_INITCOMMUNICATIONERROR is thrown in its
        /// place.
        /// </summary>
        public override int Connect(PeerInformation peer)
        {
            try
            {
                // Closing first ensures that an earlier socket and worker are released before a
                // new socket replaces them.
                this.CloseConnection();
                this.OpenSocket(peer);
                if (null == base.ActiveSocket)
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033969, 2L, 1, null));
                }
                // The worker is marked as a background thread so that it does not keep the process
                // alive after the foreground threads end.
                this.workerState.Worker = new System.Threading.Thread(this.ReceiveLoop) { IsBackground = true };
                BufferUtilities.ControlThread(this.workerState.Worker, 838, 824);
                // After connecting, the model query is run once, which checks that the printer
                // answers; its value becomes the return value.
                return this.GetModelCode();
            }
            catch (System.Exception ex)
            {
                this.CloseConnection();
                if (BitMatrix.GetHResult<System.Exception>(ex, 36, '<') == ErrorDeviceNotConnected || BitMatrix.GetHResult<System.Exception>(ex, 150, '\u008E') == ErrorGeneric)
                {
                    throw new CustomException(CustomException.ErrorCodes.ERR_INITCOMMUNICATIONERROR, ApiHelpers.DecodeString(903870102, 0, 3));
                }
                throw new CustomException(CustomException.ErrorCodes.ERR_INITCOMMUNICATIONERROR, LockedStringList.ResolveString(3, 1599334975, 3L));
            }
        }
        /// <summary>
        /// Creates the socket and starts the connect to the peer's host name. It then polls the
        /// connect status and fails if the connect does not complete within ConnectTimeout.
        /// </summary>
        private void OpenSocket(PeerInformation peer)
        {
            AsyncStatus status;
            IAsyncAction connectAction = null;
            try
            {
                // The socket is stored on the base before the connect starts, so a failure later
                // in this method must dispose it and clear the field.
                base.ActiveSocket = new StreamSocket();
                connectAction = PacketBuilder.ConnectSocketAsync<StreamSocket, Windows.Networking.HostName, string>(base.ActiveSocket, PacketBuilder.GetPeerHostName<PeerInformation>(peer, 736, 728), LockedStringList.ResolveString(5, 1599334959, 6L), 231, 'þ');
            }
            catch (System.Exception)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033974, 2L, 6, null));
            }
            System.DateTime start, now;
            start = now = ApiHelpers.GetTimestamp(214, 203);
            while (true)
            {
                status = connectAction.Status;
                // Completed, Error and Canceled are the final states. The action is closed in each
                // of them, and only Completed lets the method return normally.
                if (status == AsyncStatus.Completed || status == AsyncStatus.Error || status == AsyncStatus.Canceled)
                {
                    try
                    {
                        connectAction.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                    break;
                }
                now = ApiHelpers.GetTimestamp(650, 663);
                // The connect attempt is polled instead of awaited, and it is given up once
                // ConnectTimeout milliseconds have passed.
                System.TimeSpan elapsed = ApiHelpers.GetElapsed(ref now, start, 518, 520);
                if (PacketBuilder.GetTotalMilliseconds(ref elapsed, 327, 'Ş') >= base.ConnectTimeout)
                {
                    try
                    {
                        connectAction.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                    break;
                }
                try
                {
                    BarcodeEncoder.Pause(TimeoutSettings.PollInterval, 17, 1);
                }
                catch (System.Exception)
                {
                }
            }
            // A connect that timed out, failed or was cancelled releases the socket and leaves
            // ActiveSocket null, so callers see the connection as not open.
            if (status != AsyncStatus.Completed)
            {
                base.ActiveSocket.Dispose();
                base.ActiveSocket = null;
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, DeepSeaObfuscator.ObfuscationAttribute.DecodeString(1532033972, 1L, 4, null));
            }
        }
        /// <summary>
        /// Runs in a fixed order: the worker is dropped first, so ReceiveLoop stops taking data,
        /// and then the input stream, the output stream and the socket are disposed. Errors during
        /// disposal are ignored, and the method always returns true.
        /// </summary>
        public bool CloseConnection()
        {
            try
            {
                if (null != this.workerState.Worker)
                {
                    BufferUtilities.ControlThread(this.workerState.Worker, 553, 598);
                    this.workerState.Worker = null;
                }
            }
            catch (System.Exception)
            {
                // Where a thread cannot be aborted, ReceiveLoop ends once it is no longer the
                // worker.
                this.workerState.Worker = null;
            }
            if (null != base.ActiveSocket)
            {
                try
                {
                    DeepSeaObfuscator.ObfuscateAssemblyAttribute.GetInputStream<StreamSocket>(base.ActiveSocket, 321, 'ŀ').Dispose();
                    BitMatrix.GetOutputStream<StreamSocket>(base.ActiveSocket, 'ĕ', 'ĝ').Dispose();
                    base.ActiveSocket.Dispose();
                    base.ActiveSocket = null;
                }
                catch (System.Exception)
                {
                }
            }
            return true;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void Write(byte[] data)
        {
            // Sends the whole array. A null array throws NullReferenceException here, before any
            // I/O starts.
            this.WriteRange(data, 0, data.Length);
        }
        /// <summary>
        /// Copies data[offset .. offset+count-1] into a new array and sends it. For example, offset
        /// 2 and count 3 send data[2], data[3] and data[4]. An out-of-range span throws
        /// IndexOutOfRangeException before the write begins.
        /// </summary>
        private void WriteRange(byte[] data, int offset, int count)
        {
            AsyncStatus status;
            byte[] chunk = null;
            int index;
            IBuffer buffer;
            IAsyncOperationWithProgress<uint, uint> writeOperation = null;
            System.DateTime start, now;
            chunk = new byte[count];
            for (index = 0; index < count; index++)
            {
                chunk[index] = data[index + offset];
            }
            try
            {
                // Marked Started before the write begins, so that the polling loop below cannot
                // see a final state left over from an earlier write.
                this.WriteStatus = AsyncStatus.Started;
                buffer = BufferUtilities.ToBuffer(chunk);
                writeOperation = BitMatrix.GetOutputStream<StreamSocket>(base.ActiveSocket, '0', '8').WriteAsync(buffer);
                // The completion handler stores the final status in WriteStatus, which the loop
                // below polls; the write path and the read path keep their state in separate
                // fields.
                writeOperation.Completed = new AsyncOperationWithProgressCompletedHandler<uint, uint>(this.OnWriteCompleted);
            }
            catch (System.Exception)
            {
                // If the write could not be started, writeOperation is still null here, and the
                // wait below ends in a communication error.
                writeOperation?.Close();
            }
            start = now = ApiHelpers.GetTimestamp(618, 631);
            while (true)
            {
                // If the write failed to start, WriteStatus stays Started. The loop then runs
                // until WriteTimeout, and the Close call inside the try simply fails.
                status = this.WriteStatus;
                if (status == AsyncStatus.Completed || status == AsyncStatus.Error || status == AsyncStatus.Canceled)
                {
                    try
                    {
                        writeOperation.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                    break;
                }
                now = ApiHelpers.GetTimestamp(776, 789);
                System.TimeSpan elapsed = ApiHelpers.GetElapsed(ref now, start, 548, 554);
                // Writes are bounded by WriteTimeout. On timeout the operation is closed and the
                // status left as Started, which raises a communication error.
                if (PacketBuilder.GetTotalMilliseconds(ref elapsed, 520, 'ȑ') >= base.WriteTimeout)
                {
                    try
                    {
                        writeOperation.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                    break;
                }
                try
                {
                    System.Threading.Thread.Sleep(TimeoutSettings.PollInterval);
                }
                catch (System.Exception)
                {
                }
            }
            // Error, Canceled and a timeout all end here as ERR_PRINTERCOMMUNICATIONERROR. The
            // status value is not passed on to the caller.
            if (status != AsyncStatus.Completed)
            {
                throw new CustomException(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR);
            }
        }
        /// <summary>
        /// This runs on the background worker and keeps moving socket data into receiveBuffer;
        /// errors are ignored and reading goes on until CloseConnection drops the worker.
        /// </summary>
        private void ReceiveLoop()
        {
            // The thread checks its identity against the stored worker on every pass. A
            // replacement worker, or a null one, makes the old loop end after its current read.
            while (this.workerState.Worker == System.Threading.Thread.CurrentThread)
            {
                try
                {
                    this.receiveBuffer.AppendBytes(this.ReadChunk());
                }
                catch (System.Exception)
                {
                }
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private byte[] WaitForData()
        {
            System.DateTime start, now;
            byte[] data;
            System.TimeSpan elapsed;
            start = now = ApiHelpers.GetTimestamp(514, 543);
            while (true)
            {
                // A non-null array means some bytes have arrived. It holds whatever has collected
                // so far, which may be less than a full reply.
                data = this.receiveBuffer.ExtractBytes();
                if (data != null)
                {
                    return data;
                }
                now = ApiHelpers.GetTimestamp(577, 604);
                elapsed = ApiHelpers.GetElapsed(ref now, start, 432, 446);
                // Waiting for a reply is bounded by ReadTimeout; once it passes, null is
                // returned rather than an exception.
                if (PacketBuilder.GetTotalMilliseconds(ref elapsed, 413, 'Ƅ') >= base.ReadTimeout)
                {
                    return null;
                }
                try
                {
                    System.Threading.Thread.Sleep(TimeoutSettings.PollInterval);
                }
                catch (System.Exception)
                {
                }
            }
        }
        /// <summary>
        /// Reads one chunk of up to 256 bytes; Partial lets the read return as soon as any bytes
        /// are available. The method returns null when the read fails, is cancelled, or cannot be
        /// started.
        /// </summary>
        private byte[] ReadChunk()
        {
            byte[] data = null;
            IBuffer result = null;
            int size = 256;
            IAsyncOperationWithProgress<IBuffer, uint> readOperation = null;
            // A fresh buffer per call means that each chunk is returned in its own array. If a
            // peer sends 10 bytes, for example, the array has length 10.
            Windows.Storage.Streams.Buffer readBuffer = new Windows.Storage.Streams.Buffer((uint)size);
            try
            {
                // ReadStatus is shared with the completion callback, which sets the final state.
                // It must be Started before ReadAsync so the wait below is entered.
                this.ReadStatus = AsyncStatus.Started;
                readOperation = DeepSeaObfuscator.ObfuscateAssemblyAttribute.GetInputStream<StreamSocket>(base.ActiveSocket, 735, '˞').ReadAsync(readBuffer, (uint)size, InputStreamOptions.Partial);
                // The bytes are copied out of readBuffer inside the callback, before ReadStatus
                // changes, so data is filled in before the waiting loop can return it.
                readOperation.Completed = (operation, status) =>
                {
                    if (status == AsyncStatus.Completed)
                    {
                        result = operation.GetResults();
                        uint length = result.Length;
                        data = new byte[length];
                        using (DataReader reader = DeepSeaObfuscator.ObfuscateAssemblyAttribute.CreateReader<IBuffer>(readBuffer, 1004, 'υ'))
                        {
                            for (int index = 0; index < length; index++)
                            {
                                data[index] = PrinterConnection.ReadStreamByte<DataReader>(reader, 'h', 30);
                            }
                        }
                    }
                    this.ReadStatus = status;
                };
            }
            catch (System.Exception)
            {
                // If the read cannot be started, the status is set to Error right away, so the
                // wait ends at once and null is returned.
                this.ReadStatus = AsyncStatus.Error;
            }
            // This wait has no timeout of its own and lasts until the read finishes or cannot
            // start.
            while (this.ReadStatus == AsyncStatus.Started)
            {
                try
                {
                    BarcodeEncoder.Pause(TimeoutSettings.PollInterval, 718, 734);
                }
                catch (System.Exception)
                {
                }
            }
            return data;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public byte[] ReadAtLeast(int count)
        {
            byte[] result = null;
            List<byte> received = new List<byte>();
            while (true)
            {
                byte[] chunk;
                try
                {
                    // When the wait times out, WaitForData returns null and AddRange throws. That
                    // exception ends the loop, and the method returns null, so a timeout discards
                    // any partial data.
                    chunk = WaitForData();
                    received.AddRange(chunk);
                }
                catch (System.Exception)
                {
                    result = null;
                    break;
                }
                // A count of zero or less is met after the first chunk arrives, so even then one
                // chunk is still read.
                if (received.Count >= count)
                {
                    return received.ToArray();
                }
            }
            return result;
        }
        private static System.Threading.Tasks.Task<PeerInformation[]> StartFindAllPeers()
        {
            return FindAllPeersArrayAsync();
        }
        /// <summary>
        /// Runs on the thread that completes the write. Setting WriteStatus is what ends the
        /// polling loop in WriteRange.
        /// </summary>
        private void OnWriteCompleted(IAsyncOperationWithProgress<uint, uint> operation, AsyncStatus status)
        {
            this.WriteStatus = status;
        }
        [global::System.Security.SecuritySafeCriticalAttribute]
        internal static void SetTextAlignment<T0>(T0 textBlock, System.Windows.TextAlignment alignment, short key, short check)
            where T0 : System.Windows.Controls.TextBlock
        {
            if ((key ^ check) == 59)
            {
                textBlock.TextAlignment = alignment;
            }
        }
        [global::System.Security.SecuritySafeCriticalAttribute]
        internal static void SetText<T0, T1>(T1 textBlock, T0 text, char key, char check)
            where T0 : class
            where T1 : System.Windows.Controls.TextBlock
        {
            if ((key ^ check) == 21)
            {
                textBlock.Text = (string)(object)text;
            }
        }
        [global::System.Security.SecuritySafeCriticalAttribute]
        internal static void SetVerticalAlignment<T0>(T0 element, global::System.Windows.VerticalAlignment alignment, short key, char check)
            where T0 : global::System.Windows.FrameworkElement
        {
            if ((key ^ check) == 76)
            {
                element.VerticalAlignment = alignment;
            }
        }
    }

}
