/*
 * Request/reply proxy that creates one channel lazily from the named endpoint configuration,
 * shares it across calls and replaces it once it faults; operations are called by name through
 * OperationInvoker.
 */
using System;
using System.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Base of the request/reply service proxies: a channel from an endpoint configuration, opened on first use.
    /// </summary>
    public abstract class ServiceProxyBase<TService> : IDisposable where TService : class
    {
        private readonly ChannelFactory<TService> _factory;
        private TService _channel;

        protected ServiceProxyBase(string endpointConfigurationName)
        {
            _factory = new ChannelFactory<TService>(endpointConfigurationName);
        }

        public CommunicationState State
        {
            // Before the first call no channel exists, so the factory's state is reported.
            get { return _channel == null ? _factory.State : ((ICommunicationObject)_channel).State; }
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
            TService channel;
            // The factory doubles as the lock; only channel creation is guarded and the call
            // itself runs outside it, so concurrent calls share one channel.
            lock (_factory)
            {
                // A faulted channel cannot be reused: it is aborted and replaced, and the new one
                // opens itself on its first call.
                if (_channel == null || ((ICommunicationObject)_channel).State == CommunicationState.Faulted)
                {
                    if (_channel != null)
                    {
                        ((ICommunicationObject)_channel).Abort();
                    }
                    _channel = _factory.CreateChannel();
                }
                channel = _channel;
            }
            // Find reflects on every call.
            return OperationInvoker.Invoke(OperationInvoker.Find(typeof(TService), operationName), channel, args);
        }

        public void Close()
        {
            lock (_factory)
            {
                if (_channel != null)
                {
                    OperationInvoker.CloseOrAbort((ICommunicationObject)_channel);
                }
                OperationInvoker.CloseOrAbort(_factory);
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
