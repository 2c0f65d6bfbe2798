/*
 * Duplex proxy whose GetChannel alone makes channels: it opens one when none is open, replays each
 * remembered Subscribe on it and, while RetryOpen is set, retries every second. Call aborts a
 * channel broken by a transport error and the Faulted handler reopens in the background, both
 * leading back to GetChannel. Close and Abort set _closed, which stops retries and new calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Base of the duplex proxies between the Talrelia services. The channel is opened on first use (retrying while
    /// RetryOpen is set); the topics subscribed through it are remembered and subscribed again on a new channel after
    /// a fault.
    /// </summary>
    public abstract class SubscriptionServiceProxyBase<TService, TCallback> : ISubscriptionServiceProxy, ISubscriptionService
        where TService : class
        where TCallback : class
    {
        /// <summary>
        /// GetChannel sleeps this long between open attempts while holding _lock, so other callers
        /// wait through the same interval.
        /// </summary>
        private static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Guards _channel and _factory; GetChannel takes the _topics lock only briefly inside it,
        /// and nothing takes the two the other way round.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Each successful Subscribe adds a pair, duplicates included, and each pair is sent again
        /// on every new channel.
        /// </summary>
        private readonly List<KeyValuePair<Enum, string>> _topics = new List<KeyValuePair<Enum, string>>();
        private DuplexChannelFactory<TService> _factory;
        private TCallback _callback;
        private string _endpointConfigurationName;
        private EndpointAddress _remoteAddress;
        private TService _channel;
        private volatile bool _closed;

        /// <summary>
        /// Leaves _factory null: a subclass using this constructor must call Initialize before any
        /// call, Open, Abort or event subscription.
        /// </summary>
        protected SubscriptionServiceProxyBase()
        {
            RetryOpen = true;
        }

        protected SubscriptionServiceProxyBase(TCallback callbackInstance, string endpointConfigurationName)
            : this()
        {
            Initialize(callbackInstance, endpointConfigurationName);
        }

        protected SubscriptionServiceProxyBase(TCallback callbackInstance, string endpointConfigurationName, string remoteAddress)
            : this()
        {
            Initialize(callbackInstance, endpointConfigurationName, remoteAddress);
        }

        public bool RetryOpen { get; set; }

        protected void Initialize(TCallback callbackInstance, string endpointConfigurationName)
        {
            _callback = callbackInstance;
            _endpointConfigurationName = endpointConfigurationName;
            _factory = CreateFactory();
        }

        protected void Initialize(TCallback callbackInstance, string endpointConfigurationName, string remoteAddress)
        {
            // Set before the two-argument Initialize because CreateFactory reads it; null keeps
            // the address from the configuration.
            _remoteAddress = new EndpointAddress(remoteAddress);
            Initialize(callbackInstance, endpointConfigurationName);
        }

        private DuplexChannelFactory<TService> CreateFactory()
        {
            // Each factory gets a new InstanceContext around the same callback object, so
            // callbacks on a replacement channel still reach it.
            InstanceContext callbackContext = new InstanceContext(_callback);
            DuplexChannelFactory<TService> factory = _remoteAddress == null
                ? new DuplexChannelFactory<TService>(callbackContext, _endpointConfigurationName)
                : new DuplexChannelFactory<TService>(callbackContext, _endpointConfigurationName, _remoteAddress);
            InheritedCallbackOperations.Add(factory.Endpoint.Contract);
            return factory;
        }

        protected void Invoke(string operationName, params object[] args)
        {
            Call(operationName, args);
        }

        protected T Invoke<T>(string operationName, params object[] args)
        {
            return OperationInvoker.Result<T>(Call(operationName, args));
        }

        private object Call(string operationName, object[] args)
        {
            TService channel = GetChannel();
            try
            {
                // A FaultException is a CommunicationException but means the service answered, so
                // the filter leaves the channel alone for it; transport errors abort it, and the
                // next GetChannel sees it is not Opened and starts over.
                return OperationInvoker.Invoke(OperationInvoker.Find(typeof(TService), operationName), channel, args);
            }
            catch (Exception exception) when (!(exception is FaultException) &&
                (exception is CommunicationException || exception is TimeoutException || exception is IOException))
            {
                // the channel is broken though it may still say Opened (Mono): the next call opens a new one and renews the topics
                ((ICommunicationObject)channel).Abort();
                throw;
            }
        }

        protected void Subscribe(Enum topic, string subscriberName)
        {
            // The topic is remembered only after the call succeeds, so a Subscribe that throws is
            // not replayed on a later channel.
            Invoke("Subscribe", topic, subscriberName);
            lock (_topics)
            {
                _topics.Add(new KeyValuePair<Enum, string>(topic, subscriberName));
            }
        }

        public void UnsubscribeFromAllTopics()
        {
            lock (_topics)
            {
                // Cleared before the call, so even if the call fails a later reopen does not
                // subscribe again.
                _topics.Clear();
            }
            Invoke("UnsubscribeFromAllTopics");
        }

        /// <summary>Unsubscribes without waiting for a host that has gone (a faulted channel is not retried), then disposes.</summary>
        public void UnsubscribeFromAllTopicsAndDispose()
        {
            // With retries off, GetChannel throws at the first failed open instead of looping, and
            // the swallowed exception lets Dispose still run.
            RetryOpen = false;
            try
            {
                UnsubscribeFromAllTopics();
            }
            catch (Exception)
            {
            }
            Dispose();
        }

        public bool AmISubscribed()
        {
            return Invoke<bool>("AmISubscribed");
        }

        private TService GetChannel()
        {
            // Opening and replaying run entirely under the lock, so concurrent callers wait and
            // then get the channel it opened.
            lock (_lock)
            {
                if (_closed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                if (_channel != null && ((ICommunicationObject)_channel).State == CommunicationState.Opened)
                {
                    return _channel;
                }
                if (_channel != null)
                {
                    // the factory and callback context of a broken channel go with it: start afresh
                    ((ICommunicationObject)_channel).Abort();
                    _channel = null;
                    _factory.Abort();
                    _factory = CreateFactory();
                }

                while (true)
                {
                    TService channel = _factory.CreateChannel();
                    try
                    {
                        ((ICommunicationObject)channel).Open();
                        List<KeyValuePair<Enum, string>> topics;
                        lock (_topics)
                        {
                            // A copy, so the _topics lock is not held during the network calls
                            // below.
                            topics = new List<KeyValuePair<Enum, string>>(_topics);
                        }
                        foreach (KeyValuePair<Enum, string> topic in topics)
                        {
                            // Not Subscribe or Invoke: they would re-enter GetChannel, which with
                            // _channel still null would open yet another channel, and would add
                            // each pair to _topics a second time.
                            OperationInvoker.Invoke(OperationInvoker.Find(typeof(TService), "Subscribe"), channel, new object[] { topic.Key, topic.Value });
                        }
                    }
                    catch (Exception exception) when (exception is CommunicationException || exception is TimeoutException)
                    {
                        ((ICommunicationObject)channel).Abort();
                        // A FaultException from a replayed Subscribe is a CommunicationException
                        // too, so it also leads here; other exceptions leave the loop without a
                        // retry.
                        _factory.Abort();
                        _factory = CreateFactory();
                        // The factory is already replaced, so a later call after this throw starts
                        // clean; Close setting _closed mid-loop ends retries after the current
                        // failed attempt.
                        if (!RetryOpen || _closed)
                        {
                            throw;
                        }
                        Thread.Sleep(RetryInterval);
                        continue;
                    }

                    ((ICommunicationObject)channel).Faulted += ChannelFaulted;
                    _channel = channel;
                    return channel;
                }
            }
        }

        private void ChannelFaulted(object sender, EventArgs e)
        {
            // a subscriber that only listens would otherwise hear no more: renew its topics on a new channel
            bool subscribed;
            lock (_topics)
            {
                subscribed = _topics.Count > 0;
            }
            // A proxy with no topics is left to reopen lazily on its next call.
            if (subscribed && RetryOpen && !_closed)
            {
                // Moved off the thread raising Faulted because GetChannel may retry indefinitely;
                // a failure is dropped since the next call reopens anyway.
                Task.Run(() =>
                {
                    try
                    {
                        GetChannel();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        #region ICommunicationObject

        public CommunicationState State
        {
            get
            {
                // Read once so the null check and the State read use the same channel while
                // GetChannel may replace it.
                TService channel = _channel;
                if (_closed)
                {
                    return CommunicationState.Closed;
                }
                return channel == null ? CommunicationState.Created : ((ICommunicationObject)channel).State;
            }
        }

        public void Open()
        {
            GetChannel();
        }

        public void Open(TimeSpan timeout)
        {
            GetChannel();
        }

        public void Close()
        {
            // Set first, so new GetChannel calls throw ObjectDisposedException and a running retry
            // loop stops.
            _closed = true;
            TService channel = _channel;
            // the close handshake of a duplex session can stall until its timeout (seen under Mono): the caller does not wait for it
            Task.Run(() =>
            {
                if (channel != null)
                {
                    OperationInvoker.CloseOrAbort((ICommunicationObject)channel);
                }
                // _factory is read when the task runs, so a factory replaced since Close started
                // is the one closed.
                OperationInvoker.CloseOrAbort(_factory);
            });
        }

        public void Close(TimeSpan timeout)
        {
            Close();
        }

        public void Abort()
        {
            _closed = true;
            TService channel = _channel;
            if (channel != null)
            {
                ((ICommunicationObject)channel).Abort();
            }
            _factory.Abort();
        }

        public IAsyncResult BeginOpen(AsyncCallback callback, object state)
        {
            return Begin(Open, callback, state);
        }

        public IAsyncResult BeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return Begin(Open, callback, state);
        }

        /// <summary>
        /// Wait rethrows a failed open wrapped in AggregateException.
        /// </summary>
        public void EndOpen(IAsyncResult result)
        {
            ((Task)result).Wait();
        }

        public IAsyncResult BeginClose(AsyncCallback callback, object state)
        {
            return Begin(Close, callback, state);
        }

        public IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return Begin(Close, callback, state);
        }

        public void EndClose(IAsyncResult result)
        {
            ((Task)result).Wait();
        }

        private static IAsyncResult Begin(Action action, AsyncCallback callback, object state)
        {
            // A Task is an IAsyncResult whose AsyncState is state, and the continuation hands the
            // callback that same task, so the End methods can cast it back.
            Task task = Task.Factory.StartNew(s => action(), state);
            if (callback != null)
            {
                task.ContinueWith(t => callback(t));
            }
            return task;
        }

        public event EventHandler Closed
        {
            // Handlers attach to the factory current at the time; a factory later replaced by
            // GetChannel does not carry them over.
            add { _factory.Closed += value; }
            remove { _factory.Closed -= value; }
        }

        public event EventHandler Closing
        {
            add { _factory.Closing += value; }
            remove { _factory.Closing -= value; }
        }

        public event EventHandler Faulted
        {
            add { _factory.Faulted += value; }
            remove { _factory.Faulted -= value; }
        }

        public event EventHandler Opened
        {
            add { _factory.Opened += value; }
            remove { _factory.Opened -= value; }
        }

        public event EventHandler Opening
        {
            add { _factory.Opening += value; }
            remove { _factory.Opening -= value; }
        }

        #endregion

        public virtual void Dispose()
        {
            Close();
        }
    }
}
