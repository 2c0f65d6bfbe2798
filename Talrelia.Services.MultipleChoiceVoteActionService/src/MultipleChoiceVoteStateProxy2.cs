/*
 * Tracks hub state for a multiple-choice vote on top of the base voting proxy, with a factory that
 * builds it for each of three ways of reaching the service. Opening a vote stores the handle the
 * hub returns and marks it pending. A later mode-handle update with the same value marks it
 * locked, and closing the vote clears both. The Handle… methods store pushed feature, access point
 * and mode data and return Subscribed. Most getters report Unknown, null or false while Subscribed
 * is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using APIInterfaces;
using APIInterfaces.MultiChoiceVoting;
using MultiChoiceVotingAPIProxy;
using DeviceStatus = APIInterfaces.DeviceStatus;
using SubscriptionServices;

namespace Talrelia.Services
{
  /// <summary>
  /// Each overload passes its arguments unchanged to the matching internal constructor, so code
  /// outside this assembly can only create proxies through this factory.
  /// </summary>
  public class MultipleChoiceVoteStateProxyFactory : ISubscriptionServiceProxyFactory<MultipleChoiceVoteStateProxy>
  {
    /// <summary>
    /// Overload for an endpoint taken only from a configuration name.
    /// </summary>
    public MultipleChoiceVoteStateProxy CreateInstance(string             hubUid,
                                                       string             subscriberName,
                                                       ISubscriptionEvent callbackObject,
                                                       List<string>       eventTypeNames,
                                                       string             endpointConfigurationName,
                                                       bool               retryIfInitialSubscribeFails)
    {
      return new MultipleChoiceVoteStateProxy(hubUid,
                                              subscriberName,
                                              callbackObject,
                                              eventTypeNames,
                                              endpointConfigurationName,
                                              retryIfInitialSubscribeFails);
    }

    /// <summary>
    /// Overload for a configuration name whose address is overridden by a string.
    /// </summary>
    public MultipleChoiceVoteStateProxy CreateInstance(string             hubUid,
                                                       string             subscriberName,
                                                       ISubscriptionEvent callbackObject,
                                                       List<string>       eventTypeNames,
                                                       string             endpointConfigurationName,
                                                       string             remoteAddress,
                                                       bool               retryIfInitialSubscribeFails)
    {
      return new MultipleChoiceVoteStateProxy(hubUid,
                                              subscriberName,
                                              callbackObject,
                                              eventTypeNames,
                                              endpointConfigurationName,
                                              remoteAddress,
                                              retryIfInitialSubscribeFails);
    }

    /// <summary>
    /// Overload for an explicit binding and endpoint address with no configuration name.
    /// </summary>
    public MultipleChoiceVoteStateProxy CreateInstance(string             hubUid,
                                                       string             subscriberName,
                                                       ISubscriptionEvent callbackObject,
                                                       List<string>       eventTypeNames,
                                                       Binding            binding,
                                                       EndpointAddress    remoteAddress,
                                                       bool               retryIfInitialSubscribeFails)
    {
      return new MultipleChoiceVoteStateProxy(hubUid,
                                              subscriberName,
                                              callbackObject,
                                              eventTypeNames,
                                              binding,
                                              remoteAddress,
                                              retryIfInitialSubscribeFails);
    }
  }

  /// <summary>
  /// Keeps the handle requested by this client apart from the handle the hub reports as current, so
  /// callers can tell whether their vote mode holds the devices.
  /// </summary>
  public class MultipleChoiceVoteStateProxy : MultiChoiceVotingProxy
  {
    private bool                          _licenced;
    private uint?                         _licensedDeviceLimit;
    private uint?                         _remainingLicenceDays;
    private bool                          _open;
    /// <summary>
    /// Handle from the last successful open request; 0 means none is held.
    /// </summary>
    private uint                          _requestedModeHandle;
    /// <summary>
    /// Last handle pushed through HandleModeHandleUpdate; 0 is treated as no active mode.
    /// </summary>
    private uint                          _currentModeHandle;
    private HandleLockStatus              _handleLockStatus;
    /// <summary>
    /// Stays null until the first access point update, because Initialise does not set it.
    /// </summary>
    private List<DeviceStatus.AccessPoint> _accessPoints;

    /// <summary>
    /// None means no request is held, Pending means the open was accepted but the hub has not yet
    /// reported that handle, and Locked means it has.
    /// </summary>
    private enum HandleLockStatus
    {
      None,
      Pending,
      Locked
    }

    /// <summary>
    /// Every constructor runs the base constructor first and then Initialise.
    /// </summary>
    internal MultipleChoiceVoteStateProxy(string             hubUid,
                                          string             subscriberName,
                                          ISubscriptionEvent callbackObject,
                                          List<string>       eventTypeNames,
                                          string             endpointConfigurationName,
                                          bool               retryIfInitialSubscribeFails)
      : base(hubUid,
             subscriberName,
             callbackObject,
             eventTypeNames,
             endpointConfigurationName,
             retryIfInitialSubscribeFails)
    {
      Initialise();
    }

    internal MultipleChoiceVoteStateProxy(string             hubUid,
                                          string             subscriberName,
                                          ISubscriptionEvent callbackObject,
                                          List<string>       eventTypeNames,
                                          string             endpointConfigurationName,
                                          string             remoteAddress,
                                          bool               retryIfInitialSubscribeFails)
      : base(hubUid,
             subscriberName,
             callbackObject,
             eventTypeNames,
             endpointConfigurationName,
             remoteAddress,
             retryIfInitialSubscribeFails)
    {
      Initialise();
    }

    internal MultipleChoiceVoteStateProxy(string             hubUid,
                                          string             subscriberName,
                                          ISubscriptionEvent callbackObject,
                                          List<string>       eventTypeNames,
                                          Binding            binding,
                                          EndpointAddress    remoteAddress,
                                          bool               retryIfInitialSubscribeFails)
      : base(hubUid,
             subscriberName,
             callbackObject,
             eventTypeNames,
             binding,
             remoteAddress,
             retryIfInitialSubscribeFails)
    {
      Initialise();
    }

    /// <summary>
    /// Applies the device override flags here and passes the rest of the request to the base call
    /// unchanged.
    /// </summary>
    public APIMethodInvocationResult RequestOpenModalMultiChoiceVote(List<string> choices,
                                                                 byte minNumResponses,
                                                                 byte maxNumResponses,
                                                                 MultiChoiceVotingFlags flags,
                                                                 OptionalIdentityType requiredIdentityOption,
                                                                 string shortCaption,
                                                                 MultiChoiceDeviceOptionFlags deviceOverrideFlags)
    {
      bool deviceChoiceNumbersOnly = (deviceOverrideFlags & MultiChoiceDeviceOptionFlags.ChoiceNumbersOnlyShowOnDevice) != 0;
      bool deviceHideBuddyText = (deviceOverrideFlags & MultiChoiceDeviceOptionFlags.ChoiceHideBuddyTextOnDevice) != 0;
      // Hiding buddy text keeps the number of choices but blanks each one, so three choices become
      // three empty strings. A null list throws here, but only when this flag is set.
      if (deviceHideBuddyText) choices = Enumerable.Repeat(string.Empty, choices.Count).ToList<string>();

      // With ChoiceNumbersOnlyShowOnDevice set, an empty caption is sent instead of shortCaption.
      APIMethodInvocationResult invokeResult = base.RequestOpenModalMultiChoiceVote(choices, 
                                                                                    minNumResponses, 
                                                                                    maxNumResponses, 
                                                                                    flags, 
                                                                                    requiredIdentityOption, 
                                                                                    deviceChoiceNumbersOnly ? string.Empty : shortCaption);
      // A null or non-OK result clears any earlier handle, so HandleMatches and
      // CloseModalMultipleChoiceVote stop acting on it.
      if (invokeResult != null && invokeResult.Result == APIMethodInvocationResultType.OK)
      {
        _requestedModeHandle = invokeResult.Handle;
        // Stays Pending until HandleModeHandleUpdate reports this same handle.
        _handleLockStatus = HandleLockStatus.Pending;
      }
      else
      {
        _requestedModeHandle = 0;
        _handleLockStatus = HandleLockStatus.None;
      }
      return invokeResult;
    }

    public void CloseModalMultipleChoiceVote()
    {
      // The close is sent only while a handle is held, so calling this again after the first close
      // does nothing.
      if (_requestedModeHandle != 0)
      {
        base.CloseModalMultiChoiceVote(_requestedModeHandle);
        _requestedModeHandle = 0;
        // State is reset whatever the base close returns, because its result is not checked.
        _handleLockStatus = HandleLockStatus.None;
      }
    }

    /// <summary>
    /// Overwrites all four licence and open fields from the update and returns Subscribed rather
    /// than any result of the update.
    /// </summary>
    public bool HandleFeatureStatusUpdate(FeatureStatus featureStatus)
    {
      _licenced             = featureStatus.Licenced;
      _open                 = featureStatus.Open;
      _licensedDeviceLimit  = featureStatus.LicensedDeviceLimit;
      _remainingLicenceDays = featureStatus.RemainingLicenceDays;
      return Subscribed;
    }

    public bool HandleAccessPointListChanged(List<DeviceStatus.AccessPoint> aps)
    {
      // Stores the caller's list itself, and GetAccessPointList hands back that same list.
      _accessPoints = aps;
      return Subscribed;
    }

    public bool HandleModeHandleUpdate(uint modeHandle)
    {
      _currentModeHandle = modeHandle;

      // Say requested 42 is Pending: an update of 17 leaves it Pending, and a later update of 42
      // makes it Locked. Nothing here moves a handle from Locked back to Pending, so later changes
      // show up through ModeLost instead.
      if (_handleLockStatus == HandleLockStatus.Pending && _currentModeHandle == _requestedModeHandle)
        _handleLockStatus = HandleLockStatus.Locked;
      return Subscribed;
    }

    public bool GetHubFeatureLicenced()
    {
      // Stays false while Subscribed is false, even if a licence was recorded earlier.
      return Subscribed && _licenced;
    }

    public uint? GetLicensedDeviceLimit()
    {
      // Null means either not subscribed or that the hub sent no limit.
      if (Subscribed) return _licensedDeviceLimit;
      return null;
    }

    public HubFeatureAvailabilityState GetHubFeatureAvailabilityState()
    {
      if (!Subscribed) return HubFeatureAvailabilityState.Unknown;
      // Depends only on the Open flag, not on the licence.
      return _open ? HubFeatureAvailabilityState.Available : HubFeatureAvailabilityState.NotAvailable;
    }

    public DeviceFeatureAvailabilityState GetDeviceFeatureAvailabilityState()
    {
      // A current handle of 0 gives NotAvailable. Requested 42 with current 42 gives Available.
      // Current 42 with requested 0 or 7 gives Blocked.
      if (!Subscribed) return DeviceFeatureAvailabilityState.Unknown;
      return _currentModeHandle == 0 ? DeviceFeatureAvailabilityState.NotAvailable
                                     : (_requestedModeHandle == _currentModeHandle ? DeviceFeatureAvailabilityState.Available : DeviceFeatureAvailabilityState.Blocked) ;

    }

    public List<APIInterfaces.DeviceStatus.AccessPoint> GetAccessPointList()
    {
      // Not gated on Subscribed, and returns null before the first access point update.
      return _accessPoints;
    }

    public bool HandleMatches(uint handle)
    {
      // A handle of 0 never matches, even while no request is held.
      return _requestedModeHandle != 0 && _requestedModeHandle == handle;
    }

    public bool ModeLost()
    {
      // True only after a lock was reached and then the subscription dropped or the current handle
      // moved away. For example, after locking on 42, an update to 0 makes this true. A Pending or
      // closed request never counts as lost.
      return _handleLockStatus == HandleLockStatus.Locked && (!Subscribed || 
                                                               _requestedModeHandle != 0 && 
                                                               _currentModeHandle != _requestedModeHandle) ;
    }

    // Helpers

    private void Initialise()
    {
      // Resets to unlicensed, closed, no handles and no lock. The licence-days value is left at
      // its default null.
      _licenced             = false;
      _licensedDeviceLimit  = null;
      _open                 = false;
      _requestedModeHandle  = 0;
      _currentModeHandle    = 0;
      _handleLockStatus     = HandleLockStatus.None;
    }
  }
}
