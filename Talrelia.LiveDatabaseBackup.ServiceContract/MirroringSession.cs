using System.Runtime.Serialization;

namespace Talrelia.LiveDatabaseBackup.ServiceContract
{
    /// <summary>
    /// One meeting database mirrored from its principal SQL server to a mirror PC.
    /// </summary>
    [DataContract]
    public class MirroringSession
    {
        [DataMember]
        public string DatabaseName { get; set; }

        [DataMember]
        public string PrincipalServer { get; set; }

        [DataMember]
        public string MirrorHost { get; set; }

        [DataMember]
        public string MirrorSqlServerName { get; set; }

        [DataMember]
        public string Status { get; set; }
    }
}
