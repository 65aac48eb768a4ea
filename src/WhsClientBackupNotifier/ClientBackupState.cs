/*
 * Plain record of one client computer's backup state, filled from a single backup-machine
 * notification in Program and formatted by StringHelper. Guid identifies the machine when newer
 * notifications replace older ones.
 */
namespace JalraNo.WhsClientBackupNotifier
{
    using System;
    using Microsoft.HomeServer.BackupConfiguration;
    
    public class ClientBackupState
    {
        public Guid Guid { get; set; }
        public string MachineName { get; set; }
        public string Description { get; set; }
        public string IpAddress { get; set; }
        public bool IsOnline { get; set; }
        public bool IsJoined { get; set; }
        public bool IsConfigured { get; set; }
        public bool AllVolumesConfigured { get; set; }
        public bool AnyVolumesIncluded { get; set; }
        public bool JobsExist { get; set; }
        public bool IsBusy { get; set; }
        public DateTime LastGoodBackupTime { get; set; }
        /// <summary>
        /// LastStatus and Health hold unsigned notification values cast to these enums.
        /// </summary>
        public ClientJobStatus LastStatus { get; set; }
        public long DiskUsed { get; set; }
        public ClientHealth Health { get; set; }
    }
}
