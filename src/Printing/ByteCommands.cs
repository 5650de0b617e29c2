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

        public static byte[] PartialCut = new byte[] { 29, 73, 1 };

        public static byte[] FullCut = new byte[] { 29, 73, 255 };

        public static byte[] FeedLines = new byte[] { 29, 73, 3 };

        public static byte[] SpeedCommand = new byte[] { 16, 4, 20 };

        /// <summary>
        /// EmphasisOn, DoubleWidthOn and ReverseOn hold fewer bytes than FontSelectA or
        /// DoubleWidthOff, so they are not interchangeable with them.
        /// </summary>
        public static byte[] EmphasisOn = new byte[] { 27, 33 };

        public static byte[] FontSelectA = new byte[] { 27, 33, 0 };

        public static byte[] FontSelectB = new byte[] { 27, 97 };

        public static byte[] DoubleWidthOn = new byte[] { 29, 33 };

        public static byte[] DoubleWidthOff = new byte[] { 29, 33, 0 };

        public static byte[] ReverseOn = new byte[] { 29, 76 };

        public static byte[] ReverseOff = new byte[] { 29, 87 };
    }
}
