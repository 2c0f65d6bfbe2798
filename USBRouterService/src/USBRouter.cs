using System;
using System.Collections.Generic;

namespace USBRouterService
{
    public delegate List<byte[]> TimedMessageSupplierCallback();
    public delegate byte[] BackgroundMessageSupplierCallback();
    public delegate byte[] ResponseMessageSupplierCallback();

    public interface IUSBRouterService
    {
        void MonitorInterface(string interfaceGuid, IConnectionListCallback callbackInstance);
        void AddGuaranteedRateCallback(int intervalMs, TimedMessageSupplierCallback callbackMethod);
        void AddResponsePriorityCallback(uint retries, ResponseMessageSupplierCallback callbackMethod);
        void AddBackgroundPriorityCallback(BackgroundMessageSupplierCallback callbackMethod);
        void SubscribeForInboundMessages(byte messageFeature, IMessageCallback callbackInstance);
        void SubscribeForAllInboundMessages(IMessageCallback callbackInstance);
    }

    public class USBRouter : IUSBRouterService, IDisposable
    {
        private Dictionary<string, USBConnectionManager> _usbConnectionManagerMap;
        private Dictionary<string, IConnectionListCallback> _connectionSubscriberMap;
        private Dictionary<byte, List<IMessageCallback>> _messageSubscriberMap;
        private Dictionary<uint, byte> _prevMessages;
        private List<TimedMessageSupplier> _timedMessageSuppliers = new List<TimedMessageSupplier>();
        private List<BackgroundMessageSupplier> _backgroundMessageSuppliers = new List<BackgroundMessageSupplier>();
        private List<ResponseMessageSupplier> _responseMessageSuppliers = new List<ResponseMessageSupplier>();
        private System.Threading.Thread _bgMessageThread;
        private bool _threadRunning;
        private Random rand = new Random();

        public USBRouter()
        {
            _usbConnectionManagerMap = new Dictionary<string, USBConnectionManager>();
            _connectionSubscriberMap = new Dictionary<string, IConnectionListCallback>();
            _messageSubscriberMap = new Dictionary<byte, List<IMessageCallback>>();
            _prevMessages = new Dictionary<uint, byte>();
            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(RateControlledMessageDispatcherThread);
            _bgMessageThread = new System.Threading.Thread(ts);
            _bgMessageThread.IsBackground = true;
            _threadRunning = true;
            _bgMessageThread.Start();
        }

        public void Dispose()
        {
            _threadRunning = false;
            foreach (USBConnectionManager manager in _usbConnectionManagerMap.Values)
            {
                manager.Dispose();
            }
        }

        public void MonitorInterface(string interfaceGuid, IConnectionListCallback callbackInstance)
        {
            // right now each interface gets it's own manager - I assume it will be most common
            lock (_usbConnectionManagerMap)
            {
                if (!_usbConnectionManagerMap.ContainsKey(interfaceGuid))
                {
                    USBConnectionManager manager = new USBConnectionManager(interfaceGuid);
                    manager.ConnectionListChangedEvent += OnConnectionListChanged;
                    manager.MessageReceivedEvent += OnMessageReceived;
                    _usbConnectionManagerMap.Add(interfaceGuid, manager);
                    _connectionSubscriberMap.Add(interfaceGuid, callbackInstance);
                    // start monitoring for usb connections
                    manager.Start();
                }
            }
        }

        void OnConnectionListChanged(string interfaceGuid, List<uint> connectionList)
        {
            {
                _connectionSubscriberMap[interfaceGuid].ConnectionListChanged(connectionList);
            }
        }

        internal void SendMessage(string interfaceGuid, byte[] message)
        {
            // this assumes that the interface has already been enabled for monitoring, otherwise this will be unable to send 
            USBConnectionManager manager;
            bool found;
            lock (_usbConnectionManagerMap)
            {
                found = _usbConnectionManagerMap.TryGetValue(interfaceGuid, out manager);
            }
            if (found)
            {
                manager.SendMessage(message);

                // this sleep can give the controller time to digest and respond from our previous message, before we send another
                System.Threading.Thread.Sleep(10);
            }
        }

        public void SubscribeForInboundMessages(byte messageFeature, IMessageCallback callbackInstance)
        {
            if (!_messageSubscriberMap.ContainsKey(messageFeature))
            {
                _messageSubscriberMap.Add(messageFeature, new List<IMessageCallback>());
            }

            _messageSubscriberMap[messageFeature].Add(callbackInstance);
        }

        public void SubscribeForAllInboundMessages(IMessageCallback callbackInstance)
        {
            // 0xff is special code for 'all features'
            if (!_messageSubscriberMap.ContainsKey(0xff))
            {
                _messageSubscriberMap.Add(0xff, new List<IMessageCallback>());
            }

            _messageSubscriberMap[0xff].Add(callbackInstance);
        }

        void OnMessageReceived(byte[] message)
        {
            // message[8] is sequence byte number - can check to make sure it's unique..
            byte feature = message[6];
            List<IMessageCallback> subscribers;
            Boolean subscriberFlag = true;

            byte prevSequenceByte = message[8];
            UInt32 hash = message[3];
            hash += (UInt32)message[2] << 8;
            hash += (UInt32)message[1] << 16;
            hash += (UInt32)message[0] << 24;
            byte T;
            if (!_prevMessages.TryGetValue(hash, out T))
            {
                _prevMessages.Add(hash, prevSequenceByte);
            }
            else
            {
                if (T == prevSequenceByte)
                {
                    subscriberFlag = false;
                }
                _prevMessages[hash] = prevSequenceByte;
            }

            if (!subscriberFlag)
                return;

            if (_messageSubscriberMap.TryGetValue(feature, out subscribers))
            {
                {
                    foreach (IMessageCallback subscriber in subscribers)
                    {
                        subscriber.OnNewMessage(message);
                    }
                }
            }
            // feature code of 0xFF denotes a subscription for ALL messages
            // message[6] is the feature code
            if (_messageSubscriberMap.TryGetValue((byte)0xff, out subscribers))
            {
                {
                    foreach (IMessageCallback subscriber in subscribers)
                    {
                        subscriber.OnNewMessage(message);
                    }
                }
            }
        }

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

        public void AddResponsePriorityCallback(uint sendAttempts, ResponseMessageSupplierCallback callbackMethod)
        {
            lock (_responseMessageSuppliers)
            {
                _responseMessageSuppliers.Add(new ResponseMessageSupplier(sendAttempts, callbackMethod));
            }
        }

        void RateControlledMessageDispatcherThread()
        {
            while (_threadRunning)
            {
                int count = 0;
                try
                {
                    // first send any guaranteed sends that are due
                    lock (_timedMessageSuppliers)
                    {
                        // for now, we only handle the case of one message dispatched per thread operation -
                        // the message is likely to result in a response, and the response will have priority scheduling, so this should
                        // be a workable solution - otherwise we run the risk of wasting 10ms for each message sent in this thread
                        DateTime timeNow = DateTime.UtcNow;
                        foreach (TimedMessageSupplier supplier in _timedMessageSuppliers)
                        {
                            if (supplier.HasExpired(timeNow))
                            {
                                count += supplier.SendMessages(this);
                                break;
                            }
                        }
                    }

                    if (count == 0)
                    {
                        // next loop through the one at a time responses - which have higher priority than the polls we use to get them
                        lock (_responseMessageSuppliers)
                        {
                            if (_responseMessageSuppliers.Count > 0)
                            {
                                ResponseMessageSupplier[] tmpSuppliers = new ResponseMessageSupplier[_responseMessageSuppliers.Count];
                                _responseMessageSuppliers.CopyTo(tmpSuppliers);

                                // randomize the order of the any elements that aren't in the expected place - the unrandomized answer is linear, which is too fair,
                                // and makes poorly written callbacks lock each other out..
                                int n = tmpSuppliers.Length;
                                while (n > 1)
                                {
                                    n--;
                                    int k = rand.Next(n + 1);
                                    ResponseMessageSupplier var = tmpSuppliers[k];
                                    tmpSuppliers[k] = tmpSuppliers[n];
                                    tmpSuppliers[n] = var;
                                }

                                foreach (ResponseMessageSupplier supplier in tmpSuppliers)
                                {
                                    if ((count += supplier.SendMessage(this)) > 0)
                                        break;
                                }
                            }
                        }
                    }

                    if (count == 0)
                    {
                        // next loop through the background callbacks that can periodically send a message
                        lock (_backgroundMessageSuppliers)
                        {
                            if (_backgroundMessageSuppliers.Count > 0)
                            {
                                BackgroundMessageSupplier[] tmpSuppliers = new BackgroundMessageSupplier[_backgroundMessageSuppliers.Count];
                                _backgroundMessageSuppliers.CopyTo(tmpSuppliers);

                                // randomize the order of the any elements that aren't in the expected place - the unrandomized answer is linear, which is too fair,
                                // and makes poorly written callbacks lock each other out..
                                int n = tmpSuppliers.Length;
                                while (n > 1)
                                {
                                    n--;
                                    int k = rand.Next(n + 1);
                                    BackgroundMessageSupplier var = tmpSuppliers[k];
                                    tmpSuppliers[k] = tmpSuppliers[n];
                                    tmpSuppliers[n] = var;
                                }

                                foreach (BackgroundMessageSupplier supplier in tmpSuppliers)
                                {
                                    if ((count += supplier.SendMessage(this)) > 0)
                                        break;
                                }
                            }
                        }
                    }
               }
                catch
                {
                }

                if (count == 0)
                {
                    System.Threading.Thread.Sleep(5);
                }
            }
        }
    }
}
