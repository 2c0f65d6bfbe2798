using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using APIInterfaces;
using HubConnectionManager;
using Microsoft.Practices.Composite.Events;
using Talrelia.Modules.Shared.Events;
using Xunit;

namespace HubContracts.Tests
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class InterfaceInformationService : IAPIInterfaceInformation
    {
        private readonly Version _version;

        public InterfaceInformationService(Version version) { _version = version; }

        public InterfaceInformation GetInterfaceInformation()
        {
            return new InterfaceInformation { APIVersion = _version, HubUid = "hub:1", DisplayName = "Hub" };
        }
    }

    public class HubConnectionTests
    {
        [Theory]
        [InlineData(0, HubConnectionState.HubConnectionStates.Connected)]
        [InlineData(1, HubConnectionState.HubConnectionStates.NotConnected)]
        public void PublishesWhetherTheHubVersionFits(int majorsAhead, HubConnectionState.HubConnectionStates expected)
        {
            string address = Loopback.FreeAddress();
            Version hubVersion = new Version(VersionConstants.APIInterfaceVersion.Major + majorsAhead, VersionConstants.APIInterfaceVersion.Minor);
            ServiceHost host = Loopback.Host(new InterfaceInformationService(hubVersion), typeof(IAPIInterfaceInformation), address + "apiInformation");
            try
            {
                EventAggregator aggregator = new EventAggregator();
                BlockingCollection<HubConnectionState> states = new BlockingCollection<HubConnectionState>();
                aggregator.GetEvent<HubConnectionEvent>().Subscribe(states.Add);

                new HubConnection(aggregator).AttemptToConnect(address);

                HubConnectionState state;
                Assert.True(states.TryTake(out state, 10000));
                Assert.Equal(HubConnectionState.HubConnectionStates.Attempting, state.State);
                Assert.True(states.TryTake(out state, 10000));
                Assert.Equal(expected, state.State);
                Assert.Equal(address, state.Address);
            }
            finally
            {
                host.Abort();
            }
        }
    }
}
