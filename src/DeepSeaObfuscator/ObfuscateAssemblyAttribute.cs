using Windows.Networking.Proximity;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace DeepSeaObfuscator
{
    internal sealed class ObfuscateAssemblyAttribute
    {
        /// <summary>
        /// Both values are boxed and joined by their ToString text; a null value adds an empty
        /// string.
        /// </summary>
        internal static string JoinValues<T0, T1>(T0 c, T1 k, int q, char s) => string.Concat(c, k);

        internal static string GetPeerDisplayName<T0>(T0 c, char k, int q) where T0 : PeerInformation => c.DisplayName;

        internal static IInputStream GetInputStream<T0>(T0 c, int k, char q) where T0 : StreamSocket => c.InputStream;

        internal static DataReader CreateReader<T0>(T0 c, int k, char q) where T0 : IBuffer => DataReader.FromBuffer(c);
    }
}
