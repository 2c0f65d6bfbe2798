using System;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;
using Talrelia.Modules;
using Talrelia.Services;
using Talrelia.ViewPoint;
using Talrelia.ViewPoint.Data;
using Talrelia.ViewPoint.Utilities;

namespace ViewPointHostExample
{
    // The host's part of ViewPoint (PowerPoint's in the product): the container, the proxy modules, a vote on a question.
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // VoteController hands the adapters' events on through Application.Current.Dispatcher
            var application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };

            IUnityContainer container = new UnityContainer();
            container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            // resolved by VoteController and by LiveServiceDataAdapter: one monitor
            container.RegisterType<ServiceStatusMonitor>(new ContainerControlledLifetimeManager());

            foreach (string module in new[] { "Talrelia.Modules.Module, Talrelia.Modules.MultipleChoiceVoteActionServiceProxyModule",
                "Talrelia.Modules.Module, Talrelia.Modules.AgendaServiceProxyModule" })
            {
                ((IModule)container.Resolve(Type.GetType(module, true))).Initialize();
            }
            // services no module registers (endpoints in App.config)
            container.RegisterInstance<IAudienceDisplayService>(new AudienceDisplayServiceSendOnlyProxy("AudienceDisplayServiceClient"));
            container.RegisterInstance<INumericVoteActionService>(new NumericVoteActionServiceSendOnlyProxy("NumericVoteActionServiceClient"));
            container.RegisterInstance<ITextVoteActionService>(new TextVoteActionServiceSendOnlyProxy("TextVoteActionServiceClient"));
            container.RegisterInstance<ISessionManagerService>(new SessionManagerServiceSendOnlyProxy("SessionManagerServiceClient"));
            container.RegisterInstance<IWorkflowManagerService>(new WorkflowManagerSendOnlyProxy("WorkflowManagerServiceClient"));

            var voteController = new VoteController(container) { ServiceInterfaceMode = VoteController.ServiceMode.Live };
            voteController.DeleteDataCallback += () => { };
            voteController.UpdateNonPolledSlideCallback += () => { };
            voteController.VoteResponsesReadyCallback += responses => Console.WriteLine(responses.Count + " responses");
            voteController.VoteClosedCallback += application.Shutdown;
            voteController.VoteCancelledCallback += application.Shutdown;

            // the modules' proxies connect to the services program
            container.Resolve<IEventAggregator>().GetEvent<EndpointAddressChangedEvent>().Publish("localhost");

            var question = new MultipleChoiceQuestion { Text = "Which colour?", MaxNumResponses = 1 };
            question.Choices.Add(new DiscreteChoice(1, "1", "Red"));
            question.Choices.Add(new DiscreteChoice(1, "2", "Green"));
            application.Startup += (sender, e) =>
            {
                voteController.InitialisePoll();
                voteController.Activate(ViewPointAddInConstants.SlideType.PollOrMultichoice, false, true, question,
                    new CountdownOptions { Length = 30 }, 0, 0);
            };
            application.Run();
            voteController.FinalisePoll();
            voteController.Dispose();
        }
    }
}
