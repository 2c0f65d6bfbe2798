using System.Collections.Generic;
using System.Windows.Controls;
using Talrelia.LiveDatabaseBackup.ServiceContract;

namespace Talrelia.LiveDatabaseBackup.Plugin
{
    /// <summary>
    /// The monitor shown in the LDB popup: one line per mirrored database, or a note that the service is not reached.
    /// </summary>
    public class LiveDatabaseBackupMonitor : ListBox
    {
        public LiveDatabaseBackupMonitor(IEnumerable<MirroringSession> sessions)
        {
            if (sessions == null)
            {
                Items.Add("The live database backup service is not accessible");
                return;
            }
            foreach (MirroringSession session in sessions)
            {
                Items.Add(string.Format("{0}: {1} -> {2} ({3})", session.DatabaseName, session.PrincipalServer, session.MirrorHost, session.Status));
            }
        }
    }
}
