/*
 * Acts as a client-side proxy for an attendance service and also stands in as its own event sink.
 * The constructor hands this instance and an endpoint configuration name to the inherited
 * Initialize. Each request method passes its own name, found by reflection, and its arguments to
 * the inherited Invoke. Subscribe goes straight to the base class instead. The event callbacks
 * from the implemented interfaces all throw.
 */
namespace Talrelia.Services 
{ 

	// Auto generated.
	public class  AttendanceServiceSendOnlyProxy 
		: AttendanceServiceProxy, IAttendanceServiceEvents, global::Talrelia.Services.IServiceStatusEvents
	{

		public AttendanceServiceSendOnlyProxy
		(System.String endpointConfigurationName)
		{
			// The cast passes this object as the events interface, but its event methods below
			// only throw NotSupportedException.
			this.Initialize((global::Talrelia.Services.IAttendanceServiceEvents)this, endpointConfigurationName);
		}

		public System.Collections.Generic.List<global::Talrelia.Data.Attendance> GetAttendance(
			System.Int32 sessionId)
		{
			// For example, GetAttendance(5) passes "GetAttendance" and {5}. Because the name comes
			// from reflection, renaming the method changes the name that is passed.
			return this.Invoke<System.Collections.Generic.List<global::Talrelia.Data.Attendance>>(
				System.Reflection.MethodBase.GetCurrentMethod().Name,
				new object[] {
					sessionId});
		}

		public void Subscribe(
			global::Talrelia.Services.AttendanceServiceSubscriptionTopics topic, System.String subscriberName)
		{
			base.Subscribe(topic, subscriberName);
		}

		public void OpenService()
		{
			// A call that takes no parameters passes an empty argument array.
			this.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, new object[0]);
		}

		public void UnsubscribeAll()
		{
			this.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, new object[0]);
		}

		public void CloseService()
		{
			this.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, new object[0]);
		}

		public global::Talrelia.Services.ServiceInitialisationStatus GetServiceInitialisationStatus()
		{
			return this.Invoke<global::Talrelia.Services.ServiceInitialisationStatus>(System.Reflection.MethodBase.GetCurrentMethod().Name, new object[0]);
		}

		public System.Version GetServiceVersion()
		{
			return this.Invoke<System.Version>(System.Reflection.MethodBase.GetCurrentMethod().Name, new object[0]);
		}

		public void SubscribeToOtherServices()
		{
			this.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, new object[0]);
		}

		public void ServiceInitialisationStatusChanged(
			global::Talrelia.Services.ServiceInitialisationStatus status, System.String serviceName)
		{
			// Each callback throws NotSupportedException, so any call to it through this object
			// fails.
			throw new System.NotSupportedException("Method is not available in proxy.");
		}

		public void SmartcardIdentitiesInserted(
			System.Collections.Generic.List<System.UInt32> smartcardUids)
		{
			throw new System.NotSupportedException("Method is not available in proxy.");
		}

		public void SmartcardIdentitiesRemoved(
			System.Collections.Generic.List<System.UInt32> smartcardUids)
		{
			throw new System.NotSupportedException("Method is not available in proxy.");
		}
	}
} // Talrelia.Services
