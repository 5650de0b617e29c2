using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using StandInPrinter;
using Xunit;

namespace Custom.RenraNia.Tests
{
    public class DiscoveryTests
    {
        // The two marker strings a printer's reply must hold, as the hidden-string stand-in gives them.
        private const string Markers = "[7,1599335139,11] [903870205,3,24]";

        public DiscoveryTests()
        {
            // Discovery sends its request from a pool thread while the caller waits out the search
            // time; on a two-core machine the test runner can hold the few pool threads there are
            // for longer than that.
            ThreadPool.SetMinThreads(16, 16);
        }

        [Fact]
        public void NetworkDiscoveryFindsThePrinterThatAnswersWithBothMarkers()
        {
            // With the local discovery port taken, the request fails in the background and
            // nothing is found.
            using (Socket taken = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                taken.Bind(new IPEndPoint(IPAddress.Any, 15001));
                Assert.Null(new RenraNia().EnumWifiDevices(300));
            }
            using (Printer printer = new Printer { DiscoveryReply = "model 95 " + Markers })
            {
                printer.Start();
                Assert.Equal(new[] { "127.0.0.1" }, new RenraNia().EnumWifiDevices(500));
                Assert.Equal(new[] { "127.0.0.1" }, new RenraNia().EnumWifiDevicesAsync(500).Result);
            }
            using (Printer printer = new Printer { DiscoveryReply = "[7,1599335139,11]" })
            {
                printer.Start();
                Assert.Null(new RenraNia().EnumWifiDevices(500));
            }
        }

        [Fact]
        public void BluetoothDiscoveryListsThePairedPeers()
        {
            try
            {
                Environment.SetEnvironmentVariable("BLUETOOTH_PEERS", "Counter=127.0.0.1:9101;Kitchen=127.0.0.1:9102");
                Assert.Equal(new[] { "Counter", "Kitchen" }, new RenraNia().EnumBTDevicesAsync().Result.Select(peer => peer.DisplayName));
                Environment.SetEnvironmentVariable("BLUETOOTH_PEERS", null);
                Assert.Null(new RenraNia().EnumBTDevices());
            }
            finally
            {
                Environment.SetEnvironmentVariable("BLUETOOTH_PEERS", null);
            }
        }
    }
}
