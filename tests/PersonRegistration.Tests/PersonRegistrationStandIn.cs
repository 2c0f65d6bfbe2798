using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Talrelia.Data;
using Talrelia.Services;

namespace PersonRegistration.Tests
{
    // In-memory person registration service for the tests: stores people, numbers transactions and calls back subscribers.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class PersonRegistrationStandIn : IPersonRegistrationSubscriptionService
    {
        private readonly List<Person> _people = new List<Person>();
        private readonly List<KeyValuePair<PersonRegistrationServiceSubscriptionTopics, IPersonRegistrationServiceEvents>> _subscribers =
            new List<KeyValuePair<PersonRegistrationServiceSubscriptionTopics, IPersonRegistrationServiceEvents>>();
        private int _lastTransactionId;
        private int _lastPersonId;

        public void Subscribe(PersonRegistrationServiceSubscriptionTopics topic, string subscriberName)
        {
            _subscribers.Add(new KeyValuePair<PersonRegistrationServiceSubscriptionTopics, IPersonRegistrationServiceEvents>(
                topic, OperationContext.Current.GetCallbackChannel<IPersonRegistrationServiceEvents>()));
        }

        public void UnsubscribeFromAllTopics()
        {
            var callback = OperationContext.Current.GetCallbackChannel<IPersonRegistrationServiceEvents>();
            _subscribers.RemoveAll(s => s.Value == callback);
        }

        public bool AmISubscribed()
        {
            var callback = OperationContext.Current.GetCallbackChannel<IPersonRegistrationServiceEvents>();
            return _subscribers.Any(s => s.Value == callback);
        }

        public List<string> GetSupportedIdentityTypes()
        {
            return new List<string> { typeof(HandsetIndexIdentity).FullName, typeof(UsernamePasswordIdentity).FullName };
        }

        public List<Person> GetPeople(bool includeDeleted)
        {
            return _people.Where(p => includeDeleted || !p.IsDeleted).ToList();
        }

        public List<RegistrationAction> GetRegistrationActions()
        {
            return new List<RegistrationAction>();
        }

        public UpdatePersonReturn UpdatePeople(List<Person> people)
        {
            int transactionId = ++_lastTransactionId;
            foreach (Person person in people)
            {
                if (person.PersonId == 0)
                {
                    person.PersonId = ++_lastPersonId;
                }
                _people.RemoveAll(p => p.PersonId == person.PersonId);
                _people.Add(person);
            }
            foreach (var subscriber in _subscribers.Where(s => s.Key == PersonRegistrationServiceSubscriptionTopics.PeopleUpdated))
            {
                subscriber.Value.PeopleUpdated(transactionId, people);
            }
            return new UpdatePersonReturn { TransactionId = transactionId, Errors = new List<UpdatePersonError>() };
        }

        public List<Identity> GetIdentities() { throw new NotSupportedException(); }
        public void UpdateRegistrationActions(List<RegistrationAction> regActions) { throw new NotSupportedException(); }
        public UpdatePersonReturn ReplacePeople(List<Person> people) { throw new NotSupportedException(); }
        public void StartPersonSelfRegistration() { throw new NotSupportedException(); }
        public void StopPersonSelfRegistration() { throw new NotSupportedException(); }
        public bool IsPersonSelfRegistrationStarted() { throw new NotSupportedException(); }
        public List<Person> GetPersonFromIdentity(Identity ident, bool includeDeleted) { throw new NotSupportedException(); }
        public Identity FindIdentity(Identity ident) { throw new NotSupportedException(); }
        public Person GetPersonFromPersonId(int personId) { throw new NotSupportedException(); }
        public List<Identity> GetOrCreateIdentities(List<Identity> identities) { throw new NotSupportedException(); }
        public ServiceInitialisationStatus GetServiceInitialisationStatus() { throw new NotSupportedException(); }
        public Version GetServiceVersion() { throw new NotSupportedException(); }
        public void SubscribeToOtherServices() { throw new NotSupportedException(); }
        public void UnsubscribeAll() { throw new NotSupportedException(); }
        public void OpenService() { throw new NotSupportedException(); }
        public void CloseService() { throw new NotSupportedException(); }
    }
}
