using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Talrelia.Services;
using Talrelia.TalreliaHub;

namespace TalreliaServicesHost
{
    /// <summary>
    /// Creates the PC services, hosts each as a singleton at &lt;base&gt;/&lt;Name&gt;Service and starts them.
    /// The services they call are reached through the client endpoints of the configuration.
    /// </summary>
    public class ServicesHost : IDisposable
    {
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();
        private readonly PortSharing _portSharing;

        public readonly WorkflowManagerService WorkflowManager;
        public readonly MultipleChoiceVoteActionService MultipleChoiceVoteAction;
        public readonly IdentifiedVoteService IdentifiedVote;
        public readonly MailboxService Mailbox;

        public ServicesHost(string baseAddress)
            : this(baseAddress, new PortSharing(new Uri(baseAddress)))
        {
        }

        /// <param name="portSharing">the port shared with other services at the base address (the stand-ins)</param>
        public ServicesHost(string baseAddress, PortSharing portSharing)
        {
            // Under Mono every net.tcp listener and channel holds a pool thread while it waits
            ThreadPool.SetMinThreads(64, 64);
            // the events of the hubs' multichoicevoting and display services, which Talrelia.Services.MultipleChoiceVoteActionService and Talrelia.Services.MailboxService subscribe to
            APIInterfaces.KnownTypesRegistration.RegisterTypes();
            _portSharing = portSharing;
            WorkflowManager = new WorkflowManagerService();
            MultipleChoiceVoteAction = new MultipleChoiceVoteActionService();
            IdentifiedVote = new IdentifiedVoteService();
            Mailbox = new MailboxService();

            Host(WorkflowManager, typeof(IWorkflowManagerSubscriptionService), baseAddress + "/WorkflowManagerService");
            Host(MultipleChoiceVoteAction, typeof(IMultipleChoiceVoteActionSubscriptionService), baseAddress + "/MultipleChoiceVoteActionService");
            Host(IdentifiedVote, typeof(IIdentifiedVoteSubscriptionService), baseAddress + "/IdentifiedVoteService");
            Host(Mailbox, typeof(IMailboxSubscriptionService), baseAddress + "/MailboxService");

            // open first (WorkflowManager retries the hubs only while open), then subscribe to each other
            WorkflowManager.OpenService();
            MultipleChoiceVoteAction.OpenService();
            IdentifiedVote.OpenService();
            Mailbox.OpenService();
            IdentityCache.Instance.SubscribeToOtherServices();
            MultipleChoiceVoteAction.SubscribeToOtherServices();
            IdentifiedVote.SubscribeToOtherServices();
            Mailbox.SubscribeToOtherServices();
        }

        /// <summary>The hubs from the configuration, else those of the registry key WorkflowManagerService reads</summary>
        public Task ConnectToHubs(List<string> hubEndpointAddresses)
        {
            return Task.Run(() =>
            {
                if (hubEndpointAddresses.Count > 0)
                {
                    WorkflowManager.SetHubEndpointList(hubEndpointAddresses);
                }
                else
                {
                    WorkflowManager.ConnectToDefaultEndpoints();
                }
            });
        }

        private void Host(object service, Type contract, string address)
        {
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(contract, new NetTcpBinding(SecurityMode.None), new Uri(address), _portSharing.Add(new Uri(address)));
            host.Open();
            _hosts.Add(host);
        }

        public void Dispose()
        {
            foreach (ServiceHost host in _hosts)
            {
                host.Abort();
            }
            _portSharing.Dispose();
        }
    }
}
