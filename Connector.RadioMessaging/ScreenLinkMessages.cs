/*
 * Defines the commands a hub sends to basestations about their standby screen, and parsers for the
 * screen reports basestations send back. Each command's payload is one enum byte followed by a
 * length-prefixed UTF-8 string, written with SerializeHelpers. Each parser reads the same shape
 * back, starting right after the header at MessageHelpers.HeaderLength. The exception is
 * CustomScreenListComplete, which has no leading byte.
 */
using System.Collections.Generic;
using ConnectorMessaging;

namespace Connector.RadioMessaging
{
    public enum ScreenLinkType : byte
    {
        Home = 0,
        Link = 1
    }

    /// <summary>Byte values match ConnectorScreenManagementAPI.LinkMenuDescriptionType.</summary>
    public enum LinkMenuDescriptionType : byte
    {
        Agenda = 0,
        ConferenceInformation = 1,
        Content = 2,
        EventInformation = 3,
        Information = 4,
        MeetingInformation = 5,
        SpeakerBiographies = 6,
        Sponsors = 7,
        Custom = 8,
        Default = 9
    }

    public class StandbyScreenLinkCommand : RadioCommand
    {
        private readonly ScreenLinkType _link;
        private readonly string _name;

        public StandbyScreenLinkCommand(uint address, ScreenLinkType link, string name)
            : base(address, BasestationFeature.ScreenLinkManagement, BasestationSubFeature.StandbyScreenLink)
        {
            _link = link;
            _name = name;
        }

        /// <summary>
        /// Payload is the link byte (0 or 1), then the name as one length byte plus at most 255
        /// UTF-8 bytes. WriteString turns a null name into an empty string, so that case sends a
        /// length byte of 0.
        /// </summary>
        protected override void WritePayload(List<byte> payload)
        {
            payload.Add((byte)_link);
            SerializeHelpers.WriteString(payload, _name);
        }
    }

    public class StandbyScreenMenuInfoCommand : RadioCommand
    {
        private readonly LinkMenuDescriptionType _description;
        private readonly string _customValue;

        public StandbyScreenMenuInfoCommand(uint address, LinkMenuDescriptionType description, string customValue)
            : base(address, BasestationFeature.ScreenLinkManagement, BasestationSubFeature.StandbyScreenMenuInfo)
        {
            _description = description;
            _customValue = customValue;
        }

        /// <summary>
        /// Same shape as the standby link command: the description byte (0 to 9 for the named
        /// values), then the custom text. This is sent under sub-feature StandbyScreenMenuInfo (33)
        /// rather than StandbyScreenLink (32).
        /// </summary>
        protected override void WritePayload(List<byte> payload)
        {
            payload.Add((byte)_description);
            SerializeHelpers.WriteString(payload, _customValue);
        }
    }

    /// <summary>One name of a basestation's custom screen list.</summary>
    public class CustomScreenName
    {
        public byte IsRoot;
        public string ScreenName;

        /// <summary>
        /// The root flag is the first payload byte at index 9, and the name's length byte sits at
        /// index 10. A message too short for either, or a length byte running past the array end,
        /// throws instead of giving a partial result.
        /// </summary>
        public static CustomScreenName FromBytes(byte[] message)
        {
            return new CustomScreenName
            {
                IsRoot = message[MessageHelpers.HeaderLength],
                ScreenName = SerializeHelpers.ReadString(message, MessageHelpers.HeaderLength + 1)
            };
        }
    }

    public class ActiveCustomScreenLink
    {
        public ScreenLinkType Link;
        public string Name;

        /// <summary>
        /// The cast does not check the byte, so a value other than 0 or 1 yields a ScreenLinkType
        /// with no named member.
        /// </summary>
        public static ActiveCustomScreenLink FromBytes(byte[] message)
        {
            return new ActiveCustomScreenLink
            {
                Link = (ScreenLinkType)message[MessageHelpers.HeaderLength],
                Name = SerializeHelpers.ReadString(message, MessageHelpers.HeaderLength + 1)
            };
        }
    }

    public class ActiveLinkMenuDescription
    {
        public LinkMenuDescriptionType Description;
        public string DescriptionCustomValue;

        /// <summary>
        /// Same layout as the other reports. A byte above 9 becomes an unnamed
        /// LinkMenuDescriptionType value rather than an error.
        /// </summary>
        public static ActiveLinkMenuDescription FromBytes(byte[] message)
        {
            return new ActiveLinkMenuDescription
            {
                Description = (LinkMenuDescriptionType)message[MessageHelpers.HeaderLength],
                DescriptionCustomValue = SerializeHelpers.ReadString(message, MessageHelpers.HeaderLength + 1)
            };
        }
    }

    /// <summary>Ends a basestation's screen report and names its config file.</summary>
    public class CustomScreenListComplete
    {
        public string ConfigFullName;

        /// <summary>
        /// No leading enum byte here: the string's length byte is the first payload byte, at index
        /// 9.
        /// </summary>
        public static CustomScreenListComplete FromBytes(byte[] message)
        {
            return new CustomScreenListComplete { ConfigFullName = SerializeHelpers.ReadString(message, MessageHelpers.HeaderLength) };
        }
    }
}
