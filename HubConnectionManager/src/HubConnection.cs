/*
 * Probes a hub address and reports the outcome as HubConnectionEvent states on the event
 * aggregator. It publishes Attempting, picks a WCF binding from the address scheme, reads the
 * hub's API version from its apiInformation service, and publishes Connected or NotConnected. Any
 * exception schedules another attempt ten seconds later on a background task.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using APIInterfaces;
using APIStatusProxy;
using Microsoft.Practices.Composite.Events;
using Talrelia.Modules.Shared.Events;

namespace HubConnectionManager
{
    public class HubConnection
    {
        private readonly IEventAggregator _eventAggregator;

        public HubConnection(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// A pass that throws publishes only Attempting; its final state comes from a later retry.
        /// </summary>
        public void AttemptToConnect(String fullAddress)
        {
            try
            {
                _eventAggregator.GetEvent<HubConnectionEvent>().Publish(new HubConnectionState(HubConnectionState.HubConnectionStates.Attempting,
                                                                                                fullAddress));
                
                Binding binding = null;

                // Only named-pipe and TCP schemes get a binding, and TCP runs with security mode
                // None; any other scheme leaves binding null and ends in NotConnected.
                if (fullAddress.StartsWith("net.pipe://"))
                    binding = new NetNamedPipeBinding();
                else if (fullAddress.StartsWith("net.tcp://"))
                    binding = new NetTcpBinding { Security = new NetTcpSecurity { Mode = SecurityMode.None } };

                if (binding != null)
                {
                    // The suffix is appended with no separator, so fullAddress must already end
                    // with one for the path to resolve.
                    var serviceEndpoint = new EndpointAddress(new Uri(fullAddress + "apiInformation"), EndpointIdentity.CreateSpnIdentity(string.Empty));
                    var channelProxy = new APIInterfaceInformationProxy(binding, serviceEndpoint);
                    InterfaceInformation interfaceInformation = channelProxy.GetInterfaceInformation();
                    Version interfaceVersion = interfaceInformation.APIVersion;

                    // Major must match exactly and the hub's minor may not exceed the local one:
                    // with local 2.3, hub 2.1 passes while 2.4 or 3.0 fails.
                    var compatibleApiVersion = interfaceVersion.Major == VersionConstants.APIInterfaceVersion.Major &&
                                               interfaceVersion.Minor <= VersionConstants.APIInterfaceVersion.Minor;

                    if (compatibleApiVersion)
                        _eventAggregator.GetEvent<HubConnectionEvent>().Publish(new HubConnectionState(HubConnectionState.HubConnectionStates.Connected,
                                                                                                        fullAddress));
                    else
                        _eventAggregator.GetEvent<HubConnectionEvent>().Publish(new HubConnectionState(HubConnectionState.HubConnectionStates.NotConnected,
                                                                                                        fullAddress));
                }
                else
                    _eventAggregator.GetEvent<HubConnectionEvent>().Publish(new HubConnectionState(HubConnectionState.HubConnectionStates.NotConnected,
                                                                                                    fullAddress));
            }
            catch
            {
                // Each failed pass re-enters AttemptToConnect on a pool thread, so failures keep
                // chaining new attempts with no cap on their number.
                Task.Factory.StartNew(() =>
                                          {
                                              Thread.Sleep(10000);
                                              AttemptToConnect(fullAddress);
                                          });
            }
        }
    }
}
