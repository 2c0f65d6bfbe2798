namespace Talrelia.Services
{
    using System;
    using System.Collections.Generic;

    using Talrelia.Data;

    /// <summary>
    /// A constructed proxy for the <see cref="IDatabaseManagerService"/> service that only sends requests.
    /// </summary>
    public class DatabaseManagerServiceSendOnlyProxy : DatabaseManagerServiceProxy,
                                                       IDatabaseManagerServiceEvents
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseManagerServiceSendOnlyProxy"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">
        /// The endpoint configuration name.
        /// </param>
        public DatabaseManagerServiceSendOnlyProxy(string endpointConfigurationName)
        {
            Initialize(this, endpointConfigurationName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseManagerServiceSendOnlyProxy"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">
        /// The endpoint configuration name.
        /// </param>
        /// <param name="remoteAddress">
        /// The remote address.
        /// </param>
        public DatabaseManagerServiceSendOnlyProxy(string endpointConfigurationName, string remoteAddress)
        {
            Initialize(this, endpointConfigurationName, remoteAddress + "/DatabaseManagerService");
        }

        #endregion

        #region Implementation of IDatabaseManagerServiceEvents

        /// <summary>
        /// The database closing.
        /// </summary>
        /// <param name="database">
        /// The database.
        /// </param>
        public void DatabaseClosing(Database database)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The database inaccessible.
        /// </summary>
        /// <param name="database">
        /// The database.
        /// </param>
        public void DatabaseInaccessible(Database database)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The database opened.
        /// </summary>
        /// <param name="database">
        /// The database.
        /// </param>
        public void DatabaseOpened(Database database)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The services have opened meeting successfully.
        /// </summary>
        /// <param name="database">
        /// The database.
        /// </param>
        public void ServicesHaveOpenedMeetingSuccessfully(Database database)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Implementation of IServiceStatusEvents

        /// <summary>
        /// The database closed.
        /// </summary>
        public void DatabaseClosed()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The database delete completed.
        /// </summary>
        /// <param name="handle">
        /// Completed delete handle.
        /// </param>
        /// <param name="numDeleted">
        /// The num deleted.
        /// </param>
        /// <param name="numFailed">
        /// The num failed.
        /// </param>
        /// <param name="errorMessages">
        /// The error messages.
        /// </param>
        public void DatabaseDeleteCompleted(int handle, int numDeleted, int numFailed, List<string> errorMessages)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The database backup completed.
        /// </summary>
        /// <param name="handle">
        /// The handle.
        /// </param>
        /// <param name="succeeded">
        /// The succeeded.
        /// </param>
        /// <param name="errorMessage">
        /// The error message.
        /// </param>
        /// <param name="fileId">
        /// The file id.
        /// </param>
        public void DatabaseBackupCompleted(int handle, bool succeeded, string errorMessage, string fileId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The service initialisation status changed.
        /// </summary>
        /// <param name="status">
        /// The status.
        /// </param>
        /// <param name="serviceName">
        /// The service name.
        /// </param>
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
