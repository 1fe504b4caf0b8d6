namespace XAMLUtilities.RtfSerialization
{
    /// <summary>
    /// This enumerated value represents the scope level for a rtf serialization
    /// </summary>
    public enum RtfScope
    {
        /// <summary>
        /// Normal is the zero default; the table members run from table down to cell.
        /// </summary>
        Normal,
        Group,
        Table,
        TableRow,
        TableCell
    }
}
