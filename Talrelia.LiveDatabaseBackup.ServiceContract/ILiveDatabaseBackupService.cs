using System.Collections.Generic;
using System.ServiceModel;

namespace Talrelia.LiveDatabaseBackup.ServiceContract
{
    /// <summary>
    /// The Live Database Backup service on a meeting host (net.tcp://host/LiveDatabaseBackupService): it sets up and
    /// reports the mirroring of meeting databases to another PC.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ILiveDatabaseBackupServiceEvents))]
    [ServiceKnownType("GetKnownTypes", typeof(LiveDatabaseBackupTypes))]
    public interface ILiveDatabaseBackupService
    {
        [OperationContract]
        bool IsLicensed();

        /// <summary>
        /// Starts the initial setup of a mirror; progress and outcome come back through the callbacks.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RequestLiveBackup(MirroringSession session);

        [OperationContract]
        List<MirroringSession> GetMirroringSessions();
    }

    public interface ILiveDatabaseBackupServiceEvents
    {
        [OperationContract(IsOneWay = true)]
        void InitialSetupProgressStatus(string progress);

        [OperationContract(IsOneWay = true)]
        void InitialSetupComplete();

        [OperationContract(IsOneWay = true)]
        void StartLiveBackupFailed(string reason);
    }
}
