namespace Talrelia.Services
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using Talrelia.Data;

    /// <summary>
    /// A constructed proxy for the <see cref="IDatabaseManagerService"/> service.
    /// </summary>
    public class DatabaseManagerServiceProxy : SubscriptionServiceProxyBase<IDatabaseManagerSubscriptionService, IDatabaseManagerServiceEvents>,
                                               IDatabaseManagerServiceProxy
    {
        /// <summary>
        /// The guid.
        /// </summary>
        private Guid? _guid = Guid.NewGuid();

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseManagerServiceProxy"/> class.
        /// </summary>
        public DatabaseManagerServiceProxy()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseManagerServiceProxy"/> class.
        /// </summary>
        /// <param name="callbackInstance">
        /// The callback instance.
        /// </param>
        /// <param name="endpointConfigurationName">
        /// The endpoint configuration name.
        /// </param>
        public DatabaseManagerServiceProxy(IDatabaseManagerServiceEvents callbackInstance, string endpointConfigurationName)
            : base(callbackInstance, endpointConfigurationName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseManagerServiceProxy"/> class.
        /// </summary>
        /// <param name="callbackInstance">
        /// The callback instance.
        /// </param>
        /// <param name="endpointConfigurationName">
        /// The endpoint configuration name.
        /// </param>
        /// <param name="remoteAddress">
        /// The remote address.
        /// </param>
        public DatabaseManagerServiceProxy(IDatabaseManagerServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress)
            : base(callbackInstance, endpointConfigurationName, remoteAddress + "/DatabaseManagerService")
        {
        }

        /// <summary>
        /// The get databases.
        /// </summary>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        public List<Database> GetDatabases()
        {
            return this.Invoke<List<Database>>(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        /// <summary>
        /// The restore database.
        /// </summary>
        /// <param name="databaseName">
        /// The database name.
        /// </param>
        /// <param name="openNow">
        /// The open now.
        /// </param>
        /// <param name="fileId">
        /// The file id.
        /// </param>
        /// <returns>
        /// The <see cref="Database"/>.
        /// </returns>
        public Database RestoreDatabase(string databaseName, bool openNow, string fileId = null)
        {
            object[] objArray = new object[] { databaseName, openNow, fileId };
            return this.Invoke<Database>(MethodBase.GetCurrentMethod().Name, objArray);
        }

        /// <summary>
        /// The open database.
        /// </summary>
        /// <param name="connection">
        /// The connection.
        /// </param>
        /// <returns>
        /// The <see cref="Database"/>.
        /// </returns>
        public Database OpenDatabase(string connection)
        {
            object[] objArray = new object[] { connection };
            return this.Invoke<Database>(MethodBase.GetCurrentMethod().Name, objArray);
        }

        /// <summary>
        /// The close database.
        /// </summary>
        public void CloseDatabase()
        {
            this.Invoke(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        /// <summary>
        /// The get current database.
        /// </summary>
        /// <returns>
        /// The <see cref="Database"/>.
        /// </returns>
        public Database GetCurrentDatabase()
        {
            return this.Invoke<Database>(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        /// <summary>
        /// The delete databases.
        /// </summary>
        /// <param name="databaseNames">
        /// The database names.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int DeleteDatabases(List<string> databaseNames)
        {
            object[] objArray = new object[] { databaseNames };
            return this.Invoke<int>(MethodBase.GetCurrentMethod().Name, objArray);
        }

        /// <summary>
        /// The database closing actions complete.
        /// </summary>
        /// <param name="subscriberName">
        /// The subscriber name.
        /// </param>
        public void DatabaseClosingActionsComplete(string subscriberName)
        {
            object[] objArray = new object[] { subscriberName };
            this.Invoke(MethodBase.GetCurrentMethod().Name, objArray);
        }

        /// <summary>
        /// The database opened actions complete.
        /// </summary>
        /// <param name="subscriberName">
        /// The subscriber name.
        /// </param>
        public void DatabaseOpenedActionsComplete(string subscriberName)
        {
            object[] objArray = new object[] { subscriberName };
            this.Invoke(MethodBase.GetCurrentMethod().Name, objArray);
        }

        /// <summary>
        /// The get database info.
        /// </summary>
        /// <param name="databaseName">
        /// The database name.
        /// </param>
        /// <returns>
        /// The <see cref="Database"/>.
        /// </returns>
        public Database GetDatabaseInfo(string databaseName)
        {
            object[] objArray = new object[] { databaseName };
            return this.Invoke<Database>(MethodBase.GetCurrentMethod().Name, objArray);
        }

        /// <summary>
        /// The backup database.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int BackupDatabase()
        {
            return this.Invoke<int>(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        /// <summary>
        /// The start file write.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string StartFileWrite()
        {
            return this.Invoke<string>(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        /// <summary>
        /// The write chunk.
        /// </summary>
        /// <param name="fileId">
        /// The file id.
        /// </param>
        /// <param name="chunk">
        /// The chunk.
        /// </param>
        public void WriteChunk(string fileId, byte[] chunk)
        {
            object[] objArray = new object[] { fileId, chunk };
            this.Invoke(MethodBase.GetCurrentMethod().Name, objArray);
        }

        /// <summary>
        /// The read file chunk.
        /// </summary>
        /// <param name="fileId">
        /// The file id.
        /// </param>
        /// <param name="position">
        /// The position.
        /// </param>
        /// <returns>
        /// The <see cref="byte[]"/>.
        /// </returns>
        public byte[] ReadFileChunk(string fileId, long position)
        {
            object[] objArray = new object[] { fileId, position };
            return this.Invoke<byte[]>(MethodBase.GetCurrentMethod().Name, objArray);
        }

        /// <summary>
        /// The finish file read.
        /// </summary>
        /// <param name="fileId">
        /// The file id.
        /// </param>
        public void FinishFileRead(string fileId)
        {
            object[] objArray = new object[] { fileId };
            this.Invoke(MethodBase.GetCurrentMethod().Name, objArray);
        }

        /// <summary>
        /// The get exclusive access.
        /// </summary>
        /// <param name="g">
        /// The g.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool GetExclusiveAccess(Guid? g = null)
        {
            object[] objArray = new object[] { !g.HasValue ? this._guid : g };
            return this.Invoke<bool>(MethodBase.GetCurrentMethod().Name, objArray);
        }

        /// <summary>
        /// The yield exclusive access.
        /// </summary>
        /// <param name="g">
        /// The g.
        /// </param>
        public void YieldExclusiveAccess(Guid? g = null)
        {
            object[] objArray = new object[] { !g.HasValue ? this._guid : g };
            this.Invoke(MethodBase.GetCurrentMethod().Name, objArray);
        }

        #region Implementation of IServiceStatus

        /// <summary>
        /// The initialise state.
        /// </summary>
        public void InitialiseState()
        {
            this.Invoke(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        /// <summary>
        /// The get service initialisation status.
        /// </summary>
        /// <returns>
        /// The <see cref="ServiceInitialisationStatus"/>.
        /// </returns>
        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            return this.Invoke<ServiceInitialisationStatus>(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        /// <summary>
        /// The get service version.
        /// </summary>
        /// <returns>
        /// The <see cref="Version"/>.
        /// </returns>
        public Version GetServiceVersion()
        {
            return this.Invoke<Version>(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        #endregion

        /// <summary>
        /// The subscribe to other services.
        /// </summary>
        public void SubscribeToOtherServices()
        {
            this.Invoke(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        #region Implementation of ISubscriptionService

        /// <summary>
        /// The open service.
        /// </summary>
        public void OpenService()
        {
            this.Invoke(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        /// <summary>
        /// The unsubscribe all.
        /// </summary>
        public void UnsubscribeAll()
        {
            this.Invoke(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        /// <summary>
        /// The close service.
        /// </summary>
        public void CloseService()
        {
            this.Invoke(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        /// <summary>
        /// The subscribe.
        /// </summary>
        /// <param name="topic">
        /// The topic.
        /// </param>
        /// <param name="subscriberName">
        /// The subscriber name.
        /// </param>
        public void Subscribe(DatabaseManagerServiceSubscriptionTopics topic, string subscriberName)
        {
            base.Subscribe(topic, subscriberName);
        }

        #endregion
    }
}
