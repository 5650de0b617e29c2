/*
 * Holds shared timing and retry values as mutable static fields, so a change made anywhere in the
 * assembly affects every later reader.
 */
namespace Custom.RenraNia.Printing
{
    internal sealed class TimeoutSettings
    {
        public static int ShortDelay = 2000;

        public static int TickDelay = 1000;

        public static int ResponseTimeout = 5000;

        public static int LongTimeout = 60000;

        public static int WriteTimeout = 5000;

        public static int AckTimeout = 2000;

        public static int PollInterval = 20;

        public static int RetryCount = 3;
    }
}
