// Stand-in: the PersonRegistration server (the meeting's register of people, their identities and registration actions),
// held only as a contract and proxy. Its register is kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Talrelia.Data;
using Talrelia.Services;

namespace TalreliaServicesStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class PersonRegistrationStandIn : SubscriptionStandIn<IPersonRegistrationServiceEvents>, IPersonRegistrationSubscriptionStandIn
    {
        private readonly List<Person> _people = new List<Person>();
        private readonly List<Identity> _identities = new List<Identity>();
        private List<RegistrationAction> _registrationActions = new List<RegistrationAction>();
        private bool _selfRegistrationStarted;
        private int _lastTransactionId;
        private int _lastPersonId;

        public void Subscribe(PersonRegistrationServiceSubscriptionTopics topic, string subscriberName)
        {
            Subscribers.Subscribe(topic, subscriberName);
        }

        /// <summary>The identity types this register stores: the concrete identities of Talrelia.Data.</summary>
        public List<string> GetSupportedIdentityTypes()
        {
            return typeof(Identity).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Identity)) && !t.IsAbstract).Select(t => t.FullName).ToList();
        }

        public List<Person> GetPeople(bool includeDeleted)
        {
            return _people.Where(p => includeDeleted || !p.IsDeleted).ToList();
        }

        public List<Identity> GetIdentities()
        {
            return _identities;
        }

        public List<RegistrationAction> GetRegistrationActions()
        {
            return _registrationActions;
        }

        public void UpdateRegistrationActions(List<RegistrationAction> regActions)
        {
            _registrationActions = regActions;
            Subscribers.Publish(PersonRegistrationServiceSubscriptionTopics.RegistrationActionsUpdated, c => c.RegistrationActionsUpdated(regActions));
        }

        /// <summary>
        /// Stores the people accepted; an identity keeps its id, a new one gets the next, and one the person no longer has is
        /// ended. The changed identities are published as IdentitiesUpdated, the people as PeopleUpdated.
        /// </summary>
        public UpdatePersonReturn UpdatePeople(List<Person> people)
        {
            int transactionId = ++_lastTransactionId;
            var errors = new List<UpdatePersonError>();
            List<Person> stored = Accepted(people, errors);
            List<Identity> changed = Store(stored);
            Subscribers.Publish(PersonRegistrationServiceSubscriptionTopics.IdentitiesUpdated, c => c.IdentitiesUpdated(transactionId, changed));
            Subscribers.Publish(PersonRegistrationServiceSubscriptionTopics.PeopleUpdated, c => c.PeopleUpdated(transactionId, stored));
            return new UpdatePersonReturn { TransactionId = transactionId, Errors = errors };
        }

        /// <summary>The register becomes the people given (as an import does); subscribers hear a reset.</summary>
        public UpdatePersonReturn ReplacePeople(List<Person> people)
        {
            int transactionId = ++_lastTransactionId;
            var errors = new List<UpdatePersonError>();
            foreach (Person gone in _people.Where(p => !people.Any(n => n.PersonId == p.PersonId)).ToList())
            {
                EndIdentities(gone, new List<Identity>());
                _people.Remove(gone);
            }
            Store(Accepted(people, errors));
            List<Person> register = GetPeople(true);
            Subscribers.Publish(PersonRegistrationServiceSubscriptionTopics.PersonRegistrationServiceReset, c => c.PersonRegistrationServiceReset(register));
            return new UpdatePersonReturn { TransactionId = transactionId, Errors = errors };
        }

        /// <summary>
        /// The people of the batch, their derived names built, less those refused: a person is refused when one of their active
        /// identities is held by another in the register as the whole batch leaves it (the people accepted with the identities
        /// given, the others with those stored; a person refused keeps theirs, so the check is made again until none is refused).
        /// An identity that no person holds (one a keypad's vote created) is taken by the person registered with it.
        /// </summary>
        private List<Person> Accepted(List<Person> people, List<UpdatePersonError> errors)
        {
            people.ForEach(p => p.CorrectFields());
            var accepted = people.ToList();
            List<UpdatePersonError> refused;
            do
            {
                List<Identity> othersStored = _identities.Where(i => i.IsActive && i.PersonId != 0 && !accepted.Any(p => p.PersonId == i.PersonId)).ToList();
                refused = accepted.Select(p => Refusal(p, othersStored.Concat(accepted.Where(a => a != p).SelectMany(a => a.Identities.Where(i => i.IsActive)))))
                    .Where(e => e != null).ToList();
                accepted.RemoveAll(p => refused.Any(e => e.PersonInError == p));
                errors.AddRange(refused);
            }
            while (refused.Count > 0);
            return accepted;
        }

        /// <summary>The refusal of a person one of whose active identities is among those held by others; null when none is.</summary>
        private static UpdatePersonError Refusal(Person person, IEnumerable<Identity> heldByOthers)
        {
            Identity issued = heldByOthers.FirstOrDefault(k => person.Identities.Any(i => i.IsActive && k.IsSameAs(i)));
            return issued == null ? null : new UpdatePersonError
            {
                PersonInError = person, Result = UpdatePersonError.ResultCode.IdentityAlreadyIssued, ResultParams = new List<object> { issued.IdentityValue }
            };
        }

        private List<Identity> Store(List<Person> people)
        {
            var changed = new List<Identity>();
            foreach (Person person in people)
            {
                if (person.PersonId == 0)
                {
                    person.PersonId = ++_lastPersonId;
                }
                _lastPersonId = Math.Max(_lastPersonId, person.PersonId);
                Person stored = _people.FirstOrDefault(p => p.PersonId == person.PersonId);
                if (stored != null)
                {
                    changed.AddRange(EndIdentities(stored, person.Identities.ToList()));
                    _people.Remove(stored);
                }
                _people.Add(person);
                foreach (Identity identity in person.Identities)
                {
                    identity.PersonId = person.PersonId;
                    changed.Add(Register(identity));
                }
            }
            return changed;
        }

        /// <summary>Ends the person's identities that are not among those kept.</summary>
        private List<Identity> EndIdentities(Person person, List<Identity> kept)
        {
            var ended = new List<Identity>();
            foreach (Identity identity in _identities.Where(i => i.PersonId == person.PersonId && i.IsActive))
            {
                if (!kept.Any(k => k.IdentityId == identity.IdentityId || k.IsSameAs(identity)))
                {
                    identity.IsActive = false;
                    identity.EffectiveTo = DateTime.Now;
                    ended.Add(identity);
                }
            }
            return ended;
        }

        public void StartPersonSelfRegistration()
        {
            _selfRegistrationStarted = true;
            Subscribers.Publish(PersonRegistrationServiceSubscriptionTopics.PersonSelfRegistrationStarted, c => c.PersonSelfRegistrationStarted());
        }

        public void StopPersonSelfRegistration()
        {
            _selfRegistrationStarted = false;
            Subscribers.Publish(PersonRegistrationServiceSubscriptionTopics.PersonSelfRegistrationStopped, c => c.PersonSelfRegistrationStopped());
        }

        public bool IsPersonSelfRegistrationStarted()
        {
            return _selfRegistrationStarted;
        }

        public List<Person> GetPersonFromIdentity(Identity ident, bool includeDeleted)
        {
            return GetPeople(includeDeleted).Where(p => _identities.Any(i => i.PersonId == p.PersonId && i.IsActive && i.IsSameAs(ident))).ToList();
        }

        public Person GetPersonFromPersonId(int personId)
        {
            return _people.FirstOrDefault(p => p.PersonId == personId);
        }

        public Identity FindIdentity(Identity ident)
        {
            return _identities.FirstOrDefault(i => i.IsActive && i.IsSameAs(ident));
        }

        public List<Identity> GetOrCreateIdentities(List<Identity> identities)
        {
            return identities.Select(i => FindIdentity(i) ?? Register(i)).ToList();
        }

        /// <summary>An identity already known (by id, or the same active one) keeps its id; a new one gets the next.</summary>
        private Identity Register(Identity identity)
        {
            Identity known = _identities.FirstOrDefault(i => identity.IdentityId != 0 ? i.IdentityId == identity.IdentityId : i.IsActive && i.IsSameAs(identity));
            if (known != null)
            {
                identity.IdentityId = known.IdentityId;
                _identities.Remove(known);
            }
            else
            {
                identity.IdentityId = _identities.Count == 0 ? 1 : _identities.Max(i => i.IdentityId) + 1;
            }
            _identities.Add(identity);
            return identity;
        }
    }
}
