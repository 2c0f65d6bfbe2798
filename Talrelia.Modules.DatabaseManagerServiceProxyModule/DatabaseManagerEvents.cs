using Talrelia.Data;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    public class ServicesHaveOpenedMeetingSuccessfullyEvent : CompositePresentationEvent<Database>
    {
    }

    public class DatabaseClosedEvent : CompositePresentationEvent<object>
    {
    }

    public class DatabaseInaccessibleEvent : CompositePresentationEvent<Database>
    {
    }

    public class DatabaseBackupCompletedEvent : CompositePresentationEvent<DatabaseBackupCompletedEventPayload>
    {
    }

    public class DatabaseBackupCompletedEventPayload
    {
        public int BackupHandle { get; set; }
        public bool Success { get; set; }
        public string FileId { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// The channel to the current host's DatabaseManagerService has failed.
    /// </summary>
    public class DatabaseManagerServiceFaultedEvent : CompositePresentationEvent<object>
    {
    }

    /// <summary>
    /// The channel to the current host's DatabaseManagerService works again after a fault.
    /// </summary>
    public class DatabaseManagerServiceReconnectedEvent : CompositePresentationEvent<object>
    {
    }
}
