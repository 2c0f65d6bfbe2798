/*
 * Exercises Person's built-in change tracking: edits to an accepted person, removals from and
 * cascading deletion of its identities, and a DataContract round trip that must keep the change
 * state, the identity back-references and the record of the added identity. Each test starts from
 * TrackedPerson, so the person and its identities begin with no pending changes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Talrelia.Data;
using Xunit;

namespace Data.Tests
{
    public class PersonTrackingTests
    {
        /// <summary>
        /// Builds a person with two active identities and accepts all changes. The loop accepts
        /// each identity's own changes too, so every identity as well as the person starts
        /// Unchanged, which the cascade assertions in the deletion test rely on.
        /// </summary>
        private static Person TrackedPerson()
        {
            var person = new Person { PersonId = 5, FirstName = "Ann", LastName = "Lee" };
            person.Identities.Add(new HandsetIndexIdentity { IdentityId = 1, HandsetIndex = 12, IsActive = true });
            person.Identities.Add(new SmartcardIdentity { IdentityId = 2, SmartcardUid = 4711, IsActive = true });
            person.AcceptChanges();
            foreach (var identity in person.Identities)
            {
                identity.AcceptChanges();
            }
            return person;
        }

        [Fact]
        public void EditUnderTrackingGoesModifiedAndAcceptChangesReturnsToUnchanged()
        {
            var person = TrackedPerson();
            var announced = new List<ObjectState>();
            // Records each state announced through ObjectStateChanging, so the test can check that
            // Modified was announced and not only reached.
            person.ChangeTracker.ObjectStateChanging += (s, e) => announced.Add(e.NewState);
            Assert.Equal(ObjectState.Unchanged, person.ChangeTracker.State);

            person.FirstName = "Anna";
            person.ThumbnailId = 3;

            Assert.Equal(ObjectState.Modified, person.ChangeTracker.State);
            Assert.Contains(ObjectState.Modified, announced);
            // ThumbnailId was never set, so its recorded original value is null, the value it held
            // before this edit.
            Assert.True(person.ChangeTracker.OriginalValues.ContainsKey("ThumbnailId"));
            Assert.Null(person.ChangeTracker.OriginalValues["ThumbnailId"]);

            person.AcceptChanges();

            Assert.Equal(ObjectState.Unchanged, person.ChangeTracker.State);
            // AcceptChanges also drops the original values recorded for the two edits.
            Assert.Empty(person.ChangeTracker.OriginalValues);
        }

        [Fact]
        public void ClearingIdentitiesRunsFixupForEachAndDeleteCascades()
        {
            var person = TrackedPerson();
            // Copied before Clear, because after it the collection is empty and the removed
            // identities could no longer be reached.
            var identities = person.Identities.ToList();

            person.Identities.Clear();

            // Clear runs the fix-up for each identity, so both lose their back-reference and both
            // are logged as removed under "Identities".
            Assert.All(identities, i => Assert.Null(i.Person));
            Assert.Equal(2, person.ChangeTracker.ObjectsRemovedFromCollectionProperties["Identities"].Count);

            var other = TrackedPerson();
            var otherIdentities = other.Identities.ToList();
            // Deletion cascades: the identities collection is emptied and each identity that was
            // in it becomes Deleted itself.
            other.MarkAsDeleted();

            Assert.Equal(ObjectState.Deleted, other.ChangeTracker.State);
            Assert.Empty(other.Identities);
            Assert.All(otherIdentities, i => Assert.Equal(ObjectState.Deleted, i.ChangeTracker.State));
        }

        [Fact]
        public void PersonWithIdentitiesSurvivesDataContractRoundTripWithItsChangeState()
        {
            var person = TrackedPerson();
            person.LastName = "Leigh";
            // Added after the changes were accepted, so this is the only identity recorded as
            // added.
            person.Identities.Add(new UsernamePasswordIdentity { Username = "ann", Password = "pw", IsActive = true });

            var serializer = new DataContractSerializer(typeof(Person));
            Person copy;
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, person);
                // The stream is rewound so ReadObject reads from the start of what was just
                // written.
                stream.Position = 0;
                copy = (Person)serializer.ReadObject(stream);
            }

            Assert.Equal(ObjectState.Modified, copy.ChangeTracker.State);
            Assert.True(copy.ChangeTracker.ChangeTrackingEnabled);
            Assert.Equal("Leigh", copy.LastName);
            Assert.Equal(3, copy.Identities.Count);
            // After deserialization each identity refers to the copy, not to the original person.
            Assert.All(copy.Identities, i => Assert.Same(copy, i.Person));
            Assert.Equal(12, ((HandsetIndexIdentity)copy.GetActiveIdentity(typeof(HandsetIndexIdentity))).HandsetIndex);
            // Single also proves that the two accepted identities were not recorded as added.
            var added = copy.ChangeTracker.ObjectsAddedToCollectionProperties["Identities"].Single();
            Assert.Same(copy.GetActiveIdentity(typeof(UsernamePasswordIdentity)), added);
            Assert.Equal(ObjectState.Added, ((Identity)added).ChangeTracker.State);
        }
    }
}
