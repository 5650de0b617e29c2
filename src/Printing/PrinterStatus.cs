namespace Custom.RenraNia.Printing
{
    /// <summary>
    /// Printer state from the four status bytes read big-endian: paper status, user status,
    /// recoverable errors and unrecoverable errors.
    /// </summary>
    public class PrinterStatus
    {
        private bool spooling;
        private bool paperRolling;

        public bool StsSPOOLING
        {
            get { return spooling; }
        }

        public bool StsPAPERROLLING
        {
            get { return paperRolling; }
        }

        public static PrinterStatus FromStatusCode(long code)
        {
            PrinterStatus status = new PrinterStatus();
            // The user status is bits 16..23: its bit 1 is spooling and its bit 2 the paper motor
            // running.
            status.spooling = (code & 0x00020000) != 0;
            status.paperRolling = (code & 0x00040000) != 0;
            return status;
        }
    }
}
