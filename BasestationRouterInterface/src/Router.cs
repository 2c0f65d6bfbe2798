/*
 * Routes base-station traffic between connection managers and in-process subscribers. SendMessage
 * writes each outbound frame to every connection manager and then pauses. Inbound frames are
 * checked for a minimum length and dropped when they repeat the previous sequence byte for the
 * same UID. The rest go to the subscribers of their feature byte and then to the subscribers of
 * every feature. A background thread makes passes in which it takes messages from at most one
 * supplier, preferring an expired timed supplier, then a response supplier, then a background one;
 * the last two are tried in shuffled order. Dispose stops the thread's loop and unhooks the
 * receive handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Talrelia.Diagnostics;

namespace BasestationRouterInterface
{
    public class Router : IBasestationRouter, IDisposable
    {
        #region Construct / Lifecycle
        /// <summary>
        /// Used only on the dispatcher thread, to shuffle the supplier copies.
        /// </summary>
        Random rand = new Random();
        /// <summary>
        /// Handlers are hooked before the dispatcher thread starts; the manager list comes from
        /// enumerating the factory.
        /// </summary>
        public Router(IConnectionManagersFactory connectionManagers) 
        {
            _messageSubscriberMap = new Dictionary<byte, List<IMessageCallback>>();
            _prevMessages = new Dictionary<uint, byte>();

            // The field initializer has already created _connectionManagers, so AddRange can run
            // here.
            _connectionManagers.AddRange(connectionManagers);
            foreach (IConnectionManager connectionManager in _connectionManagers)
            {
                connectionManager.MessageReceivedEvent += OnMessageReceived;
            }

            //bkg thread used to dispatch messages with a guaranteed rate, and also to manage response messages.
            ThreadStart threadDisStarter = new ThreadStart(RateControlledMessageDispatcherThread);
            // The flag is set before Start so the loop does not exit on its first check;
            // IsBackground keeps the thread from holding the process open.
            _bgMessageThread = new Thread(threadDisStarter);
            _bgMessageThread.IsBackground = true;
            _threadRunning = true;
            _bgMessageThread.Start();
        }

        public void Dispose()
        {
            // Clearing the flag ends the loop after its current pass and any 5 ms sleep; Dispose
            // does not wait for the thread.
            _threadRunning = false;
            foreach (IConnectionManager connectionManager in _connectionManagers)
            {
                connectionManager.MessageReceivedEvent -= OnMessageReceived;
            }
        }
        #endregion

        #region Public Api - IBasestationRouter

        /// <summary>
        /// The same bytes go to every connection manager in turn, and the caller then blocks for
        /// about 10 ms.
        /// </summary>
        public void SendMessage(byte[] message)
        {
            foreach (IConnectionManager cm in _connectionManagers)
            {
                cm.SendMessage(message);
            }

            System.Threading.Thread.Sleep(10); //sleep for the duration of one byte time so that modems don't clash.
        }

        /// <summary>
        /// Subscribing the same callback twice adds it twice, so it is called twice per message;
        /// feature 255 shares the list used for all-feature subscribers.
        /// </summary>
        public void SubscribeForInboundMessages(byte messageFeature, IMessageCallback callbackInstance)
        {
            
            if (!_messageSubscriberMap.ContainsKey(messageFeature))
            {
                Log.Info("Adding Subscription to feature {0}", messageFeature);
                _messageSubscriberMap.Add(messageFeature, new List<IMessageCallback>());
            }

            _messageSubscriberMap[messageFeature].Add(callbackInstance);
            
        }

        public void SubscribeForAllInboundMessages(IMessageCallback callbackInstance)
        {
            if (!_messageSubscriberMap.ContainsKey(MessageFeatureAllFeatures))
            {
                Log.Info("Adding Subscription to ALL FEATURES");
                _messageSubscriberMap.Add(MessageFeatureAllFeatures, new List<IMessageCallback>());
            }
            _messageSubscriberMap[MessageFeatureAllFeatures].Add(callbackInstance);
        }

        protected void OnMessageReceived(byte[] message, BasestationConnectionInfo originatingConnection)
        {
            // Bytes 0 to 8 are read below, so anything shorter than 9 bytes is dropped.
            if (message == null || message.Length < 9)
            {
                Log.Info("short message dropped, length=" + (message == null ? 0 : message.Length));
                return;
            }

            // Byte 6 selects the subscriber list.
            byte messageFeature = message[6];
            List<IMessageCallback> feature_subscribers;
            bool dispatch = true;

            // Byte 8 is the sequence number; bytes 0 to 3 form a big-endian UID, e.g. 01 02 03 04
            // gives 0x01020304.
            byte seq = message[8];
            uint uid = message[3];
            uid += (((uint)message[2])) << 8;
            uid += (((uint)message[1])) << 16;
            uid += (((uint)message[0])) << 24;
            byte prevSeq = 0;

            // The first frame from a UID records its sequence number and is always dispatched.
            if (!_prevMessages.TryGetValue(uid, out prevSeq))
            {
                _prevMessages.Add(uid, seq);
            }
            else
            {
                // Only a repeat of the immediately previous sequence number is dropped: for 5, 5
                // the second frame is dropped, while 5, 6, 5 all pass.
                if (prevSeq == seq)
                {
                    // Byte-swaps the UID for the log, e.g. 0x01020304 is logged as 0x04030201 =
                    // 67305985.
                    uint uid2 = (((uint)(uid & 0x000000FF)) << 24) + (((uint)(uid & 0x0000FF00)) << 8) + (((uint)(uid & 0x00FF0000)) >> 8) + (((uint)(uid & 0xFF000000)) >> 24);
                    Log.Info("dupe message dropped uid=" + uid2 + ", seq=" + seq);
                    dispatch = false;
                }
                // The stored sequence number is overwritten even when the frame was dropped, where
                // it is the same value.
                _prevMessages[uid] = seq;
            }

            if (!dispatch)
                return;

            //Dispatch to feature subscribers
            if (_messageSubscriberMap.TryGetValue(messageFeature, out feature_subscribers))
            {

                // Feature subscribers are called before all-feature subscribers, with the base
                // station UID and location of the connection the frame came in on.
                foreach (IMessageCallback s in feature_subscribers)
                {
                    s.OnNewMessage(message, originatingConnection.BasestationUID, originatingConnection.LocationDescription);
                }
            }
            

            //Dispatch to 'all feature' subscribers
            if (_messageSubscriberMap.TryGetValue(MessageFeatureAllFeatures, out feature_subscribers))
            {
                foreach (IMessageCallback s in feature_subscribers)
                {
                    s.OnNewMessage(message, originatingConnection.BasestationUID, originatingConnection.LocationDescription);
                }
            }      
        }

        #endregion

        #region Timed Messages
        /// <summary>
        /// Locked because the dispatcher thread iterates this list under the same lock.
        /// </summary>
        public void AddGuaranteedRateCallback(int intervalMs, TimedMessageSupplierCallback callbackMethod)
        {
            lock (_timedMessageSuppliers)
            {
                _timedMessageSuppliers.Add(new TimedMessageSupplier(intervalMs, callbackMethod));
            }
        }

        public void AddBackgroundPriorityCallback(BackgroundMessageSupplierCallback callbackMethod)
        {
            lock (_backgroundMessageSuppliers)
            {
                _backgroundMessageSuppliers.Add(new BackgroundMessageSupplier(callbackMethod));
            }
        }

        /// <summary>
        /// sendAttempts is stored in the supplier.
        /// </summary>
        public void AddResponsePriorityCallback(uint sendAttempts, ResponseMessageSupplierCallback callbackMethod)
        {
            lock (_responseMessageSuppliers)
            {
                 _responseMessageSuppliers.Add(new ResponseMessageSupplier(sendAttempts, callbackMethod));
            }
        }
        #endregion

        #region Internal Data

        /// <summary>
        /// Reserved feature key whose subscribers get every dispatched frame.
        /// </summary>
        const byte MessageFeatureAllFeatures = 255;

        List<IConnectionManager> _connectionManagers = new List<IConnectionManager>();
        Dictionary<byte, List<IMessageCallback>> _messageSubscriberMap;
        /// <summary>
        /// Last sequence number seen for each UID; an entry is added for each new UID and none are
        /// removed.
        /// </summary>
        Dictionary<uint, byte> _prevMessages;

        List<TimedMessageSupplier> _timedMessageSuppliers = new List<TimedMessageSupplier>();
        List<BackgroundMessageSupplier> _backgroundMessageSuppliers = new List<BackgroundMessageSupplier>();
        List<ResponseMessageSupplier> _responseMessageSuppliers = new List<ResponseMessageSupplier>();

        Thread _bgMessageThread;
        bool _threadRunning;


        #endregion

        #region Message Supplier Functions

        /// <summary>
        /// Each pass sends from at most one priority level, so an expired timed supplier can hold
        /// back responses and background messages for that pass.
        /// </summary>
        private void RateControlledMessageDispatcherThread()
        {
            while (_threadRunning)
            {
                int sentCount = 0;
                try
                {
                    //I/ first check all timed messages. have any expired?
                    lock (_timedMessageSuppliers)
                    {
                        // One timestamp is used for every expiry check in this pass.
                        DateTime now = DateTime.UtcNow;
                        foreach (TimedMessageSupplier tExpiredMsg in _timedMessageSuppliers)
                        {
                            if (tExpiredMsg.HasExpired(now))
                            {
                                sentCount += tExpiredMsg.SendMessages(this);
                                // Only the first expired supplier in list order is served per
                                // pass; later ones wait for the next pass.
                                break;
                            }
                        }
                    }

                    //II/ What about responses - send one.
                    if (sentCount == 0)
                    {
                        // Reached only when no timed supplier sent anything in this pass.
                        lock (_responseMessageSuppliers)
                        {
                            if (_responseMessageSuppliers.Count > 0)
                            {
                                //copy list and shuffle, so we get fair handling of all response messages
                                ResponseMessageSupplier[] copy = new ResponseMessageSupplier[_responseMessageSuppliers.Count];
                                // A Fisher-Yates shuffle of a copy, run while the lock is held;
                                // with 3 entries, index 2 is swapped with a random index from 0 to
                                // 2, then index 1 with one from 0 to 1.
                                _responseMessageSuppliers.CopyTo(copy);
                                int n = copy.Length;
                                while (n > 1)
                                {
                                    n--;
                                    int k = rand.Next(n + 1);
                                    var value = copy[k];
                                    copy[k] = copy[n];
                                    copy[n] = value;
                                }

                                // Stops at the first supplier that reports a nonzero send count;
                                // suppliers that return 0 are passed over.
                                foreach (ResponseMessageSupplier rm in copy)
                                {
                                    sentCount += rm.SendMessage(this);
                                    if (sentCount > 0)
                                        break;
                                }
                            }
                        }
                    }

                    //III/ What about background priority messages - send one.
                    if (sentCount == 0)
                    {
                        // Same shuffle and first-to-send rule as for responses, used only when
                        // neither timed nor response suppliers sent.
                        lock(_backgroundMessageSuppliers)
                        {
                            if (_backgroundMessageSuppliers.Count > 0)
                            {
                                BackgroundMessageSupplier[] copy = new BackgroundMessageSupplier[_backgroundMessageSuppliers.Count];
                                _backgroundMessageSuppliers.CopyTo(copy);
                                int n = copy.Length;
                                while (n > 1)
                                {
                                    n--;
                                    int k = rand.Next(n + 1);
                                    var value = copy[k];
                                    copy[k] = copy[n];
                                    copy[n] = value;
                                }
                                foreach (BackgroundMessageSupplier bm in copy)
                                {
                                    sentCount += bm.SendMessage(this);
                                    if (sentCount > 0)
                                        break;
                                }
                                
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // The loop carries on after an exception, with whatever sentCount had built up
                    // before it was thrown.
                    Log.Error("Exception in message dispatcher thread : " + ex);
                }

                // Sleeps only after an idle pass, so while messages are flowing the loop runs
                // again at once.
                if (sentCount == 0)
                    Thread.Sleep(5);
            }
        }
        #endregion
    }
}
