using System.Windows;
using Windows.Storage.Streams;

namespace DeepSeaObfuscator
{
    internal sealed partial class ObfuscationAttribute
    {
        internal static IBuffer GetBufferFromReader<T0>(T0 c, int k, int q) where T0 : DataReader => c.DetachBuffer();

        /// <summary>
        /// Gives the element's width when key XOR check is 31 and its height when it is 32;
        /// any other pair gives 0.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal static double GetElementSize<T0>(T0 element, int key, int check) where T0 : FrameworkElement
        {
            switch ((key ^ check) - 31)
            {
                case 0:
                    return element.ActualWidth;
                case 1:
                    return element.ActualHeight;
            }
            return 0;
        }
    }
}
