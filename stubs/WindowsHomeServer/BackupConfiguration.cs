// Stand-in for the Windows Home Server SDK: the server's data is the XML file named by WHS_STANDIN_DATA (see README.md)
namespace Microsoft.HomeServer.BackupConfiguration
{
    /// <summary>
    /// Result of a client's last backup
    /// </summary>
    public enum ClientJobStatus
    {
        Unknown = 0,
        Succeeded = 1,
        Failed = 2,
        Cancelled = 3
    }

    /// <summary>
    /// Health of a client's backups
    /// </summary>
    public enum ClientHealth
    {
        Unknown = 0,
        Healthy = 1,
        Warning = 2,
        Critical = 3
    }
}
