using System;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Custom.RenraNia.Printing
{
    internal sealed partial class ApiHelpers
    {
        internal static Encoding GetEncoding(int c, char k) => Encoding.UTF8;

        internal static DateTime GetTimestamp(int c, int k) => DateTime.Now;

        /// <summary>
        /// The result is c minus k, so it is negative when k is later than c.
        /// </summary>
        internal static TimeSpan GetElapsed(ref DateTime c, DateTime k, int q, int s) => c - k;

        internal static Color GetColor(char c, int k) => Colors.Black;

        internal static void SetHorizontalAlignment<T0>(T0 c, HorizontalAlignment k, int q, int s) where T0 : FrameworkElement => c.HorizontalAlignment = k;

        internal static void InvalidateLayout<T0>(T0 c, int k, int q) where T0 : UIElement => c.UpdateLayout();
    }
}
