namespace AlveFen
{
    /// <summary>
    /// Datentyp eines Metadaten-Werts (Spalte, Diskriminator)
    /// </summary>
    public enum XtDataType
    {
        Unknown = 0,
        String,
        Char,
        Int32,
        Int64,
        Double,
        Decimal,
        Boolean,
        DateTime,
        Blob
    }
}
