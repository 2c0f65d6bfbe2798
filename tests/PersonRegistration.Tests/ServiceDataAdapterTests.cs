using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Microsoft.Practices.Composite.Events;
using Programs;
using Talrelia.Data;
using Talrelia.Modules;
using Talrelia.Modules.PersonRegistrationModule;
using Talrelia.Services;
using Xunit;

namespace PersonRegistration.Tests
{
    /// <summary>
    /// Talrelia.Modules.PersonRegistrationServiceProxyModule's adapter, connected as the meeting manager connects it, against the services program as the README starts it, in a
    /// process of its own (its PersonRegistration stand-in; no hub answers at the HubEndpoints given).
    /// </summary>
    public class ServiceDataAdapterTests : IDisposable
    {
        private readonly EventAggregator _events = new EventAggregator();
        private readonly string _server = "localhost:" + ProgramProcess.FreePort();
        private readonly ProgramProcess _services;
        private readonly ServiceDataAdapter _adapter;

        public ServiceDataAdapterTests()
        {
            _services = new ProgramProcess("stubs/TalreliaServices/bin/Debug/TalreliaServicesStandIn.exe", new Dictionary<string, string>
            {
                { "BaseAddress", "net.tcp://" + _server }, { "HubEndpoints", "net.tcp://127.0.0.1:" + ProgramProcess.FreePort() + "/TalreliaHub/" }
            });
            _services.WaitFor("Talrelia services at");
            // Mono looks the configuration's contract name up in every loaded assembly; its first look fails on Talrelia.Modules.PersonRegistrationModule, whose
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
            _services.Dispose();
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
        // across an edit, and an identity issued to someone else is refused, the message (Talrelia.Modules.PersonRegistrationModule's) naming the person.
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
            var refused = _adapter.UpdatePeople(new List<Person> { twin });
            Assert.Equal(Talrelia.Modules.PersonRegistrationModule.UpdatePersonError.ResultCode.IdentityAlreadyIssued, Assert.Single(refused.Errors).Result);
            Assert.Equal("Ada Twin: the identity is already issued to another attendee. ada", ErrorMessageGenerator.GetErrorString(refused, 1));
        }

        // Handset numbers for the selected people, as Talrelia.Modules.PersonRegistrationModule registers them (PersonRegistrationViewModel's RegisterSelectedHandsetIndex):
        // numbered on from the highest number of those not selected, in one save, where a selected person may take the number another gives up.
        [Fact]
        public void SelectedPeopleAreRenumberedTogether()
        {
            var people = new[] { "Ada Lovelace", "Alan Turing", "Grace Hopper" }.Select((name, i) =>
            {
                var person = new Person { FirstName = name.Split(' ')[0], LastName = name.Split(' ')[1] };
                person.Identities.Add(new HandsetIndexIdentity { HandsetIndex = i + 1, IsActive = true });
                return person;
            }).ToList();
            Assert.Empty(_adapter.UpdatePeople(people).Errors);
            Func<Person, int> number = p => ((HandsetIndexIdentity)p.GetActiveIdentity(typeof(HandsetIndexIdentity))).HandsetIndex;
            List<Person> selected = _adapter.GetPeople(false).Where(p => p.FirstName != "Alan").ToList();

            int max = _adapter.GetPeople(false).Where(p => p.FirstName == "Alan").Max(number);
            List<Person> peopleToSave = selected.Select(p => p.Clone()).ToList();
            peopleToSave.ForEach(p => ((HandsetIndexIdentity)p.GetActiveIdentity(typeof(HandsetIndexIdentity))).HandsetIndex = ++max);
            var ret = _adapter.UpdatePeople(peopleToSave);

            Assert.Equal("", ErrorMessageGenerator.GetErrorString(ret, 2));
            Assert.Equal(new[] { "Ada Lovelace 3", "Alan Turing 2", "Grace Hopper 4" }, _adapter.GetPeople(false).Select(p => p.DisplayName + " " + number(p)).OrderBy(s => s));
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
