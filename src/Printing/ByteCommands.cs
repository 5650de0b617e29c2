namespace Custom.RenraNia.Printing
{
    internal sealed class ByteCommands
    {
        /// <summary>
        /// These arrays are static and writable, so writing into one changes it for every later
        /// send. Copy before modifying.
        /// </summary>
        public static byte[] CancelJob = new byte[] { 24 };

        public static byte[] LineFeed = new byte[] { 10 };

        public static byte[] SelfTest = new byte[] { 28, 60, 69, 80, 79, 83, 62, 24 };

        public static byte[] ModelQuery = new byte[] { 29, 73, 1 };

        public static byte[] LongModelQuery = new byte[] { 29, 73, 255 };

        public static byte[] FirmwareVersionQuery = new byte[] { 29, 73, 3 };

        public static byte[] FullStatusQuery = new byte[] { 16, 4, 20 };

        /// <summary>
        /// The prefixes take their value from the bytes written after them, so they are not
        /// interchangeable with FontSelectA or DoubleWidthOff, which end in their value.
        /// </summary>
        public static byte[] PrintModePrefix = new byte[] { 27, 33 };

        public static byte[] FontSelectA = new byte[] { 27, 33, 0 };

        public static byte[] JustificationPrefix = new byte[] { 27, 97 };

        public static byte[] CharacterSizePrefix = new byte[] { 29, 33 };

        public static byte[] DoubleWidthOff = new byte[] { 29, 33, 0 };

        public static byte[] LeftMarginPrefix = new byte[] { 29, 76 };

        public static byte[] PrintAreaWidthPrefix = new byte[] { 29, 87 };
    }
}
