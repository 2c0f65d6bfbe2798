/*
 * Discovers hub endpoints, checks that each one answers with a compatible API version, and
 * publishes the resulting list to subscribers. ConnectToDefaultEndpoints turns the value names
 * under a local-machine registry key into net.tcp addresses on this host and passes them to
 * SetHubEndpointList on a background task. SetHubEndpointList queries every address and only
 * publishes HubEndpointListChanged, replacing _currentHubEndpointList, when all of them answered;
 * otherwise it retries every 10 seconds until five minutes pass or the service is closed.
 * OpenService and CloseService set _serviceOpen, which both the status query and the retry loop
 * read, so OpenService must have run first or the loop gives up after its first failed pass.
 * Subscription and publishing calls go through the ISubscriberAccess given at construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using APIInterfaces;
using APIStatusProxy;
using Talrelia.Diagnostics;
using Microsoft.Win32;
using SubscriptionServices;

namespace Talrelia.Services
{
    /// <summary>
    /// WCF creates one instance for all callers and dispatches their calls one at a time, so the
    /// fields below are shared by every client.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class WorkflowManagerService : IWorkflowManagerSubscriptionService
    {
        /// <summary>
        /// The last list for which every hub answered; Initialize sets it to an empty list, and
        /// only a fully successful pass in SetHubEndpointList replaces it.
        /// </summary>
        List<SubscriptionEndpoint> _currentHubEndpointList;

        ISubscriberAccess<IWorkflowManagerServiceEvents> _subscriberAccess;

        /// <summary>
        /// Set by OpenService and cleared by CloseService; GetServiceInitialisationStatus and the
        /// retry loop in SetHubEndpointList both read it.
        /// </summary>
        bool _serviceOpen;

        #region Constructors

        [ExcludeFromCodeCoverage]
        public WorkflowManagerService()
        {
            // The parameterless constructor builds the concrete subscriber access itself, while
            // the other constructor lets a caller supply one, for example a test double.
            Initialize(new SubscriberAccess<IWorkflowManagerServiceEvents>());
        }

        public WorkflowManagerService(ISubscriberAccess<IWorkflowManagerServiceEvents> subscriberAccess)
        {
            Initialize(subscriberAccess);
        }

        #endregion

        #region ISubscriptionService Implementation

        [ExcludeFromCodeCoverage]
        public bool AmISubscribed()
        {
            return _subscriberAccess.AmISubscribed();
        }

        #endregion

        #region IPublisher Implementation

        public void ConnectToDefaultEndpoints()
        {
            // An 8-byte pointer means a 64-bit process, which reads the key under the Wow6432Node
            // branch; a 32-bit process reads the plain path.
            var registryPath = IntPtr.Size == 8
                                   ? @"SOFTWARE\Wow6432Node\TALRELIA\TALRELIAServices\HubEndpoints\"
                                   : @"SOFTWARE\TALRELIA\TALRELIAServices\HubEndpoints\";
            var endpoints = new List<string>();
            var key = Registry.LocalMachine.OpenSubKey(registryPath);
            if (key != null)
            {
                var subkeys = key.GetValueNames();
                // The names are already copied into an array, so the key can be closed before the
                // addresses are built.
                key.Close();
                if (subkeys != null)
                {
                    // If GetHostName throws, the exception is swallowed and the addresses use
                    // localhost.
                    var hostname = "localhost";
                    try
                    {
                        hostname = System.Net.Dns.GetHostName();
                    }
                    catch
                    {
                    }
                    foreach (var subKey in subkeys)
                    {
                        var address = string.Format(@"net.tcp://{0}/{1}/", hostname, subKey);
                        if (address != null)
                            endpoints.Add(address);
                    }
                }
            }
            // When the key is missing or has no values, no task starts and the current list is
            // left unchanged.
            if (endpoints.Count > 0)
            {
                // The connection loop can block for up to five minutes, so it runs on a separate
                // task and this method returns at once.
                Task.Factory.StartNew(() =>
                    { SetHubEndpointList(endpoints); });
            }
        }

        /// <summary>
        /// This returns the field's own list object, not a copy.
        /// </summary>
        public List<SubscriptionEndpoint> GetHubEndpointList()
        {
            return _currentHubEndpointList;
        }

        public void SetHubEndpointList(List<string> hubEndpointAddresses)
        {
            // A null list does nothing: no connection attempt, no log entry and no publish.
            if (hubEndpointAddresses != null)
            {
                //Attempt to connect to these endpoints for 5 minutes, if it fails then give up.
                bool isStillTrying = true;
                // UTC start time for the five-minute limit, measured across all passes.
                DateTime startConnectTime = DateTime.UtcNow;
                while (isStillTrying)
                {
                    Log.Info("WorkflowManagerService: Attempting to connect to hubs:" +
                                     string.Join(", ", hubEndpointAddresses));
                    // Each pass builds a fresh list, so the entries from a failed pass are never
                    // published.
                    var newHubEndpointsList = new List<SubscriptionEndpoint>();
                    bool haveConnectionToHub = true;

                    //Attempt to connect to endpoints, and if a connection fails to any, don't publish the list (so the user doesn't think it's connected to all of them)
                    foreach (var hubEndpointAddress in hubEndpointAddresses)
                    {
                        try
                        {
                            // An address with another scheme is logged and skipped but does not
                            // count as a failure, so it is simply missing from the published list.
                            if (hubEndpointAddress.StartsWith("net.tcp://"))
                            {
                                var binding =
                                    new NetTcpBinding()
                                    {
                                        Security = new NetTcpSecurity() {Mode = SecurityMode.None}
                                    };
                                var endpointAddress = new EndpointAddress(new Uri(hubEndpointAddress + "apiInformation"),
                                                                           EndpointIdentity.CreateSpnIdentity(string.Empty));

                                //Connecting to the proxy makes this service a client to the endpoint specified!!!
                                var interfaceInformationProxy = new APIInterfaceInformationProxy(binding,
                                                                                                  endpointAddress);
                                // This remote call is where an unreachable hub fails; the
                                // exception is handled by the catch blocks below.
                                var interfaceInformation = interfaceInformationProxy.GetInterfaceInformation();

                                var fullVersion = interfaceInformation.APIVersion;
                                // The hub is compatible when its major version equals the required
                                // major version and its minor version is at least the required
                                // one. With required 2.3, a hub at 2.5 is Detected, while 2.1 or
                                // 3.0 is DetectedIncorrectVersion, and both cases are still added
                                // to the list.
                                EndpointDetectionState detectionState =
                                    fullVersion.Major == VersionConstants.APIInterfaceVersion.Major &&
                                    fullVersion.Minor >= VersionConstants.APIInterfaceVersion.Minor
                                        ? EndpointDetectionState.Detected
                                        : EndpointDetectionState.DetectedIncorrectVersion;
                                newHubEndpointsList.Add(new SubscriptionEndpoint
                                    {
                                        EndpointUID = interfaceInformation.HubUid,
                                        Address = hubEndpointAddress,
                                        DetectionState = detectionState,
                                        DisplayName = interfaceInformation.DisplayName
                                    });
                            }
                            else
                            {
                                Log.Error("Endpoint address {0} has incorrect protocol ", hubEndpointAddress);
                            }
                        }
                        catch (EndpointNotFoundException)
                        {
                            Log.Error("Endpoint {0} not found", hubEndpointAddress);
                            // The failure is recorded, but the loop goes on to the remaining
                            // addresses so every unreachable hub is logged in the same pass.
                            haveConnectionToHub = false;
                            continue;
                        }
                        catch (Exception e)
                        {
                            Log.Error("Exception calling GetInterfaceInformation() on endpoint {0} {1}",
                                              hubEndpointAddress, e.ToString());
                            haveConnectionToHub = false;
                            continue;
                        }
                    }

                    if (!haveConnectionToHub)
                    {
                        //Check for 5 minutes before exiting
                        if ((DateTime.UtcNow - startConnectTime).TotalMinutes > 5 || !_serviceOpen)
                        {
                            if (!_serviceOpen)
                            {
                                Log.Error(
                                    "WorkflowManagerService: services were manually shut down by pressing Q");
                                Console.WriteLine(
                                    "services were manually shut down by pressing Q");
                            }
                            else
                            {
                                Log.Error(
                                    "WorkflowManagerService: Tried unsuccessfully to connect to hubs for 5 minutes, giving up");
                                Console.WriteLine(
                                    "Tried unsuccessfully to connect to hubs for 5 minutes, giving up");
                            }
                            // Setting the flag ends the while loop, and continue skips straight to
                            // its condition.
                            isStillTrying = false;
                            continue;
                        }
                        else
                        {
                            // Waits 10 seconds between passes, blocking the task's thread, so up
                            // to about 30 passes fit in the five-minute limit.
                            Thread.Sleep(10000);
                        }
                    }
                    else
                    {
                        Log.Info("WorkflowManagerService: Hub connections all OK");
                        Console.WriteLine("Hub connections all OK");
                        // The field is replaced first and the same list object is then published,
                        // so subscribers and GetHubEndpointList see the same list.
                        _currentHubEndpointList = newHubEndpointsList;
                        Action<IWorkflowManagerServiceEvents> eventCall =
                            callback => callback.HubEndpointListChanged(newHubEndpointsList);
                        _subscriberAccess.Publish(
                            WorkflowManagerServiceSubscriptionTopics.HubEndpointListChanged,
                            eventCall);
                        isStillTrying = false;
                    }
                }
            }
        }

        #endregion

        #region ISubscriptionService Implementation

        [ExcludeFromCodeCoverage]
        public void UnsubscribeFromAllTopics()
        {
            _subscriberAccess.UnsubscribeFromAllTopics();
        }

        #endregion

        #region IWorkflowManagerSubscriptionService

        public void Subscribe(WorkflowManagerServiceSubscriptionTopics topic, string subscriberName)
        {
            _subscriberAccess.Subscribe(topic, subscriberName);
        }

        #endregion

        #region IServiceStatus Implementation

        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            // Reports Initialised only between OpenService and CloseService.
            return !_serviceOpen
                ? ServiceInitialisationStatus.Uninitialised
                : ServiceInitialisationStatus.Initialised;
        }

        public Version GetServiceVersion()
        {
            // Returns the version of the assembly that holds this class.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        #endregion

        #region IWorkFlowManagerService

        public void SubscribeToOtherServices()
        {
        }

        public void OpenService()
        {
            _serviceOpen = true;
            // The status change is published on the shared Status topic, with the runtime class
            // name identifying the sender.
            Action<IServiceStatusEvents> eventCall = (callback)
                => callback.ServiceInitialisationStatusChanged(ServiceInitialisationStatus.Initialised,
                                                               GetType().Name);
            _subscriberAccess.Publish(ServiceStatusEventsSubscriptionTopics.Status,
                                      (Action<IWorkflowManagerServiceEvents>)eventCall);
        }

        public void UnsubscribeAll()
        {
        }

        public void CloseService()
        {
            // Clearing the flag also makes a running connection loop give up after its next failed
            // pass.
            _serviceOpen = false;
            Action<IServiceStatusEvents> eventCall = (callback)
                => callback.ServiceInitialisationStatusChanged(ServiceInitialisationStatus.Uninitialised,
                                                               GetType().Name);
            _subscriberAccess.Publish(ServiceStatusEventsSubscriptionTopics.Status,
                                      (Action<IWorkflowManagerServiceEvents>)eventCall);
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            // Disposal goes only to the subscriber access; nothing else here holds resources.
            _subscriberAccess.Dispose();
        }

        #endregion

        /// <summary>
        /// Performs post construction initialisation (like resolving dependencies)
        /// </summary>
        void Initialize(ISubscriberAccess<IWorkflowManagerServiceEvents> subscriberAccess)
        {
            // Starting with an empty list means GetHubEndpointList returns an empty list, not
            // null, before any successful publish.
            _currentHubEndpointList = new List<SubscriptionEndpoint>();
            _subscriberAccess = subscriberAccess;
        }
    }
}
