namespace BelviLix.Plugins.McRevClient
{
    /// <summary>
    /// The result codes of the BelviLix add-in's API calls, as the client casts them to int.
    /// </summary>
    public static class McRevErrorCode
    {
        public const int Success = 0;
        public const int Failed = 1;
        public const int ProductClassNotSupported = 2;
        public const int BelvilixDataNotFound = 3;
        public const int OperationAborted = 4;
        public const int OperationFailed = 5;
        public const int SymbolNotFound = 6;
        public const int AdditionalSymbolNotFound = 7;
        public const int InvalidXmlProductData = 8;
    }
}
