/*
 * Discovers printers over Wi-Fi or Bluetooth and opens a driver for a chosen one. Each
 * GetPrinterDriver method creates a connection for its transport, opens it (Open with address and
 * port for Wi-Fi, Connect with a peer for Bluetooth), then hands the returned status code and the
 * connection to PrinterFactory.CreatePrinter. Each Async variant runs its synchronous counterpart
 * on a long-running task, keeping blocking discovery and connect work off the caller's thread.
 * Logging is switched and read through the static DiagnosticLog.
 */
using System;
using System.Reflection;
using Windows.Networking.Proximity;
using System.Threading.Tasks;
using Custom.RenraNia.Printing;

namespace Custom.RenraNia
{
    public class RenraNia
    {
        /// <summary>
        /// Read once, when the type is first used, from the version of the assembly containing this
        /// code.
        /// </summary>
        private static string apiVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Holds the most recently opened connection; each GetPrinterDriver call replaces it, so
        /// one instance tracks only its last printer. Each call opens and hands on its own
        /// connection, so calls running at once do not swap printers.
        /// </summary>
        private PrinterConnection lastConnection;

        public RenraNia()
        {
        }

        public string GetAPIVersion()
        {
            return apiVersion;
        }

        public void EnableLogAPI(bool enable)
        {
            DiagnosticLog.SetLoggingEnabled(enable);
        }

        public string[] GetLogMessages()
        {
            return DiagnosticLog.DrainEntries();
        }

        public string[] EnumWifiDevices(int searchTime)
        {
            return WifiPrinterConnection.DiscoverPrinters(searchTime);
        }

        public Task<string[]> EnumWifiDevicesAsync(int searchTime)
        {
            // LongRunning asks the scheduler for a dedicated thread instead of tying up a pool
            // thread for the whole search.
            return Task.Factory.StartNew<string[]>(() => EnumWifiDevices(searchTime), TaskCreationOptions.LongRunning);
        }

        public CustomPrinter GetPrinterDriverWIFI(string printerIpAddr)
        {
            // The chained assignment records the connection before Open runs, so lastConnection
            // holds it even when opening fails.
            PrinterConnection connection = lastConnection = new WifiPrinterConnection();
            // This overload fixes the port at 9100; the two-argument overload lets the caller
            // choose it.
            int ret = connection.Open(printerIpAddr, 9100);
            // The status code is not checked here; the factory gets it with the connection.
            return PrinterFactory.CreatePrinter(ret, connection);
        }

        public Task<CustomPrinter> GetPrinterDriverWIFIAsync(string printerIpAddr)
        {
            return Task.Factory.StartNew<CustomPrinter>(() => GetPrinterDriverWIFI(printerIpAddr), TaskCreationOptions.LongRunning);
        }


        public CustomPrinter GetPrinterDriverWIFI(string printerIpAddr, int printerIpPort)
        {
            PrinterConnection connection = lastConnection = new WifiPrinterConnection();
            int ret = connection.Open(printerIpAddr, printerIpPort);
            return PrinterFactory.CreatePrinter(ret, connection);
        }

        public Task<CustomPrinter> GetPrinterDriverWIFIAsync(string printerIpAddr, int printerIpPort)
        {
            return Task.Factory.StartNew<CustomPrinter>(() => GetPrinterDriverWIFI(printerIpAddr, printerIpPort), TaskCreationOptions.LongRunning);
        }


        public PeerInformation[] EnumBTDevices()
        {
            return BluetoothPrinterConnection.FindPeers();
        }

        public Task<PeerInformation[]> EnumBTDevicesAsync()
        {
            return Task.Factory.StartNew<PeerInformation[]>(() => { return EnumBTDevices(); }, TaskCreationOptions.LongRunning);
        }

        public CustomPrinter GetPrinterDriverBT(PeerInformation btdevice)
        {
            PrinterConnection connection = lastConnection = new BluetoothPrinterConnection();
            // The peer is normally one returned by EnumBTDevices.
            int ret = connection.Connect(btdevice);
            return PrinterFactory.CreatePrinter(ret, connection);
        }

        public Task<CustomPrinter> GetPrinterDriverBTAsync(PeerInformation btdevice)
        {
            return Task.Factory.StartNew<CustomPrinter>(() => GetPrinterDriverBT(btdevice), TaskCreationOptions.LongRunning);
        }
    }
}
