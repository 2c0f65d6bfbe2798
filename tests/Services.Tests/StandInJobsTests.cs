using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Talrelia.Data;
using Talrelia.Modules;
using Talrelia.Modules.DatabaseManagerServiceProxyModule;
using Talrelia.Services;
using Xunit;
using static Services.Tests.ServicesFixture;

namespace Services.Tests
{
    /// <summary>The client's jobs that the services held only as contracts serve (stubs/TalreliaServices), with the services host's own services subscribed.</summary>
    public partial class ServicesTests
    {
        [Fact]
        public void MeetingManagerCreatesOpensBacksUpRestoresAndDeletesMeetings()
        {
            var container = new UnityContainer();
            var databases = (DatabaseManagerServiceProxyModule)Registered<IDatabaseManagerService>(container, typeof(DatabaseManagerServiceProxyModule));
            var events = container.Resolve<IEventAggregator>();
            var opened = new List<Database>();
            var backups = new List<DatabaseBackupCompletedEventPayload>();
            int closed = 0;
            events.GetEvent<ServicesHaveOpenedMeetingSuccessfullyEvent>().Subscribe(d => opened.Add(d));
            events.GetEvent<DatabaseClosedEvent>().Subscribe(o => closed++);
            events.GetEvent<DatabaseBackupCompletedEvent>().Subscribe(p => backups.Add(p));
            // as DatabaseHelper.DoAction (049) does it: exclusive access, close the current meeting, then open or restore
            Func<Func<Database>, Database> act = openOrRestore =>
            {
                int wasOpened = opened.Count, wasClosed = closed;
                Assert.True(databases.GetExclusiveAccess(null));
                databases.CloseDatabase();
                Until(() => closed > wasClosed);
                Assert.NotEqual(DatabaseAccessibility.Ok, databases.GetCurrentDatabase().Accessibility);
                openOrRestore();
                Until(() => opened.Count > wasOpened);
                databases.YieldExclusiveAccess(null);
                return databases.GetCurrentDatabase();
            };
            byte[] backup = null;
            Pump(() =>
            {
                act(() => databases.RestoreDatabase("Talrelia_Sales", true));
                act(() => databases.RestoreDatabase("Talrelia_Staff", true));
                Assert.Subset(new HashSet<string>(databases.GetDatabases().Select(d => d.DatabaseName)), new HashSet<string> { "Talrelia_Sales", "Talrelia_Staff" });
                Assert.Equal("Talrelia_Sales", act(() => databases.OpenDatabase("Talrelia_Sales")).DatabaseName);

                Assert.True(databases.GetExclusiveAccess(null));
                int handle = databases.BackupDatabase();
                Until(() => backups.Any(b => b.BackupHandle == handle));
                databases.YieldExclusiveAccess(null);
                string backupFile = backups.Single(b => b.BackupHandle == handle).FileId;
                var bytes = new List<byte>();
                for (byte[] chunk; (chunk = databases.ReadFileChunk(backupFile, bytes.Count)).Length > 0;)
                {
                    bytes.AddRange(chunk);
                }
                databases.FinishFileRead(backupFile);
                backup = bytes.ToArray();
                Database restored = act(() =>
                {
                    string upload = databases.StartFileWrite();
                    databases.WriteChunk(upload, backup);
                    return databases.RestoreDatabase("Talrelia_SalesCopy", true, upload);
                });
                Assert.Equal("Talrelia_SalesCopy", restored.DatabaseName);
                Assert.Equal(DatabaseAccessibility.Ok, restored.Accessibility);

                Assert.True(databases.GetExclusiveAccess(null));
                databases.DeleteDatabases(new List<string> { "Talrelia_Staff" });
                databases.YieldExclusiveAccess(null);
                Assert.DoesNotContain(databases.GetDatabases(), d => d.DatabaseName == "Talrelia_Staff");
                databases.Dispose();
            });
            Assert.NotEmpty(backup);
        }

        [Fact]
        public void ReplyToMessagesReturnsAtOnceWithTheMessagesFound()
        {
            using (var registration = new PersonRegistrationServiceSendOnlyProxy("PersonRegistrationServiceClient"))
            using (var database = new DatabaseAccessServiceProxy("DatabaseAccessServiceClient"))
            using (var mailbox = new MailboxServiceSendOnlyProxy("MailboxServiceClient"))
            {
                var person = new Person { FirstName = "Cy", LastName = "Cedar" };
                person.Identities.Add(new SmartcardIdentity { SmartcardUid = 4711, IsActive = true });
                registration.UpdatePeople(new List<Person> { person });
                int identityId = registration.GetIdentities().Single(i => i.IsActive && i is SmartcardIdentity && ((SmartcardIdentity)i).SmartcardUid == 4711).IdentityId;
                List<Message> messages = database.SaveMessages(new List<Message> { new Message { IdentityId = identityId, MessageText = "When is lunch?" } });

                var watch = Stopwatch.StartNew();
                mailbox.ReplyToMessages(messages.Select(m => m.MessageId).ToList(), "At noon", false);

                // a missing operation waits the whole send timeout (a minute) before the reply returns
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), watch.Elapsed.ToString());
                Assert.Equal("When is lunch?", Assert.Single(database.GetMessagesByMessageIds(messages.Select(m => m.MessageId).ToList())).MessageText);
            }
        }

        [Fact]
        public void PollRoundOpensAndClosesThroughTheAgendaModule()
        {
            var container = new UnityContainer();
            var agenda = (AgendaServiceProxyModule)Registered<IAgendaService>(container, typeof(AgendaServiceProxyModule));
            var events = container.Resolve<IEventAggregator>();
            int? started = null, stopped = null;
            events.GetEvent<PollRoundStartedEvent>().Subscribe(id => started = id);
            events.GetEvent<PollRoundStoppedEvent>().Subscribe(id => stopped = id);
            Pump(() =>
            {
                agenda.StartPollRound();
                Until(() => started != null);
                agenda.StopPollRound(started.Value);
                Until(() => stopped != null);
                agenda.Dispose();
            });
            Assert.Equal(started, stopped);
        }
    }
}
