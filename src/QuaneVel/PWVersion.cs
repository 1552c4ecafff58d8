namespace QuaneVel
{
    /// <summary>
    /// Version and product strings kept as compile-time constants for assembly metadata.
    /// </summary>
    static class PWVersion
    {
        public const string CVERSION = "5.0.5.31";
        public const string CCOMPANY = "QuaneVel Consortium e.V.";
        public const string CPRODUCT = "QuaneVel 5.0";
        public const string CCOPYRIGHT = "Copyright © QuaneVel Consortium e.V.";
    }
}
