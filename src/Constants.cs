namespace Custom.RenraNia
{
    /// <summary>
    /// Texts of the diagnostic log and of the charset error.
    /// </summary>
    internal sealed class Constants
    {
        public const string STR_UTILS_LOGGERMETHODS_10 = "EVENT ";

        public const string STR_UTILS_LOGGERMETHODS_11 = ": ";

        public const string STR_UTILS_LOGGERMETHODS_0 = "ERROR ";

        public const string STR_UTILS_LOGGERMETHODS_1 = ": ";

        public const string UTILS_DATEFORMAT_0 = " {0:yyyy-MM-dd HH:mm:ss.fff} ";

        public const string ERR_MSG_NATIONALCHARSETUNDEFINED = "National charset is not defined";
    }
}
