namespace JalraNo.WhsClientBackupNotifier
{
    /// <summary>
    /// Program exit codes
    /// </summary>
    public enum Error
    {
        /// <summary>
        /// Success
        /// </summary>
        Success = 0,

        /// <summary>
        /// Console does not exist
        /// </summary>
        ConsoleOutFailed = 1,

        /// <summary>
        /// SMTP failure (probably due to DNS)
        /// </summary>
        EmailOutFailed = 2,

        /// <summary>
        /// Failure communicating with Windows Home Sever
        /// </summary>
        WhsCommunicationFailed = 3,

        /// <summary>
        /// Error parsing configuration (probably after a server update)
        /// </summary>
        ConfigParseError = 4,
        
        /// <summary>
        /// User is not an Administrator
        /// </summary>
        NotAnAdministrator = 5,
        
        /// <summary>
        /// Unhandled error.  This becomes the default.
        /// </summary>
        Unknown = int.MaxValue
    }
}
