/*
 * Tests how drivers are opened over network and Bluetooth-peer connections against a local printer
 * process, and what each open driver reports, sends or refuses. Most tests open a driver through
 * PrinterHarness or call RenraNia directly on a loopback port. Some use AnswerModelQueries to
 * stand up a bare TcpListener that plays a printer answering model queries late, once or never,
 * which drives the timeout and connection-failure paths. Each test closes every driver it opens
 * and stops every listener it starts. Tests that set BLUETOOTH_PEERS clear it in finally, because
 * the variable is process-wide.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Custom.RenraNia.Printing;
using StandInPrinter;
using Windows.Networking.Proximity;
using Xunit;
using static Custom.RenraNia.Tests.TextTests;

namespace Custom.RenraNia.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void OpensTheDriverThatTheModelCodeNames()
        {
            // Model 523 does not fit a byte: the printer answers 255 and then two bytes.
            foreach ((int model, string name, int width) in new[] { (95, "[4,1599335265,13]", 608), (161, "[2,1599335054,11]", 576), (523, "[2,1599335054,11]", 576), (153, "[0,1599335255,6]", 384) })
            {
                // PrinterHarness opens the driver in its constructor, so the model code passed
                // here decides which driver RenraNia returns. Models 161 and 523 expect the same
                // name and width.
                using (PrinterHarness harness = new PrinterHarness(model))
                {
                    Assert.Equal(name, harness.Driver.GetPrinterName());
                    Assert.Equal(width, harness.Driver.GetPageWidth());
                    Assert.Equal(model, harness.Driver.GetPrinterId());
                    Assert.Equal(CustomPrinter.CommPortType.COMMTYPE_WIFI, harness.Driver.GetPortType());
                }
            }
            // Model 7 yields no driver. PrinterHarness.Dispose skips Close when Driver is null, so
            // this using block still ends without throwing.
            using (PrinterHarness harness = new PrinterHarness(7))
            {
                Assert.Null(harness.Driver);
            }
        }

        [Fact]
        public void AsyncOpenUsesTheGivenPortOrPort9100()
        {
            using (Printer printer = new Printer())
            {
                printer.Start();
                // With an explicit port, the async open connects there, and .Result blocks until
                // it finishes. A Printer with no model set reports 608 dots, the width model 95
                // gives above.
                CustomPrinter driver = new RenraNia().GetPrinterDriverWIFIAsync("127.0.0.1", printer.Port).Result;
                Assert.Equal(608, driver.GetPageWidth());
                driver.Close();
            }
            using (Printer printer = new Printer { ModelCode = 153 })
            {
                // Binding the printer to 9100 lets the overload with no port reach it, which shows
                // that overload falls back to 9100.
                printer.Start(9100);
                CustomPrinter driver = new RenraNia().GetPrinterDriverWIFIAsync("127.0.0.1").Result;
                Assert.Equal(384, driver.GetPageWidth());
                driver.Close();
            }
        }

        [Fact]
        public void DriverReportsFirmwareAndStatus()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                Assert.Equal("1.00", harness.Driver.GetFirmwareVersion());
                Assert.True(harness.Driver.IsPrinterOnline());
                // The status comes back as four bytes, most significant first: 0x01000304 gives 1,
                // 0, 3, 4.
                harness.Printer.Status = 0x01000304;
                Assert.Equal(new byte[] { 1, 0, 3, 4 }, harness.Driver.GetPrinterFullStatusBuffer());
                Assert.False(harness.Driver.GetPrinterFullStatus().StsSPOOLING);
                // 0x00020000 is bytes 0, 2, 0, 0, so only bit 1 of the second byte is set, and the
                // driver reads that as spooling.
                harness.Printer.Status = 0x00020000;
                Assert.True(harness.Driver.GetPrinterFullStatus().StsSPOOLING);
                Assert.False(harness.Driver.GetPrinterFullStatus().StsPAPERROLLING);
                // 0x00040000 sets bit 2 of the same byte instead. That reads as paper rolling, and
                // spooling is off again.
                harness.Printer.Status = 0x00040000;
                Assert.False(harness.Driver.GetPrinterFullStatus().StsSPOOLING);
                Assert.True(harness.Driver.GetPrinterFullStatus().StsPAPERROLLING);
            }
        }

        [Fact]
        public void TimeoutsTakeValuesFrom50To60000Milliseconds()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                // The defaults are 2000 ms for reads and 1000 ms for writes. 50 and 60000 are both
                // accepted, so the range is inclusive at each end.
                Assert.Equal(2000, harness.Driver.GetReadTimeout());
                Assert.Equal(1000, harness.Driver.GetWriteTimeout());
                harness.Driver.SetReadTimeout(50);
                harness.Driver.SetWriteTimeout(60000);
                Assert.Equal(50, harness.Driver.GetReadTimeout());
                Assert.Equal(60000, harness.Driver.GetWriteTimeout());
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => harness.Driver.SetReadTimeout(49));
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => harness.Driver.SetWriteTimeout(60001));
            }
        }

        [Fact]
        public void RawDataGoesOutAndRepliesComeBack()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                // WriteData sends the bytes unchanged, as Sent shows.
                harness.Driver.WriteData(new byte[] { 1, 2, 3 });
                Assert.Equal(new byte[] { 1, 2, 3 }, harness.Sent());
                // The printer answers 29, 73, 3 with its firmware text, the same "1.00"
                // GetFirmwareVersion returns. ReadData returns the raw reply bytes.
                harness.Driver.WriteData(new byte[] { 29, 73, 3 });
                Assert.Equal("1.00", Encoding.ASCII.GetString(harness.Driver.ReadData()));

                // A reply that arrived but was cleared is not read.
                harness.Driver.WriteData(new byte[] { 29, 73, 3 });
                // The pause lets the reply reach the driver before ClearReadBuffer empties its
                // buffer. A reply landing after the clear would be read and fail the null check.
                Thread.Sleep(300);
                harness.Driver.ClearReadBuffer();
                // A 50 ms timeout makes the empty read return null quickly instead of waiting out
                // the 2000 ms default.
                harness.Driver.SetReadTimeout(50);
                Assert.Null(harness.Driver.ReadData());
            }
        }

        [Fact]
        public void ClosedDriverRefusesToWork()
        {
            using (PrinterHarness harness = new PrinterHarness())
            {
                harness.Driver.Close();
                // Once closed, the driver refuses queries, text and images with
                // ERR_PRINTERNOTCONNECTED.
                AssertRefused(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, () => harness.Driver.GetPrinterId());
                AssertRefused(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, () => harness.Driver.PrintText("x"));
                AssertRefused(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, () => harness.Driver.PrintImage(ImageTests.MakeImage(1, 1, (x, y) => 0)));
            }
        }

        [Fact]
        public void NoPrinterOrASilentOneGiveErrors()
        {
            // Port 0 takes a free port. Stopping the listener leaves nothing there, so the connect
            // is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            AssertRefused(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, () => new RenraNia().GetPrinterDriverWIFI("127.0.0.1", port));

            // This printer answers no model query: the open fails and closes its connection.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // This answer writes nothing, so every model query goes unanswered.
            Task mute = AnswerModelQueries(listener, (stream, query) => { });
            AssertRefused(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, () => new RenraNia().GetPrinterDriverWIFI("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
            // The helper's task ends only when the client closes its socket. Finishing within five
            // seconds shows the failed open closed its connection.
            Assert.True(mute.Wait(5000));
            listener.Stop();

            // This printer answers the first model query and then nothing.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Only query 0 gets a reply (byte 95), so the open succeeds. Every later request goes
            // unanswered.
            Task silent = AnswerModelQueries(listener, (stream, query) => { if (query == 0) stream.WriteByte(95); });
            CustomPrinter driver = new RenraNia().GetPrinterDriverWIFI("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            // With a 50 ms read timeout, the unanswered queries fail quickly. They fail with
            // ERR_PRINTERCOMMUNICATIONERROR, a different code from a closed driver's
            // ERR_PRINTERNOTCONNECTED.
            driver.SetReadTimeout(50);
            AssertRefused(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR, () => driver.GetPrinterId());
            AssertRefused(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR, () => driver.GetPrinterFullStatusBuffer());
            driver.Close();
            listener.Stop();
            // The helper ends once driver.Close shuts the socket.
            Assert.True(silent.Wait(5000));
        }

        [Fact]
        public void OpensRunningAtOnceEachGetTheirOwnPrinter()
        {
            // This printer is model 153 and answers its first model query a second late, so an
            // open started after it finishes first.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task slow = AnswerModelQueries(listener, (stream, query) =>
            {
                // Only the first model query is delayed, by one second. Each query is answered
                // with 153.
                Thread.Sleep(query == 0 ? 1000 : 0);
                stream.WriteByte(153);
            });
            using (Printer printer = new Printer())
            {
                printer.Start();
                RenraNia api = new RenraNia();
                // Both opens run on one RenraNia instance. The slow one starts first and waits
                // inside its model query; the 300 ms sleep lets it connect before the fast open
                // begins.
                Task<CustomPrinter> slowOpen = api.GetPrinterDriverWIFIAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                Thread.Sleep(300);
                CustomPrinter fast = api.GetPrinterDriverWIFIAsync("127.0.0.1", printer.Port).Result;
                CustomPrinter late = slowOpen.Result;
                // The ids must not be swapped: 95 belongs to the port opened second, 153 to the
                // port opened first.
                Assert.Equal(95, fast.GetPrinterId());
                Assert.Equal(153, late.GetPrinterId());
                fast.Close();
                late.Close();
            }
            listener.Stop();
            // The slow printer's task ends when late.Close shuts its socket.
            Assert.True(slow.Wait(5000));
        }

        [Fact]
        public void ClosingOrReopeningAConnectionEndsItsReceiveThread()
        {
            using (Printer printer = new Printer())
            {
                printer.Start();
                WifiPrinterConnection connection = new WifiPrinterConnection();
                // Open on WifiPrinterConnection returns the model code the printer reported.
                Assert.Equal(95, connection.Open("127.0.0.1", printer.Port));
                Thread first = connection.ReceiveThread;
                // Opening the same connection object again must end the first receive thread. Join
                // returning true within two seconds shows that thread has exited.
                Assert.Equal(95, connection.Open("127.0.0.1", printer.Port));
                Assert.True(first.Join(2000));
                Thread second = connection.ReceiveThread;
                // Disconnect likewise ends the current receive thread.
                connection.Disconnect();
                Assert.True(second.Join(2000));
            }
        }

        /// <summary>
        /// A hand-made printer for one connection: answer is called with the stream and the
        /// query's number (from 0) for each model query, and the task ends when the client closes.
        /// </summary>
        private static Task AnswerModelQueries(TcpListener listener, Action<NetworkStream, int> answer)
        {
            // Accepts a single client. A read counts as one model query only when its last three
            // bytes are 29, 73, 1, so the query numbers passed to answer count such reads.
            return Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    byte[] buffer = new byte[256];
                    int count;
                    int query = 0;
                    // Read returns 0 once the client closes, which ends the loop and the task.
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (count >= 3 && buffer[count - 3] == 29 && buffer[count - 2] == 73 && buffer[count - 1] == 1)
                        {
                            answer(stream, query++);
                        }
                    }
                }
            });
        }

        [Fact]
        public void BluetoothPeerOpensPrintsAndCloses()
        {
            using (Printer printer = new Printer())
            {
                printer.Start();
                // The variable names one peer, Counter, mapped to this printer's loopback port.
                // EnumBTDevices lists it, and the BT open connects there.
                Environment.SetEnvironmentVariable("BLUETOOTH_PEERS", "Counter=127.0.0.1:" + printer.Port);
                try
                {
                    RenraNia api = new RenraNia();
                    PeerInformation peer = api.EnumBTDevices()[0];
                    CustomPrinter driver = api.GetPrinterDriverBTAsync(peer).Result;
                    Assert.Equal(CustomPrinter.CommPortType.COMMTYPE_BLUETOOTH, driver.GetPortType());
                    Assert.Equal(95, driver.GetPrinterId());
                    // Drops the bytes the open itself sent, so only the printed text is searched.
                    printer.ClearReceived();
                    driver.PrintTextLF("over BT");
                    // The status query returns only after the printer has received everything sent
                    // before it, the same ordering PrinterHarness.Sent relies on.
                    driver.GetPrinterFullStatusBuffer();
                    Assert.NotEqual(-1, PrinterHarness.IndexOf(printer.Received, Encoding.ASCII.GetBytes("over BT")));
                    driver.Close();
                    AssertRefused(CustomException.ErrorCodes.ERR_PRINTERNOTCONNECTED, () => driver.PrintText("x"));
                    // After Close, this driver refuses PrintText as not connected. A raw WriteData
                    // instead fails with ERR_PRINTERCOMMUNICATIONERROR; the short write timeout
                    // keeps that wait brief.
                    driver.SetWriteTimeout(50);
                    AssertRefused(CustomException.ErrorCodes.ERR_PRINTERCOMMUNICATIONERROR, () => driver.WriteData(new byte[] { 1 }));

                    printer.Stop();
                    // With the printer stopped, opening the same peer fails with
                    // ERR_INITCOMMUNICATIONERROR, not the ERR_PRINTERNOTCONNECTED of the network
                    // open.
                    AssertRefused(CustomException.ErrorCodes.ERR_INITCOMMUNICATIONERROR, () => api.GetPrinterDriverBT(peer));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("BLUETOOTH_PEERS", null);
                }
            }
        }
    }
}
