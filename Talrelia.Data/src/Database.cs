/*
 * Data contracts for the database manager service's report on one meeting database, together with
 * the database's accessibility states and a flags enum of vote action states. People is a
 * dictionary of persons keyed by PersonId. Initialise replaces its whole contents, while Update
 * adds or replaces one person.
 */
namespace Talrelia.Data
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// What the database manager service reports about one meeting database.
    /// </summary>
    [DataContract]
    public class Database
    {
        [DataMember]
        public string DatabaseName { get; set; }
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public DatabaseAccessibility Accessibility { get; set; }
        [DataMember]
        public string AccessibilityErrorMessage { get; set; }
        [DataMember]
        public string Error { get; set; }
        [DataMember]
        public Version Version { get; set; }
        [DataMember]
        public string TalreliaServicesVersion { get; set; }
        [DataMember]
        public string TalreliaServicesVersionCompatibleWithDatabase { get; set; }
    }

    [DataContract]
    public enum DatabaseAccessibility
    {
        [EnumMember] Ok,
        [EnumMember] Restoring,
        [EnumMember] DoesNotExist,
        [EnumMember] FailOnOpen,
        [EnumMember] IncorrectServicesVersion,
        [EnumMember] Initialising,
        [EnumMember] AccessibleFailed,
        [EnumMember] ConnectionToServerFailed,
        [EnumMember] ExistsAndIsNotAccessible,
        // the meeting manager tests one GetCurrentDatabase result for Ok and for ExistsAndIsAccessible
        ExistsAndIsAccessible = Ok,
        MirroringBehind = Restoring
    }

    /// <summary>
    /// Each state is its own bit, so states combine: Active | Failed is 0x14. Zero has no name.
    /// </summary>
    [Flags]
    [DataContract]
    public enum VoteActionStatusFlags
    {
        [EnumMember] Inactive = 0x01,
        [EnumMember] ReadyToStart = 0x02,
        [EnumMember] Active = 0x04,
        [EnumMember] Cancelled = 0x08,
        [EnumMember] Failed = 0x10
    }

    /// <summary>
    /// People by PersonId.
    /// </summary>
    public class People : Dictionary<int, Person>
    {
        public void Update(Person person)
        {
            // Uses the indexer rather than Add, so a repeated PersonId replaces the earlier person
            // instead of throwing.
            this[person.PersonId] = person;
        }

        public void Initialise(List<Person> people)
        {
            // Clearing first leaves only the given people. Within the list, the last person with a
            // given id wins, and a null list throws on ForEach.
            Clear();
            people.ForEach(Update);
        }
    }
}
