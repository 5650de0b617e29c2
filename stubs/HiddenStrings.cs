// Stand-in for the hidden string table: the library reads some of its strings through the three
// calls below, and the table behind them is not part of this source. Nothing is decoded here:
// each call returns a token made of its number arguments in call order, e.g. "[7,1599335139,11]".

namespace Custom.RenraNia.Printing
{
    internal sealed partial class LockedStringList
    {
        internal static string ResolveString(int a, int b, long c)
        {
            return "[" + a + "," + b + "," + c + "]";
        }
    }

    internal sealed partial class ApiHelpers
    {
        internal static string DecodeString(int a, int b, int c)
        {
            return "[" + a + "," + b + "," + c + "]";
        }
    }
}

namespace DeepSeaObfuscator
{
    internal sealed partial class ObfuscationAttribute
    {
        internal static string DecodeString(int a, long b, int c, object unused)
        {
            return "[" + a + "," + b + "," + c + "]";
        }
    }
}
