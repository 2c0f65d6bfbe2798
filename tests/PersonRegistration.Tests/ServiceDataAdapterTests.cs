using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Microsoft.Practices.Composite.Events;
using Talrelia.Data;
using Talrelia.Modules;
using Talrelia.Modules.PersonRegistrationModule;
using Talrelia.Services;
using Xunit;

namespace PersonRegistration.Tests
{
    public class ServiceDataAdapterTests
    {
        // 076 connects to the meeting's service when the endpoint changes; an add comes back as PersonsChanged.
        [Fact]
        public void AdapterReceivesPeopleChangedAfterAnAdd()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string server = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var host = new ServiceHost(new PersonRegistrationStandIn());
            host.AddServiceEndpoint(typeof(IPersonRegistrationSubscriptionService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + server + "/PersonRegistrationService");
            host.Open();
            try
            {
                var eventAggregator = new EventAggregator();
                var adapter = new ServiceDataAdapter(eventAggregator);
                eventAggregator.GetEvent<EndpointAddressChangedEvent>().Publish(server);

                int changedTransaction = 0;
                List<Person> changedPeople = null;
                var changed = new ManualResetEvent(false);
                adapter.PersonsChanged += (transaction, people) =>
                {
                    changedTransaction = transaction;
                    changedPeople = people;
                    changed.Set();
                };

                var ret = adapter.UpdatePeople(new List<Person> { new Person { FirstName = "Ada", LastName = "Lovelace" } });

                Assert.NotNull(ret);
                Assert.Equal(ServiceConnectorError.NoError, adapter.Error);
                Assert.True(changed.WaitOne(5000));
                Assert.Equal(ret.TransactionId, changedTransaction);
                Assert.Equal("Lovelace", Assert.Single(changedPeople).LastName);
                Assert.NotEqual(0, changedPeople[0].PersonId);
            }
            finally
            {
                host.Abort();
            }
        }
    }
}
