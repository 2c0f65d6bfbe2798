using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Talrelia.Data;
using Talrelia.Diagnostics;
using System.Linq;
using Talrelia.Services.Utilities;
using APIInterfaces;
using System.Threading.Tasks;

namespace Talrelia.Services
{
    public class IdentityCache : IPersonRegistrationServiceEvents, IServiceStatusEvents
    {
        public static IdentityCache Instance
        {
            get
            {
                if (_this == null)
                {
                    _this = new IdentityCache();
                }
                return _this;
            }
        }

        private Data.People _people = new Data.People();
        private Dictionary<int, Talrelia.Data.Identity> _identities = new Dictionary<int, Identity>();
        private static IdentityCache _this = null;

        // The communications channel to the Person Registration Service
        private IPersonRegistrationServiceProxy _personRegistrationService;

        private IdentityCache()
        {
            // Create the proxy that will be used by this singleton to communicate with the Person Registration Service
            _personRegistrationService = new PersonRegistrationServiceProxy(this, "PersonRegistrationServiceClient");
        }

        public Person GetPerson(int personId)
        {
            lock(this)
            {
                Person p = null;
                _people.TryGetValue(personId, out p);
                return p != null ? p.Clone() : null;
            }
        }

        public Identity GetIdentity(int identityId)
        {
            lock (this)
            {
                Identity result = null;
                _identities.TryGetValue(identityId, out result);
                return result;
            }
        }

        /// <summary>
        /// This method returns the first IdentityType (Smartcard and Username/Password) that this
        /// Talrelia.Hub handset can use
        /// - Returns null if no Smartcard or Username/Password Identities found
        ///  </summary>
        /// <param name="talreliaHubIdentities"></param>
        /// <returns></returns>
        public Identity FindIdentityByTalreliaHubIdentity(List<IIdentity> talreliaHubIdentities, out Person person)
        {
            person = null;
            Identity identity = null;
            Talrelia.Data.SmartcardIdentity registeredSmartcardIdentity = null;
            var handsetIdentities = IdentityUtilities.GetPrioritisedIdentitiesOfAHandset(talreliaHubIdentities);

            // Fetch identity from cache or fetch from Person Registration Service
            // and it to the cache
            foreach (Identity handsetId in handsetIdentities)
            {
                identity = GetIdentityFromCache(handsetId);
                if (identity != null)
                {  
                    if (identity.PersonId != null)
                    {
                        if (!_people.TryGetValue(identity.PersonId.Value, out person))
                            continue; //register a new identity for disconnected handset
                        break;
                    }
                    else 
                        if (identity is Talrelia.Data.SmartcardIdentity)
                        registeredSmartcardIdentity = identity as Talrelia.Data.SmartcardIdentity;
                }
            }

            if (identity == null || identity.PersonId == null)
            {
                //unregistered smartcard identity returned due to no registered identity found
                if (registeredSmartcardIdentity != null)
                    return registeredSmartcardIdentity;
            }

            // Return the first of the identities found
            return identity; 
        }  

        public void PeopleUpdated(int transactionId, List<Data.Person> people)
        {
            lock(this)
            {
                // Update the people cache
                people.ForEach(i =>
                {
                    if (i.IsDeleted)
                        _people.Remove(i.PersonId);
                    else
                        _people.Update(i);
                });
            }
        }

        // Called after a reset in communication with the Person Registration Service. Updates the local identity
        // and person caches from the Person Registration Service
        public void PersonRegistrationServiceReset(List<Person> people)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Get all identities currently in the Person Registration Services. It is anticipated that
                    // the number of Identities will never be large enough that the time taken to fetch all of them 
                    // is unreasonable, but this should be reviewed if that concern is justified in the future 
                    var identities = _personRegistrationService.GetIdentities();

                    lock (this)
                    {
                        _identities = identities.ToDictionary(i => i.IdentityId);
                        _people.Initialise(people);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in IdentityCache.PersonRegistrationServiceReset : " + ex);
                }
            });
        }

        public void RegistrationActionsUpdated(List<RegistrationAction> actions)
        { 
            // Nothing to do for this service
        }

        public void PersonSelfRegistrationStarted()
        {
            // Nothing to do for this service
        }

        public void PersonSelfRegistrationStopped()
        {
            // Nothing to do for this service
        }     

        public void IdentitiesUpdated(int transactionId, List<Identity> idents)
        {
            lock (this)
            {
                // Update the identity cache
                foreach (Identity ident in idents)
                {
                    if (_identities.ContainsKey(ident.IdentityId))
                    {
                        if (ident.IsActive)
                            _identities[ident.IdentityId] = ident;
                        else
                            _identities.Remove(ident.IdentityId);
                    }
                    else
                        lock (_identities)
                        {
                            if (!_identities.ContainsKey(ident.IdentityId))
                                _identities.Add(ident.IdentityId, ident);
                        }
                }
            }
        }

        // Called when the initialisation status of a subscribed service changes
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            // Nothing to do for this service
        }

        public void SubscribeToOtherServices()
        {
            lock (this)
            {
                // Subscribe for Identity updates from the Person Registration Service
                _personRegistrationService.Subscribe(PersonRegistrationServiceSubscriptionTopics.IdentitiesUpdated, GetType().Name);
                _personRegistrationService.Subscribe(PersonRegistrationServiceSubscriptionTopics.PeopleUpdated, GetType().Name);

                // Subscribe for reset notifications from the Person Registration Service
                _personRegistrationService.Subscribe(PersonRegistrationServiceSubscriptionTopics.PersonRegistrationServiceReset, GetType().Name);
                _personRegistrationService.Subscribe(PersonRegistrationServiceSubscriptionTopics.RegistrationActionsUpdated, GetType().Name);
            }
        }  

         public void UnsubscribeAll()
         {
             lock (this)
             {
                 // Unsubscribe from all
                 _personRegistrationService.UnsubscribeFromAllTopics();
             }
         }
 
        /// <summary>
        /// This method is used by the talrelia service on receipt of a GetIdentity ccom messrage to prime the Identity cache with the results
        /// </summary>
        /// <param name="identities"></param>
        public void PrimeIdentityCache(List<Identity> identities)
        {
            // Get list of identities not in the identity cache
            List<Identity> identitiesUnknown = new List<Identity>();
            lock (this)
            {
                identities.ForEach(identity =>
                {
                    Identity id = _identities.Values.Where(i => i.IsSameAs(identity) && i.IsActive).FirstOrDefault();
                    if (id == null)
                    {
                        identitiesUnknown.Add(identity);
                    }
                });
            }

            // Fetch the unknown identities from the Person Registration Service and add them to the identity cache
            var results = _personRegistrationService.GetOrCreateIdentities(identitiesUnknown);
            lock (this)
            {
                foreach (Identity id in results)
                {
                    if (!_identities.ContainsKey(id.IdentityId))
                        _identities.Add(id.IdentityId, id);
                }
            }
        }

        /// <summary>
        /// This method updates the identity cache with a new identity that hasn't been cached yet
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private Identity GetIdentityFromCache(Identity id)
        {
            Identity identity = null;
 
            // We're asking for identities by handset (Username, Password, Smartcard CRC etc.)
            // Check for the identity we are looking for in the cache

            lock (this)
            {
                identity = (from i in _identities.Values
                            where i.IsSameAs(id) && i.IsActive
                            select i).FirstOrDefault();

            }

            // If the identity wasn't found in the cache
            if (identity == null)
            {
                // Fetch the identity from the Person Registration Service in a synchronous call
                identity = _personRegistrationService.FindIdentity(id);
                if (identity != null)
                {
                    // Add a copy to the cache
                    lock (this)
                    {
                        if (!_identities.ContainsKey(identity.IdentityId))
                            _identities.Add(identity.IdentityId, identity);
                    }
                }
            }

            return identity;
        }
    }
}
