/*
 * Picks a printer driver for a numeric model code by testing the code against each driver's static
 * code list in turn: standard cut, then legacy, then default. It returns the first match after
 * logging that driver's name, or logs an error and returns null when no list holds the code. The
 * remaining members are key-checked wrappers around single framework calls, plus a struct of two
 * ints.
 */
using System;
using System.Windows;

using Windows.Networking;
using Windows.Networking.Sockets;

using System.Text;

namespace Custom.RenraNia.Printing
{
    sealed class PrinterFactory
    {
        /// <summary>
        /// A code found in more than one list goes to the driver checked earliest; the standard and
        /// legacy lists share no code. Callers must handle a null result.
        /// </summary>
        public static CustomPrinter CreatePrinter(int model, PrinterConnection connection)
        {
            if (IsModelIn(model, StandardCutPrinter.ModelCodes))
            {
                CustomPrinter standardPrinter = new StandardCutPrinter(connection);
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), standardPrinter.GetPrinterName());
                return standardPrinter;
            }
            if (IsModelIn(model, LegacyCutPrinter.LegacyModelCodes))
            {
                CustomPrinter legacyPrinter = new LegacyCutPrinter(connection);
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), legacyPrinter.GetPrinterName());
                return legacyPrinter;
            }
            // The default driver's model codes are checked last.
            if (IsModelIn(model, DefaultPrinterDriver.ModelCodes))
            {
                CustomPrinter defaultPrinter = new DefaultPrinterDriver(connection);
                DiagnosticLog.LogEvent(DiagnosticLog.GetCallerName(), defaultPrinter.GetPrinterName());
                return defaultPrinter;
            }
            DiagnosticLog.LogError(DiagnosticLog.GetCallerName(), LockedStringList.ResolveString(2, 1599335088, 10L));
            return null;
        }

        /// <summary>
        /// Does a linear scan: an empty list returns false and a null list throws
        /// NullReferenceException.
        /// </summary>
        private static bool IsModelIn(int model, int[] models)
        {
            for (int index = 0; index < models.Length; index++)
                if (models[index] == model) return true;
            return false;
        }

        /// <summary>
        /// Returns awaiter.IsCompleted only when key XOR check equals 11. Otherwise it returns
        /// false, which a caller cannot tell apart from an unfinished task.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal static bool IsAwaiterCompleted(ref System.Runtime.CompilerServices.TaskAwaiter awaiter, Int16 key, int check)
        {
            bool completed = false;
            if (((key ^ check) - 11) == 0)
                completed = awaiter.IsCompleted;
            return completed;
        }

        /// <summary>
        /// Returns Encoding.BigEndianUnicode only when key XOR check equals 94, and null otherwise.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal static System.Text.Encoding GetBigEndianEncoding(int check, Int16 key)
        {
            System.Text.Encoding encoding = null;
            if (((key ^ check) - 94) == 0)
                encoding = System.Text.Encoding.BigEndianUnicode;
            return encoding;
        }

        /// <summary>
        /// Sets KeepAlive on the socket control only when key XOR check equals 19, and otherwise
        /// leaves it unchanged.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal static void SetKeepAlive<T0>(T0 control, bool keepAlive, int check, Int16 key) where T0 : Windows.Networking.Sockets.StreamSocketControl
        {
            if (((key ^ check) - 19) == 0)
                control.KeepAlive = keepAlive;
        }

        /// <summary>
        /// Sets OutboundBufferSizeInBytes only when key XOR check equals 102, and otherwise leaves
        /// it unchanged.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal static void SetOutboundBufferSize<T0>(T0 control, uint bufferSize, char check, char key) where T0 : Windows.Networking.Sockets.StreamSocketControl
        {
            if (((key ^ check) - 102) == 0)
                control.OutboundBufferSizeInBytes = bufferSize;
        }

        /// <summary>
        /// Returns the bitmap's Pixels array only when key XOR check equals 79, and null otherwise.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal static int[] GetBitmapPixels<T0>(T0 bitmap, int check, int key) where T0 : System.Windows.Media.Imaging.WriteableBitmap
        {
            int[] pixels = null;
            if (((key ^ check) - 79) == 0)
                pixels = bitmap.Pixels;
            return pixels;
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime place First and Second in memory in whatever order it
        /// chooses.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct IntPair
        {
            internal int First;
            internal int Second;
        }
    }
}
