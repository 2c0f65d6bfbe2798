/*
 * Declares the contract of a source for the meeting's attendee register. It reads people and
 * registration actions and sends updates or full replacements, whose UpdatePersonReturn
 * ErrorMessageGenerator turns into text. It raises events when people change, registration
 * attributes update, or the source resets or faults.
 */
using System;
using System.Collections.Generic;
using Talrelia.Data;

namespace Talrelia.Modules.PersonRegistrationModule
{
    public delegate void PersonsChangedEvent(int transactionNumber, List<Person> people);
    public delegate void DataSourceResetEvent();
    public delegate void DataSourceFaultedEvent();
    public delegate void RegistrationAttributesUpdatedEvent(List<RegistrationAction> registrationActions);
    public delegate void DataSourceSelfRegEvent();

    /// <summary>
    /// Reports why a source cannot serve. NoError is the first member, so it is the default value.
    /// </summary>
    public enum ServiceConnectorError
    {
        NoError,
        NotConfigured,
        WrongVersion,
        ConnectionFaulted
    }

    /// <summary>
    /// A source of the attendee register (the person registration service of the meeting).
    /// </summary>
    public interface IPersonRegistration
    {
        string DataSourceName { get; }
        ServiceConnectorError Error { get; }

        /// <summary>
        /// The includeDeleted flag controls whether deleted people are returned as well.
        /// </summary>
        List<Person> GetPeople(bool includeDeleted);
        List<RegistrationAction> GetRegistrationActions();
        UpdatePersonReturn UpdatePeople(List<Person> people);
        UpdatePersonReturn ReplacePeople(List<Person> people);
        void UpdateRegistrationActions(List<RegistrationAction> regActions);

        event PersonsChangedEvent PersonsChanged;
        event RegistrationAttributesUpdatedEvent RegistrationAttributesUpdated;
        event DataSourceResetEvent DataSourceReset;
        event DataSourceFaultedEvent DataSourceFaulted;
    }

    /// <summary>
    /// Tells which identity types the register offers and whether each is shown.
    /// </summary>
    public interface IPersonRegistrationIdentityVisibilityChanger
    {
        /// <summary>
        /// Each entry pairs an identity type with whether it is shown.
        /// </summary>
        List<Tuple<Type, bool>> GetValidIdentityTypes();
    }
}
