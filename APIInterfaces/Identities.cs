/*
 * Identities a hub can route to or report for a device: a numeric index, a smartcard number, a
 * device ID string, or a username with a password. Each one is fixed once built, since every
 * property has a private setter. The two enums name the fixed identity kinds, which can be
 * combined, and the single optional one a vote may require.
 */
using System;
using System.Runtime.Serialization;

namespace APIInterfaces
{
    /// <summary>An identity a hub routes to or reports for a device.</summary>
    public interface IIdentity
    {
    }

    /// <summary>
    /// IIdentity has no members, so serializers only know these concrete classes through the
    /// KnownType and ServiceKnownType lists and KnownTypesRegistration.
    /// </summary>
    [DataContract]
    public class IndexIdentity : IIdentity
    {
        public IndexIdentity(ushort index)
        {
            Index = index;
        }

        [DataMember] public ushort Index { get; private set; }
    }

    [DataContract]
    public class SmartcardIdentity : IIdentity
    {
        public SmartcardIdentity(uint smartcardId)
        {
            SmartcardId = smartcardId;
        }

        [DataMember] public uint SmartcardId { get; private set; }
    }

    [DataContract]
    public class DeviceIdentity : IIdentity
    {
        public DeviceIdentity(string deviceId)
        {
            DeviceId = deviceId;
        }

        [DataMember] public string DeviceId { get; private set; }
    }

    /// <summary>
    /// The password is a DataMember, so it is serialized together with the username.
    /// </summary>
    [DataContract]
    public class UsernamePasswordIdentity : IIdentity
    {
        public UsernamePasswordIdentity(string username, string password)
        {
            Username = username;
            Password = password;
        }

        [DataMember] public string Username { get; private set; }
        [DataMember] public string Password { get; private set; }
    }

    [DataContract]
    public enum OptionalIdentityType
    {
        [EnumMember] None,
        [EnumMember] Smartcard,
        [EnumMember] PIN,

        // ViewPoint's name for None; not sent
        Anonymous = None
    }

    /// <summary>
    /// The values are powers of two so they combine into one field, e.g. Index | Charging = 5.
    /// </summary>
    [Flags]
    [DataContract]
    public enum FixedIdentityType
    {
        [EnumMember] Index = 1,
        [EnumMember] CustomerId = 2,
        [EnumMember] Charging = 4,
        [EnumMember] Port = 8
    }
}
