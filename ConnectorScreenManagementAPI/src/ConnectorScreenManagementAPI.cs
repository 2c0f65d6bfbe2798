/*
 * Declares the wire contracts for custom screen data: two events that carry a hub uid to EventBase
 * along with screen state, a one-way operation that sets the active screens, and the enums and
 * struct they carry. RegisterKnownTypes registers each event class declared here with
 * KnownTypesProvider, so any new event class needs a line there as well.
 */
#pragma warning disable 1591

namespace ConnectorScreenManagementAPI
{
	[global::System.Runtime.Serialization.DataContractAttribute()]
	public partial class CustomScreenListEvent : global::SubscriptionServices.EventBase
	{
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public CustomScreenDataState State;
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string ConfigUID;
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Collections.Generic.List<CustomScreenInformation> CustomScreenList;
		
		public CustomScreenListEvent(string hubUid, CustomScreenDataState state, string configUID, global::System.Collections.Generic.List<CustomScreenInformation> customScreenList) : 
				base(hubUid)
		{
			this.State = state;
			// string.Copy throws on null, so configUID must not be null; an empty string is
			// accepted.
			this.ConfigUID = string.Copy(configUID);
			// The list copy throws on a null list. The event keeps its own list, and because
			// CustomScreenInformation is a struct, later changes to the caller's list or its
			// entries do not reach the event.
			this.CustomScreenList = new global::System.Collections.Generic.List<CustomScreenInformation>(customScreenList);
		}
	}
	
	[global::System.Runtime.Serialization.DataContractAttribute()]
	public partial class ActiveCustomScreensEvent : global::SubscriptionServices.EventBase
	{
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string HomeScreen;
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string LinkScreen;
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public LinkMenuDescriptionType LinkMenuDescription;
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string LinkMenuDescriptionCustomValue;
		
		public ActiveCustomScreensEvent(string hubUid, string homeScreen, string linkScreen, LinkMenuDescriptionType linkMenuDescription, string linkMenuDescriptionCustomValue) : 
				base(hubUid)
		{
			// Each of the three strings goes through string.Copy, which throws on null, so callers
			// pass an empty string rather than null for an unused screen or custom value.
			this.HomeScreen = string.Copy(homeScreen);
			this.LinkScreen = string.Copy(linkScreen);
			this.LinkMenuDescription = linkMenuDescription;
			this.LinkMenuDescriptionCustomValue = string.Copy(linkMenuDescriptionCustomValue);
		}
	}
	
	public static class ConnectorScreenManagementTypes
	{
		
		/// <summary>
		/// Registers exactly the two event classes above, one call for each.
		/// </summary>
		public static void RegisterKnownTypes()
		{
			global::SubscriptionServices.KnownTypesProvider.RegisterKnownType(typeof(CustomScreenListEvent));
			global::SubscriptionServices.KnownTypesProvider.RegisterKnownType(typeof(ActiveCustomScreensEvent));
		}
	}
	
	[global::System.Runtime.Serialization.DataContractAttribute()]
	public enum CustomScreenDataState
	{
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		NoCustomScreens = 0,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		BasestationConfigInconsistency = 1,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Ok = 2,
		
		// Names the hub service (ConnectorScreenManagementService) and the screen manager (ScreenManager) use; not sent on the wire.
		NotApplicable = NoCustomScreens,
		/// <summary>
		/// The aliases share their values with the members above, so NotReady and Invalid cannot be
		/// told apart at run time, and a switch cannot have a case for both. Without EnumMember
		/// they are not data contract members, so value 1 is always sent as
		/// BasestationConfigInconsistency.
		/// </summary>
		NotReady = BasestationConfigInconsistency,
		Invalid = BasestationConfigInconsistency,
		Available = Ok,
		Valid = Ok,
	}
	
	[global::System.Runtime.Serialization.DataContractAttribute()]
	public partial struct CustomScreenInformation
	{
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public bool IsRoot;
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Name;
	}
	
	[global::System.ServiceModel.ServiceContractAttribute()]
	public interface IConnectorScreenManagementAPI
	{
		
		/// <summary>
		/// Being one-way, the call returns no reply and no fault to the caller, which is why it
		/// must stay void.
		/// </summary>
		[global::System.ServiceModel.OperationContractAttribute(IsOneWay=true)]
		void SetActiveCustomScreens(string homeScreen, string linkScreen, LinkMenuDescriptionType linkMenuDescription, string linkMenuDescriptionCustomValue);
	}
	
	[global::System.Runtime.Serialization.DataContractAttribute()]
	public enum LinkMenuDescriptionType
	{
		
		/// <summary>
		/// The data contract serializer sends member names rather than numbers, so renaming a
		/// member here breaks peers that still use the old name.
		/// </summary>
		[global::System.Runtime.Serialization.EnumMember()]
		Agenda = 0,
		
		[global::System.Runtime.Serialization.EnumMember()]
		ConferenceInformation = 1,
		
		[global::System.Runtime.Serialization.EnumMember()]
		Content = 2,
		
		[global::System.Runtime.Serialization.EnumMember()]
		EventInformation = 3,
		
		[global::System.Runtime.Serialization.EnumMember()]
		Information = 4,
		
		[global::System.Runtime.Serialization.EnumMember()]
		MeetingInformation = 5,
		
		[global::System.Runtime.Serialization.EnumMember()]
		SpeakerBiographies = 6,
		
		[global::System.Runtime.Serialization.EnumMember()]
		Sponsors = 7,
		
		[global::System.Runtime.Serialization.EnumMember()]
		Custom = 8,
		
		[global::System.Runtime.Serialization.EnumMember()]
		Default = 9,
	}
}

#pragma warning restore 1591
