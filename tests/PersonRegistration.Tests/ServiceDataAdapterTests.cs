using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Microsoft.Practices.Composite.Events;
using Talrelia.Data;
using Talrelia.Modules;
using Talrelia.Modules.PersonRegistrationModule;
using Talrelia.Services;
using TalreliaServicesStandIn;
using Xunit;

namespace PersonRegistration.Tests
{
    /// <summary>076's adapter, connected as the meeting manager connects it, against the PersonRegistration stand-in (stubs/TalreliaServices).</summary>
    public class ServiceDataAdapterTests : IDisposable
    {
        private readonly ServiceHost _host = new ServiceHost(new PersonRegistrationStandIn());
        private readonly EventAggregator _events = new EventAggregator();
        private readonly string _server;
        private readonly ServiceDataAdapter _adapter;

        public ServiceDataAdapterTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _server = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _host.AddServiceEndpoint(typeof(IPersonRegistrationSubscriptionStandIn), new NetTcpBinding(SecurityMode.None), "net.tcp://" + _server + "/PersonRegistrationService");
            _host.Open();
            // Mono looks the configuration's contract name up in every loaded assembly; its first look fails on 019, whose
            // WPF references are missing here, and the later ones succeed: the first look is made here
            try
            {
                new DuplexChannelFactory<IPersonRegistrationSubscriptionService>(new InstanceContext(this), "PersonRegistrationServiceClient");
            }
            catch (System.Reflection.ReflectionTypeLoadException)
            {
            }
            _adapter = new ServiceDataAdapter(_events);
            _events.GetEvent<EndpointAddressChangedEvent>().Publish(_server);
        }

        public void Dispose()
        {
            _host.Abort();
        }

        // An add comes back as PersonsChanged.
        [Fact]
        public void AdapterReceivesPeopleChangedAfterAnAdd()
        {
            int changedTransaction = 0;
            List<Person> changedPeople = null;
            var changed = new ManualResetEvent(false);
            _adapter.PersonsChanged += (transaction, people) =>
            {
                changedTransaction = transaction;
                changedPeople = people;
                changed.Set();
            };

            var ret = _adapter.UpdatePeople(new List<Person> { new Person { FirstName = "Ada", LastName = "Lovelace" } });

            Assert.NotNull(ret);
            Assert.Equal(ServiceConnectorError.NoError, _adapter.Error);
            Assert.True(changed.WaitOne(5000));
            Assert.Equal(ret.TransactionId, changedTransaction);
            Assert.Equal("Lovelace", Assert.Single(changedPeople).LastName);
            Assert.NotEqual(0, changedPeople[0].PersonId);
        }

        // The register's columns (identity types) and attribute settings show; a person keeps the ids of the identities kept
        // across an edit, and an identity issued to someone else is refused.
        [Fact]
        public void AdapterAddsAndEditsPeopleWithHandsetIndexesCredentialsAndAttributes()
        {
            Assert.All(_adapter.GetValidIdentityTypes(), type => Assert.True(type.Item2, type.Item1.Name));
            _adapter.UpdateRegistrationActions(new List<RegistrationAction> { new RegistrationAction { ActionId = 1, Name = "Table" } });
            _events.GetEvent<EndpointAddressChangedEvent>().Publish(_server);
            Assert.Equal("Table", Assert.Single(_adapter.GetRegistrationActions()).Name);

            var ada = new Person { FirstName = "Ada", LastName = "Lovelace" };
            ada.Identities.Add(new HandsetIndexIdentity { HandsetIndex = 12, IsActive = true });
            ada.Identities.Add(new UsernamePasswordIdentity { Username = "ada", Password = "engine", IsActive = true });
            ada.Responses.Add(new RegistrationResponse { ActionId = 1, Value = "7" });
            Assert.Empty(_adapter.UpdatePeople(new List<Person> { ada }).Errors);
            ada = Assert.Single(_adapter.GetPeople(false));
            int credentials = ada.Identities.OfType<UsernamePasswordIdentity>().Single().IdentityId;

            ada.LastName = "King";
            ada.Identities.OfType<HandsetIndexIdentity>().Single().IsActive = false;
            ada.Identities.Add(new HandsetIndexIdentity { HandsetIndex = 13, IsActive = true });
            _adapter.UpdatePeople(new List<Person> { ada });
            Person edited = Assert.Single(_adapter.GetPeople(false));
            Assert.Equal("King", edited.LastName);
            Assert.Equal(credentials, edited.Identities.OfType<UsernamePasswordIdentity>().Single().IdentityId);
            Assert.Equal(13, edited.Identities.OfType<HandsetIndexIdentity>().Single(i => i.IsActive).HandsetIndex);
            Assert.Equal("7", Assert.Single(edited.Responses).Value);

            var twin = new Person { FirstName = "Ada", LastName = "Twin" };
            twin.Identities.Add(new UsernamePasswordIdentity { Username = "ada", Password = "x", IsActive = true });
            Assert.Equal(Talrelia.Modules.PersonRegistrationModule.UpdatePersonError.ResultCode.IdentityAlreadyIssued, Assert.Single(_adapter.UpdatePeople(new List<Person> { twin }).Errors).Result);
        }

        // Excel import replaces the register: the adapter hears a reset and lists only the people imported.
        [Fact]
        public void ReplacePeopleAsExcelImportDoes()
        {
            _adapter.UpdatePeople(new List<Person> { new Person { FirstName = "Old", LastName = "Entry" } });
            _events.GetEvent<MeetingConnectedEvent>().Publish(new MeetingConnectedData());
            var reset = new ManualResetEvent(false);
            _adapter.DataSourceReset += () => reset.Set();
            var grace = new Person { FirstName = "Grace", LastName = "Hopper" };
            grace.Identities.Add(new HandsetIndexIdentity { HandsetIndex = 5, IsActive = true });

            var ret = _adapter.ReplacePeople(new List<Person> { grace });

            Assert.Empty(ret.Errors);
            Assert.True(reset.WaitOne(5000));
            Assert.Equal("Hopper", Assert.Single(_adapter.GetPeople(true)).LastName);
        }
    }
}
