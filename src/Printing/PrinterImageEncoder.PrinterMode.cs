namespace Custom.RenraNia.Printing
{
    internal sealed partial class PrinterImageEncoder
    {
        /// <summary>
        /// Raster sends each row as it is; Compressed packs each row by runs and skips blank rows.
        /// </summary>
        public enum PrinterMode
        {
            Raster,
            Compressed
        }
    }
}
