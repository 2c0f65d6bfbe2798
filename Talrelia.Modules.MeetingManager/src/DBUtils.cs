/*
 * Database helpers shared by the meeting manager: where backups are kept and the outcome of the
 * mirroring pre-check.
 */
using System.IO;

namespace Talrelia.Modules
{
    public static class DBUtils
    {
        public enum MirroringAvailableEnum { MirroringNotAvailable, Available, LiveDatabaseBackupFailed }

        public static string GetDatabaseBackupDirectory()
        {
            return Path.Combine(Utils.GetTalreliaSharedDocumentsDirectory("TALRELIA"), "Backups");
        }
    }
}
