/*
 * Converts identities between the hub API's IIdentity types and the Talrelia.Data identity types.
 * Three static methods go from hub to data form: one picks only the index identity, one builds a
 * prioritised list of smartcard, then username/password, then index, and one converts every
 * smartcard and index entry in input order. The fourth goes back from a single data identity to a
 * hub identity. Every data identity created here is marked active, and none of the methods keeps
 * state.
 */
using System.Collections.Generic;
namespace Talrelia.Services.Utilities
{
    using System;
    using System.Linq;
    using APIInterfaces;
    using Talrelia.Data;

    public class IdentityUtilities
    {
        /// <summary>
        /// This method returns a <see cref="Talrelia.Data.HandsetIndexIdentity"/> built from the index identity of this handset,
        /// or null if the handset has no index identity.
        /// </summary>
        /// <param name="talreliaHubIdentities"></param>
        /// <returns></returns>
        public static Talrelia.Data.Identity GetHandsetIndexFromHubIdentity(List<IIdentity> talreliaHubIdentities)
        {
            foreach (IIdentity identity in talreliaHubIdentities)
            {
                // Only the first IndexIdentity in the list is used; unlike
                // GetPrioritisedIdentitiesOfAHandset, an index of 0 is not filtered out here.
                var hubIndexIdentity = (IndexIdentity)talreliaHubIdentities.Where(i => i is IndexIdentity).FirstOrDefault();

                if (hubIndexIdentity != null)
                {
                    var indexIdentity = new HandsetIndexIdentity()
                    {
                        HandsetIndex = hubIndexIdentity.Index,
                        IsActive = true
                    };
                    return indexIdentity;
                }
            }

            // Reached when the list is empty or holds no IndexIdentity.
            return null;
        }

        /// <summary>
        /// This method returns a List of <see cref="Talrelia.Data.Identity"/> objects that represent the IdentityTypes for this handset
        /// The Identities are ordered by type: Smartcard first, then Username/Password, then handset index.
        /// </summary>
        /// <param name="talreliaHubIdentities"></param>
        /// <returns></returns>
        public static List<Talrelia.Data.Identity> GetPrioritisedIdentitiesOfAHandset(List<IIdentity> talreliaHubIdentities)
        {
            // Example: input [IndexIdentity 5, UsernamePasswordIdentity "ABC"/"Pw",
            // SmartcardIdentity 42] gives [Smartcard 42, UsernamePassword "abc"/"pw", HandsetIndex
            // 5]; with index 0 the last entry is left out, and an empty input gives an empty list.
            List<Talrelia.Data.Identity> identities = new List<Talrelia.Data.Identity>();

            // The cast cannot fail: Where keeps only SmartcardIdentity items, and FirstOrDefault
            // yields null when there are none. Only the first of each kind is kept.
            var hubSmartcardIdentity = (APIInterfaces.SmartcardIdentity)talreliaHubIdentities.Where(i => i is APIInterfaces.SmartcardIdentity).FirstOrDefault();

            if (hubSmartcardIdentity != null)
            {
                // The (int) cast here is reversed by the (uint) cast in
                // GetHubIdentityFromIdentity.
                identities.Add(new Talrelia.Data.SmartcardIdentity()
                {
                    SmartcardUid = (int)hubSmartcardIdentity.SmartcardId,
                    IsActive = true
                });
            }

            var hubUsernamePasswordIdentity = (APIInterfaces.UsernamePasswordIdentity)talreliaHubIdentities.Where(i => i is APIInterfaces.UsernamePasswordIdentity).FirstOrDefault();

            if (hubUsernamePasswordIdentity != null)
            {
                // Both strings are lower-cased with the current culture's rules, so stored
                // credentials never keep their original case.
                identities.Add(new Talrelia.Data.UsernamePasswordIdentity()
                {
                    Username = hubUsernamePasswordIdentity.Username.ToLower(),
                    Password = hubUsernamePasswordIdentity.Password.ToLower(),
                    IsActive = true
                });
            }

            var hubIndexIdentity = (IndexIdentity)talreliaHubIdentities.Where(i => i is IndexIdentity).FirstOrDefault();

            if (hubIndexIdentity != null && hubIndexIdentity.Index != 0)    //Index identity = 0 means the handset is disconnected.
            {
                identities.Add(new Talrelia.Data.HandsetIndexIdentity()
                {
                    HandsetIndex = hubIndexIdentity.Index,
                    IsActive = true
                });
            }

            return identities;
        }
 

        /// <summary>
        /// Keeps every smartcard and index identity in input order, duplicates and index 0
        /// included, and drops all other kinds; example: [Index 3, UsernamePassword, Smartcard 7]
        /// gives [HandsetIndex 3, Smartcard 7].
        /// </summary>
        public static List<Talrelia.Data.Identity> ConvertHubIdentities(List<IIdentity> talreliaHubIdentities)
        {
            List<Talrelia.Data.Identity> identities = new List<Talrelia.Data.Identity>();

            talreliaHubIdentities.ForEach(i =>
            {
                // Tested as a smartcard first; only items that are not smartcards are tested as
                // index identities.
                var hubSmartcardIdentity = i as APIInterfaces.SmartcardIdentity;

                if (hubSmartcardIdentity != null)
                {
                    identities.Add(new Talrelia.Data.SmartcardIdentity()
                    {
                        SmartcardUid = (int)hubSmartcardIdentity.SmartcardId,
                        IsActive = true
                    });
                }
                else
                {
                    var hubIndexIdentity = i as APIInterfaces.IndexIdentity;
                    if (hubIndexIdentity != null)
                    {
                        identities.Add(new Talrelia.Data.HandsetIndexIdentity()
                        {
                            HandsetIndex = hubIndexIdentity.Index,
                            IsActive = true
                        });
                    }
                }
            });

            return identities;
        }

        /// <summary>
        /// Chooses the hub type by the runtime type of the argument; for null or any other type
        /// every as test yields null, so null is returned.
        /// </summary>
        public static IIdentity GetHubIdentityFromIdentity(Talrelia.Data.Identity identity)
        {
            var SmartcardIdentity = identity as Talrelia.Data.SmartcardIdentity;
            if (SmartcardIdentity != null)
            {
                return new APIInterfaces.SmartcardIdentity((uint)SmartcardIdentity.SmartcardUid);
            }

            var UsernamePasswordIdentity = identity as Talrelia.Data.UsernamePasswordIdentity;
            if (UsernamePasswordIdentity != null)
            {
                // Passes the strings as stored, so values that came through
                // GetPrioritisedIdentitiesOfAHandset are already lower-case.
                return new APIInterfaces.UsernamePasswordIdentity(UsernamePasswordIdentity.Username, UsernamePasswordIdentity.Password);
            }

            var handsetIndexIdentity = identity as Talrelia.Data.HandsetIndexIdentity;
            if (handsetIndexIdentity != null)
            {
                return new APIInterfaces.IndexIdentity((ushort)handsetIndexIdentity.HandsetIndex);
            }

            return null;
        }
    }
}
