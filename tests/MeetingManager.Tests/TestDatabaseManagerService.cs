using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Talrelia.Data;
using Talrelia.Services;

namespace MeetingManager.Tests
{
    /// <summary>
    /// A meeting host's database manager with a fixed set of databases, hosted on a free loopback port.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class TestDatabaseManagerService : IDatabaseManagerSubscriptionService, IDisposable
    {
        private readonly ServiceHost _host;
        public readonly List<Database> Databases = new List<Database>();
        public readonly List<string> Calls = new List<string>();
        public int MajorVersion = 3;
        public IDatabaseManagerServiceEvents Subscriber;

        public TestDatabaseManagerService()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Server = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _host = new ServiceHost(this);
            _host.AddServiceEndpoint(typeof(IDatabaseManagerSubscriptionService), new NetTcpBinding(SecurityMode.None), "net.tcp://" + Server + "/DatabaseManagerService");
            _host.Open();
        }

        /// <summary>
        /// The host name as the meeting manager takes it ("127.0.0.1:port").
        /// </summary>
        public string Server { get; private set; }

        public void Dispose()
        {
            _host.Abort();
        }

        private Database Find(string name)
        {
            lock (Calls)
            {
                Calls.Add(name);
            }
            return Databases.Find(d => d.DatabaseName == name) ?? new Database { DatabaseName = name, Accessibility = DatabaseAccessibility.DoesNotExist };
        }

        public Database GetDatabaseInfo(string databaseName) { return Find(databaseName); }
        public Database GetCurrentDatabase() { return Databases.Count > 0 ? Databases[0] : null; }
        public List<Database> GetDatabases() { return Databases; }
        public ServiceInitialisationStatus GetServiceInitialisationStatus() { return ServiceInitialisationStatus.Open; }
        public Version GetServiceVersion() { return new Version(MajorVersion, 0); }
        public void Subscribe(DatabaseManagerServiceSubscriptionTopics topic, string subscriberName) { Subscriber = OperationContext.Current.GetCallbackChannel<IDatabaseManagerServiceEvents>(); }
        public void UnsubscribeFromAllTopics() { }
        public bool AmISubscribed() { return Subscriber != null; }
        public bool GetExclusiveAccess(Guid? g) { return true; }
        public void YieldExclusiveAccess(Guid? g) { }

        public Database RestoreDatabase(string databaseName, bool openNow, string fileId) { throw new NotSupportedException(); }
        public Database OpenDatabase(string connection) { throw new NotSupportedException(); }
        public void CloseDatabase() { throw new NotSupportedException(); }
        public int DeleteDatabases(List<string> databaseNames) { throw new NotSupportedException(); }
        public void DatabaseClosingActionsComplete(string subscriberName) { throw new NotSupportedException(); }
        public void DatabaseOpenedActionsComplete(string subscriberName) { throw new NotSupportedException(); }
        public int BackupDatabase() { throw new NotSupportedException(); }
        public string StartFileWrite() { throw new NotSupportedException(); }
        public void WriteChunk(string fileId, byte[] chunk) { throw new NotSupportedException(); }
        public byte[] ReadFileChunk(string fileId, long position) { throw new NotSupportedException(); }
        public void FinishFileRead(string fileId) { throw new NotSupportedException(); }
        public void InitialiseState() { throw new NotSupportedException(); }
        public void SubscribeToOtherServices() { throw new NotSupportedException(); }
        public void UnsubscribeAll() { throw new NotSupportedException(); }
        public void OpenService() { throw new NotSupportedException(); }
        public void CloseService() { throw new NotSupportedException(); }
    }
}
