namespace Talrelia.Services
{
	/// <summary>
	/// PersonRegistrationServiceSubscriptionTopics
	/// </summary>
    public enum PersonRegistrationServiceSubscriptionTopics
    {
		/// <summary>
		/// People updated
		/// </summary>
		PeopleUpdated,
		/// <summary>
		/// Identities updated
		/// </summary>
		IdentitiesUpdated,
		/// <summary>
		/// Person registration service reset
		/// </summary>
		PersonRegistrationServiceReset,
		/// <summary>
		/// Registration actions updated
		/// </summary>
		RegistrationActionsUpdated,
		/// <summary>
		/// Person self registration started
		/// </summary>
		PersonSelfRegistrationStarted,
		/// <summary>
		/// Person self registration stopped
		/// </summary>
		PersonSelfRegistrationStopped,
    }
}
