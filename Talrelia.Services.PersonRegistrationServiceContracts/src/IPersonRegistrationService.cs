using System.ServiceModel;
using Talrelia.Data;
using System.Collections.Generic;
using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Person Registry Service Interface
    /// </summary>
    [ServiceContract(Namespace = "http://www.syberia.com/2011/09")]
    public interface IPersonRegistrationService
    {
        /// <summary>
        /// Gets the supported identity types.
        /// </summary>
        /// <returns>The list of identity types</returns>
        [OperationContract()]
        List<string> GetSupportedIdentityTypes();

        /// <summary>
        /// Gets the people known in the identification tool.
        /// </summary>
        /// <param name="includeDeleted">Do we wish to include deleted entries?</param>
        /// <returns>
        /// List of people.
        /// </returns>
        /// <remarks>
        /// Gets the currently known people.
        /// Can also return those people that have been deleted.
        /// </remarks>
        [OperationContract()]
        List<Person> GetPeople(bool includeDeleted);

        /// <summary>
        /// Gets the identities.
        /// </summary>
        /// <returns>
        /// List of identities.
        /// </returns>
        /// <remarks>
        /// Gets the currently known identities.
        /// </remarks>
        [OperationContract()]
        List<Identity> GetIdentities();

        /// <summary>
        /// Gets the registration actions.
        /// </summary>
        /// <returns>
        /// List of registration actions.
        /// </returns>
        [OperationContract()]
        List<RegistrationAction> GetRegistrationActions();

        /// <summary>
        /// Updates the registration actions.
        /// </summary>
        /// <param name="regActions">The registration actions.</param>
        [OperationContract()]
        void UpdateRegistrationActions(List<RegistrationAction> regActions);

        /// <summary>
        /// Updates the people in the Talrelia Registration Service.
        /// </summary>
        /// <param name="people">People to update.</param>
        /// <returns>
        /// Results of the operation.
        /// </returns>
        [OperationContract()]
        UpdatePersonReturn UpdatePeople(List<Person> people);

        /// <summary>
        /// Replaces the people in the Talrelia Registration Service.
        /// </summary>
        /// <param name="people">People to replace</param>
        /// <returns>
        /// Results of the operation.
        /// </returns>
        [OperationContract()]
        UpdatePersonReturn ReplacePeople(List<Person> people);

        /// <summary>
        /// Starts the Identification Mode.
        /// </summary>
        /// <remarks>
        /// This allows a person to self identify.
        /// </remarks>
        [OperationContract(IsOneWay = true)]
        void StartPersonSelfRegistration();

        /// <summary>
        /// Stops the Identification Mode.
        /// </summary>
        /// <remarks>
        /// Ends the identification period.
        /// </remarks>
        [OperationContract(IsOneWay = true)]
        void StopPersonSelfRegistration();

        /// <summary>
        /// Determines whether [is person self identification started].
        /// </summary>
        /// <returns>True if enabled, False if disabled.</returns>
        [OperationContract()]
        bool IsPersonSelfRegistrationStarted();

        /// <summary>
        /// Gets a person with the specified identity from the registration list.
        /// </summary>
        /// <param name="ident">The identity.</param>
        /// <param name="includeDeleted">Do we wish to have the deleted people in the returned list?</param>
        /// <returns>
        /// List of people that match the specified identity.
        /// </returns>
        [OperationContract()]
        List<Person> GetPersonFromIdentity(Identity ident, bool includeDeleted);

        /// <summary>
        /// Finds the specified identity in the registration list.
        /// </summary>
        /// <param name="ident">The identity.</param>
        /// <returns>
        /// Identity.
        /// </returns>
        [OperationContract()]
        Identity FindIdentity(Identity ident);

        /// <summary>
        /// Gets the person from person id.
        /// </summary>
        /// <param name="personId">The person id.</param>
        /// <returns>
        /// Person.
        /// </returns>
        [OperationContract()]
        Person GetPersonFromPersonId(int personId);

        /// <summary>
        /// Gets or creates identities.
        /// </summary>
        /// <param name="identities">The identities.</param>
        /// <returns>Identities read back.</returns>
        [OperationContract]
        List<Identity> GetOrCreateIdentities(List<Identity> identities);
    }

    /// <summary>
    /// Person Registration Service Events
    /// </summary>
    [ServiceContract(Namespace = "http://www.syberia.com/2011/09")]
    public interface IPersonRegistrationServiceEvents : IServiceStatusEvents
    {
        /// <summary>
        /// Occurs when [people updated].
        /// </summary>
        /// <param name="transactionId">The transaction id.</param>
        /// <param name="people">The people.</param>
        [OperationContract(IsOneWay = true)]
        void PeopleUpdated(int transactionId, List<Person> people);

        /// <summary>
        /// Occurs when [identities updated].
        /// </summary>
        /// <param name="transactionId">The transaction id.</param>
        /// <param name="people">The identities.</param>
        [OperationContract(IsOneWay = true)]
        void IdentitiesUpdated(int transactionId, List<Identity> people);

        /// <summary>
        /// Occurs when the person registration service has been reset.
        /// </summary>
        /// <param name="people">The people list after the reset.</param>
        [OperationContract(IsOneWay = true)]
        void PersonRegistrationServiceReset(List<Person> people);

        /// <summary>
        /// Occurs when [registration actions updated].
        /// </summary>
        /// <param name="regActions">The reg actions.</param>
        [OperationContract(IsOneWay = true)]
        void RegistrationActionsUpdated(List<RegistrationAction> regActions);

        /// <summary>
        /// Occurs when Person Self Registration has started.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void PersonSelfRegistrationStarted();

        /// <summary>
        /// Occurs when Person Self Registration has stopped.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void PersonSelfRegistrationStopped();
    }

    [ServiceContract(Namespace = "http://www.syberia.com/2011/09", CallbackContract = typeof(IPersonRegistrationServiceEvents))]
    public interface IPersonRegistrationSubscriptionService : IPersonRegistrationService, ISubscriptionService, IServiceStatus
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(PersonRegistrationServiceSubscriptionTopics topic, string subscriberName);
    }
}
