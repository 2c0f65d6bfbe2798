/*
 * Client-side jobs run against the services program: the meeting manager's database lifecycle, a
 * mailbox reply and an agenda poll round. The proxy modules report through a Unity container's
 * event aggregator, and the test counts or records those events. The work runs inside Pump,
 * because the modules relay their callbacks on the test thread's dispatcher. Without Pump, the
 * Until waits here would never see an event arrive. The meeting test keeps the order the meeting
 * manager needs: take exclusive access, close, open or restore, then yield.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Talrelia.CALExtensions;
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
            container.RegisterInstance<IMeetingMessageViewModel>(new MessagePanel());
            var databases = (DatabaseManagerServiceProxyModule)Registered<IDatabaseManagerService>(container, typeof(DatabaseManagerServiceProxyModule));
            var events = container.Resolve<IEventAggregator>();
            // These collections are filled by the module's event handlers; the act helper and the
            // backup check wait on them to see each close, open and backup completion.
            var opened = new List<Database>();
            int closed = 0;
            var backups = new List<DatabaseBackupCompletedEventPayload>();
            events.GetEvent<ServicesHaveOpenedMeetingSuccessfullyEvent>().Subscribe(d => opened.Add(d));
            events.GetEvent<DatabaseClosedEvent>().Subscribe(o => closed++);
            events.GetEvent<DatabaseBackupCompletedEvent>().Subscribe(p => { lock (backups) backups.Add(p); });
            // as DatabaseHelper.DoAction (Talrelia.Modules.MeetingManager) does it: exclusive access, close the current meeting, then open or restore
            Func<Func<Database>, Database> act = openOrRestore =>
            {
                // The counts are read before anything changes, so the waits below need a new close
                // and a new open, not one left over from an earlier step.
                int wasOpened = opened.Count, wasClosed = closed;
                Assert.True(databases.GetExclusiveAccess(null));
                databases.CloseDatabase();
                Until(() => closed > wasClosed);
                // After the close the current database must no longer be Ok, which shows the close
                // took effect before the open or restore runs.
                Assert.NotEqual(DatabaseAccessibility.Ok, databases.GetCurrentDatabase().Accessibility);
                openOrRestore();
                Until(() => opened.Count > wasOpened);
                databases.YieldExclusiveAccess(null);
                return databases.GetCurrentDatabase();
            };
            // The temporary file receives the backup copied from the services and is then restored
            // from; it is deleted once Pump returns.
            string saved = Path.GetTempFileName();
            var wizard = new Wizard();
            var helper = new DatabaseHelper(null, container, Dispatcher.CurrentDispatcher);
            // DatabaseHelper's private _parent is set to the Wizard by reflection, so the helper's
            // reports reach this test: HideWizard marks completion, and ShowMessagePanel throws
            // with the title and message.
            typeof(DatabaseHelper).GetField("_parent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(helper, wizard);
            Pump(() =>
            {
                // Both meetings are restored first, so both names exist before they are listed,
                // opened and deleted.
                act(() => databases.RestoreDatabase("Talrelia_Sales", true));
                act(() => databases.RestoreDatabase("Talrelia_Staff", true));
                // Assert.Subset only requires both names to be present, since other databases may
                // already be listed.
                Assert.Subset(new HashSet<string>(databases.GetDatabases().Select(d => d.DatabaseName)), new HashSet<string> { "Talrelia_Sales", "Talrelia_Staff" });
                Assert.Equal("Talrelia_Sales", act(() => databases.OpenDatabase("Talrelia_Sales")).DatabaseName);

                // a backup as the meeting manager makes it (Talrelia.Modules.MeetingManager ExecuteBackupMeeting: it keeps the handle once the call returns, then
                // yields; OnDatabaseBackupComplete takes only the completion under that handle and, on a host that is not this machine,
                // reads the file in chunks to where the user asked), then a restore from that file (Talrelia.Modules.MeetingManager DatabaseHelper)
                using (var proxy = new DatabaseManagerServiceSendOnlyProxy("DatabaseManagerServiceClient", "net.tcp://" + _fixture.Server) { RetryOpen = false })
                {
                    // The backup is taken on a separate send-only connection with RetryOpen off,
                    // as the meeting manager makes it, while the module keeps its own
                    // subscription.
                    Assert.True(proxy.GetExclusiveAccess(null));
                    int backupHandle = proxy.BackupDatabase();
                    // For a second, while this connection still holds exclusive access, no backup
                    // completion may be published.
                    Thread.Sleep(1000);
                    Assert.Empty(backups);
                    // Access is yielded first and the topics dropped after; the completion that
                    // follows is then caught by the module's subscription and lands in backups.
                    proxy.YieldExclusiveAccess(null);
                    proxy.UnsubscribeFromAllTopics();
                    Until(() => backups.Count > 0);
                    // The one completion must carry the handle that BackupDatabase returned.
                    Assert.Equal(backupHandle, backups.Single().BackupHandle);
                    string backupFile = backups[0].FileId;
                    using (var file = File.Create(saved))
                    {
                        // Each read asks from the file's current length, which grows with every
                        // write, and an empty chunk ends the copy. For example, a first chunk of N
                        // bytes is read from offset 0, the next from offset N.
                        for (byte[] chunk; (chunk = proxy.ReadFileChunk(backupFile, file.Length)).Length > 0;)
                        {
                            file.Write(chunk, 0, chunk.Length);
                        }
                    }
                }
                helper.ServerName = _fixture.Server;
                helper.DatabaseName = "SalesCopy";
                // The copy is restored under the name "SalesCopy"; the assertion below expects the
                // database to come back as "Talrelia_SalesCopy".
                helper.Restore(saved);
                // HideWizard is how the helper says the restored meeting is open, so the hidden
                // wizard marks the end of the restore.
                Until(() => wizard.Hidden);
                Database restored = databases.GetCurrentDatabase();
                Assert.Equal("Talrelia_SalesCopy", restored.DatabaseName);
                Assert.Equal(DatabaseAccessibility.Ok, restored.Accessibility);

                // Deleting needs exclusive access, as opening and restoring do, and the access is
                // yielded straight afterwards.
                Assert.True(databases.GetExclusiveAccess(null));
                databases.DeleteDatabases(new List<string> { "Talrelia_Staff" });
                databases.YieldExclusiveAccess(null);
                Assert.DoesNotContain(databases.GetDatabases(), d => d.DatabaseName == "Talrelia_Staff");
                // The module is disposed inside Pump, while the dispatcher is still running.
                databases.Dispose();
            });
            // The temporary backup copy is removed after the pumped work has finished.
            File.Delete(saved);
        }

        /// <summary>The meeting manager's view model (WPF) as DatabaseHelper reports to it: the wizard hides once the meeting is open.</summary>
        private class Wizard : IMeetingManagerViewModel
        {
            /// <summary>
            /// Hidden is set by the helper on another thread and read by Until in the pumped work,
            /// so it is volatile.
            /// </summary>
            public volatile bool Hidden;
            public void HideWizard() { Hidden = true; }
            // Talrelia.Modules.MeetingManager's IsLocalMachine takes "localhost:<port>" for another machine
            public bool IsLocalMachine(string machineName) { return false; }
            /// <summary>
            /// Any message panel means the helper hit an error, and throwing makes the test fail
            /// with the helper's title and message.
            /// </summary>
            public bool ShowMessagePanel(string title, string message, MeetingMessageViewModel.MeetingMessageMode mode) { throw new InvalidOperationException(title + ": " + message); }
            /// <summary>
            /// The remaining members are not used on the helper's restore path here, so they return
            /// null or do nothing.
            /// </summary>
            public IMeetingManagerView View { get { return null; } }
            public Database Database { get { return null; } }
            public ObservableCollection<MenuComponent> MenuItems { get { return null; } }
            public void Initialise() { }
            public void MoveToNewPage(WizardState ws) { }
            public void ShowLoadingPanel(string text, string subText) { }
            public void HideLoadingPanel() { }
            public void SetLoadingPanelSubMessage(string message) { }
            public void DisplayWizardFromStart(bool userRequest) { }
            public void DisconnectUIsAndProxyModules() { }
            public void ConnectUIsAndProxyModules(string serverName) { }
            public string GetServerDisplayName(string serverName) { return serverName; }
            public string GetDatabaseDisplayName() { return null; }
            public void ExecuteCreateMeeting(object param) { }
            public void ExecuteJoinMeeting(object param) { }
            public void ExecuteOpenExistingMeeting(object param) { }
            public void ExecuteDeleteMeeting(object param) { }
            public void ExecuteBackupMeeting(object param) { }
            public void ExecuteRestoreMeeting(object param) { }
            public void ExecuteMirrorMeeting(object param) { }
            public void ExecuteSummaryMeeting(object param) { }
            public void ShowLDBMonitor(object param) { }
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
                // The identity id is looked up by the smartcard uid 4711 once the person is
                // stored, and the message is saved against that id.
                int identityId = registration.GetIdentities().Single(i => i.IsActive && i is SmartcardIdentity && ((SmartcardIdentity)i).SmartcardUid == 4711).IdentityId;
                List<Message> messages = database.SaveMessages(new List<Message> { new Message { IdentityId = identityId, MessageText = "When is lunch?" } });

                var watch = Stopwatch.StartNew();
                // Only the call itself is timed, from the stopwatch start to its return.
                mailbox.ReplyToMessages(messages.Select(m => m.MessageId).ToList(), "At noon", false);

                // a missing operation waits the whole send timeout (a minute) before the reply returns
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), watch.Elapsed.ToString());
                // Replying leaves the stored message and its text as they were.
                Assert.Equal("When is lunch?", Assert.Single(database.GetMessagesByMessageIds(messages.Select(m => m.MessageId).ToList())).MessageText);
            }
        }

        [Fact]
        public void PollRoundOpensAndClosesThroughTheAgendaModule()
        {
            var container = new UnityContainer();
            // The agenda module is resolved through the container, so its poll round events come
            // from that container's event aggregator.
            var agenda = (AgendaServiceProxyModule)Registered<IAgendaService>(container, typeof(AgendaServiceProxyModule));
            var events = container.Resolve<IEventAggregator>();
            // Both ids stay null until their events arrive; they are set in handlers and read by
            // the Until waits.
            int? started = null, stopped = null;
            events.GetEvent<PollRoundStartedEvent>().Subscribe(id => started = id);
            events.GetEvent<PollRoundStoppedEvent>().Subscribe(id => stopped = id);
            Pump(() =>
            {
                // StartPollRound returns no id; the id arrives with PollRoundStartedEvent and is
                // then passed to StopPollRound.
                agenda.StartPollRound();
                Until(() => started != null);
                agenda.StopPollRound(started.Value);
                Until(() => stopped != null);
                // The module is disposed inside Pump, before the dispatcher frame ends.
                agenda.Dispose();
            });
            // The stopped event must name the same round that was started.
            Assert.Equal(started, stopped);
        }
    }
}
