namespace Talrelia.Services
{
    /// <summary>
    /// Message Action Service Proxy Send Only
    /// </summary>
    public class MessageActionServiceSendOnlyProxy : MessageActionServiceProxy, IMessageActionServiceEvents
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="endpointConfigurationName">Endpoint configuration name</param>
        public MessageActionServiceSendOnlyProxy(string endpointConfigurationName)
        {
            this.Initialize((IMessageActionServiceEvents)this, endpointConfigurationName);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Message action service status changed 
        /// </summary>
        /// <param name="status">Messagegroup action service status</param>
        public void ServiceStatusChanged(MessageActionServiceStatus status)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Message session started
        /// </summary>
        /// <param name="session">Session</param>
        /// <param name="messages">Messagegroup groups</param>
        public void MessagingSessionStarted(Talrelia.Data.Session session, System.Collections.Generic.List<Talrelia.Data.Message> messages)
        {
			throw new System.NotImplementedException();
		}

        /// <summary>
        /// Messagegroup session stopped
        /// </summary>
        public void MessagingSessionStopped()
        {
			throw new System.NotImplementedException();
		}

        /// <summary>
        /// Messaging action started
        /// </summary>
        /// <param name="action">Messaging action</param>
        public void MessagingStarted(Talrelia.Data.MessageAction action)
        {
			throw new System.NotImplementedException();
        }

        /// <summary>
        /// Messaging action stopped
        /// </summary>
        /// <param name="actionId">Action identifier</param>
        public void MessagingStopped(int actionId)
        {
			throw new System.NotImplementedException();
		}

        /// <summary>
        /// Message received
        /// </summary>
        /// <param name="actionId">Action identifier</param>
        /// <param name="messages">Received messages</param>
        public void MessagesReceived(int actionId, System.Collections.Generic.List<Talrelia.Data.Message> messages)
        {
			throw new System.NotImplementedException();
		}

        /// <summary>
        /// Messagegroup deleted
        /// </summary>
        /// <param name="messageIds">Messagegroup identifier</param>
        public void MessagesDeleted(System.Collections.Generic.List<int> messageIds)
        {
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Messages updated
		/// </summary>
		/// <param name="messages">Updated messages</param>
		public void MessagesUpdated(System.Collections.Generic.List<Talrelia.Data.Message> messages)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Messagegroup edited
		/// </summary>
		/// <param name="messageIds">Edited messages</param>
		public void MessagesEdited(System.Collections.Generic.List<int> messageIds)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Service initialisation status changed
		/// </summary>
		/// <param name="status">Service initialisation status</param>
		/// <param name="serviceName">Service name</param>
		public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
		{
			throw new System.NotImplementedException();
		}

        /// <summary>
        /// Messagegroup folders updated
        /// </summary>
        /// <param name="msgFolders">Updated Messagegroup folders</param>
        public void MessageFoldersUpdated(System.Collections.Generic.List<Talrelia.Data.MessageFolder> msgFolders)
		{
			throw new System.NotImplementedException();
		}

        /// <summary>
        /// Deleting a Messagegroup folder 
        /// </summary>
        /// <param name="messageFolderId">Messagegroup folder identifier</param>
        public void MessageFolderDeleted(int messageFolderId)
        {
			throw new System.NotImplementedException();
		}

        /// <summary>
        /// Updating messages in a Messagegroup folder
        /// </summary>
        /// <param name="messageIds">Moved message identifiers</param>
        /// <param name="toMessageFolderId">Target Messagegroup folder identifier</param>
        /// <param name="fromMessageFolderId">Source Messagegroup folder identifier</param>
        public void MessagesMoved(System.Collections.Generic.List<int> messageIds, int toMessageFolderId, int? fromMessageFolderId)
		{
			throw new System.NotImplementedException();
		}

        /// <summary>
        /// Resetting the Messagegroup action service
        /// </summary>
        public void MessageActionServiceReset()
        {
			throw new System.NotImplementedException();
		}

        #endregion
    }

    /// <summary>
    /// Messagegroup action service proxy
    /// </summary>
    public class MessageActionServiceProxy : SubscriptionServiceProxyBase<IMessageActionSubscriptionService, IMessageActionServiceEvents>, IMessageActionServiceProxy
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public MessageActionServiceProxy()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="callbackInstance">Callback instance</param>
        /// <param name="endpointConfigurationName">Endpoint configuration name</param>
        public MessageActionServiceProxy(IMessageActionServiceEvents callbackInstance, string endpointConfigurationName)
            : base(callbackInstance, endpointConfigurationName)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="callbackInstance">Callback instance</param>
        /// <param name="endpointConfigurationName">Endpoint configuration name</param>
        /// <param name="remoteAddress">Remote service address</param>
        public MessageActionServiceProxy(IMessageActionServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress)
            : base(callbackInstance, endpointConfigurationName, remoteAddress + "/MessageActionService")
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Enable service calls
        /// </summary>
        /// <param name="isEnabled">True - enable service calls, false - disable service calls</param>
        public void Enable(bool isEnabled)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { isEnabled });
        }

        /// <summary>
        /// Get Messagegroup action service status
        /// </summary>
        /// <returns>Messagegroup action service status</returns>
        public MessageActionServiceStatus GetServiceStatus()
        {
            return this.Invoke<MessageActionServiceStatus>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        /// <summary>
        /// Get current Messagegroup action
        /// </summary>
        /// <returns>Messagegroup action</returns>
        public Talrelia.Data.MessageAction GetCurrentMessageAction()
        {
            return this.Invoke<Talrelia.Data.MessageAction>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        /// <summary>
        /// Get list of all Messagegroups
        /// </summary>
        /// <returns>List of Messagegroups</returns>
        public System.Collections.Generic.List<Talrelia.Data.Message> GetMessages()
        {
            return this.Invoke<System.Collections.Generic.List<Talrelia.Data.Message>>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public Talrelia.Data.Message GetMessage(int messageId)
        {
            return this.Invoke<Talrelia.Data.Message>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageId });
        }

        public System.Collections.Generic.List<Talrelia.Data.Message> GetMessagesInFolder(int messageFolderId)
        {
            return this.Invoke<System.Collections.Generic.List<Talrelia.Data.Message>>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageFolderId });
        }



        /// <summary>
        /// Start receiving Messagegroups
        /// </summary>
        public void StartMessaging()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        /// <summary>
        /// Stop receiving Messagegroups
        /// </summary>
        public void StopMessaging()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        /// <summary>
        /// Lock application to device
        /// </summary>
        /// <param name="locked">True - lock, false - unlock</param>
        public void LockToDevice(bool locked)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { locked });
        }

        /// <summary>
        /// Delete Messagegroups
        /// </summary>
        /// <param name="messageIds">List of Messagegroups identifiers</param>
        public void DeleteMessages(System.Collections.Generic.List<int> messageIds)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageIds });
        }

        /// <summary>
        /// Update Messagegroups
        /// </summary>
		  /// <param name="messages">Updated Messagegroups</param>
		  public void UpdateMessages(System.Collections.Generic.List<Talrelia.Data.Message> messages)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messages });
        }

		/// <summary>
		/// Get service initialisation status
		/// </summary>
		/// <returns>Service initialisation status</returns>
		public ServiceInitialisationStatus GetServiceInitialisationStatus()
		{
			return this.Invoke<ServiceInitialisationStatus>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
		}

		/// <summary>
		/// Get service version
		/// </summary>
		/// <returns>Service version</returns>
		public System.Version GetServiceVersion()
		{
			return this.Invoke<System.Version>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
		}

		/// <summary>
		/// Subscribe to other services
		/// </summary>
		public void SubscribeToOtherServices()
		{
			this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
		}

		/// <summary>
		/// Open service
		/// </summary>
		public void OpenService()
		{
			this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
		}

		/// <summary>
		/// Unsubscribes from all subscriptions
		/// </summary>
		public void UnsubscribeAll()
		{
			this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
		}

		/// <summary>
		/// Close the service
		/// </summary>
		public void CloseService()
		{
			this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
		}


        /// <summary>
        /// Update a message folder
        /// </summary>
        /// <param name="messageFolder">The message folder to be updated</param>
        public void UpdateMessageFolder(Data.MessageFolder messageFolder)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageFolder });
        }

        /// <summary>
        /// Deletes a message folder 
        /// </summary>
        /// <param name="messageFolderId">The identifier of the message folder to deleted</param>
        public void DeleteMessageFolder(int messageFolderId)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageFolderId });
        }

        /// <summary>
        /// Get all Messagegroup folders
        /// </summary>
        /// <returns>List Messagegroup folders</returns>
        public System.Collections.Generic.List<Talrelia.Data.MessageFolder> GetMessageFolders()
        {
            return this.Invoke<System.Collections.Generic.List<Talrelia.Data.MessageFolder>>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        /// <summary>
        /// Checks if there any messages in a message folder
        /// </summary>
        /// <param name="messageFolderId">Message folder identifier</param>
        /// <returns>Boolean: is the message folder empty</returns>
        public bool IsMessageFolderEmpty(int messageFolderId)
        {
            return this.Invoke<bool>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageFolderId });
        }

        public void ArchiveMessagesThenDeleteMessageFolder(int messageFolderIdToBeDeleted)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageFolderIdToBeDeleted });
        }

        /// <summary>
        /// Update messages in a Messagegroup folder
        /// </summary>
        /// <param name="messageIds">Identifiers of the messages to move</param>
        /// <param name="toMessageFolderId">Target Messagegroup folder identifier</param>
        public void MoveMessages(System.Collections.Generic.List<int> messageIds, int toMessageFolderId)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageIds, toMessageFolderId });
        }

        #endregion

        public void Subscribe(MessageActionServiceSubscriptionTopics topic, string subscriberName)
        {
            base.Subscribe(topic, subscriberName);
        }
    }
}
