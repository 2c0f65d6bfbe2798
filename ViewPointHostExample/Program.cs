using System;
using System.Windows.Threading;
using Talrelia.ViewPoint;
using Talrelia.ViewPoint.Data;
using Talrelia.ViewPoint.Utilities;

namespace ViewPointHostExample
{
    // PowerPoint's part (the host of the ViewPoint add-in): it starts the add-in, starts a slide show in Presenter View and
    // activates a vote on a slide's question once the add-in knows the voting hubs. Usage: ViewPointHostExample.exe [server]
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            using (var addIn = new GlobalState(args.Length > 0 ? args[0] : "localhost"))
            {
                bool shown = false;
                SlideShowVoting voting = null;
                addIn.StatusMonitor.ServiceStatusChangedEvent += status =>
                {
                    Console.WriteLine("services: " + status.OverallStatus);
                    if (status.OverallStatus == ServiceStatus.ServiceStatusEnum.OK && !shown)
                    {
                        shown = true;
                        // after the vote controller has heard of the live services
                        dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => SlideShow(voting, dispatcher)));
                    }
                };
                using (voting = new SlideShowVoting(addIn))
                {
                    Dispatcher.Run();
                }
            }
        }

        private static void SlideShow(SlideShowVoting voting, Dispatcher dispatcher)
        {
            VoteController voteController = voting.VoteController;
            // the add-in's slide code: the vote's chart slide
            voteController.DeleteDataCallback += () => { };
            voteController.UpdateNonPolledSlideCallback += () => { };
            voteController.VoteResponsesReadyCallback += responses =>
            {
                Console.WriteLine(responses.Count + " responses");
                voting.SlideShowEnd();
                dispatcher.InvokeShutdown();
            };
            voteController.VoteCancelledCallback += dispatcher.InvokeShutdown;

            if (!voting.SlideShowBegin(true))
            {
                dispatcher.InvokeShutdown();
                return;
            }
            var question = new MultipleChoiceQuestion { Text = "Which colour?", MaxNumResponses = 1, GUID = Guid.NewGuid() };
            question.Choices.Add(new DiscreteChoice(1, "1", "Red"));
            question.Choices.Add(new DiscreteChoice(1, "2", "Green"));
            voteController.Activate(ViewPointAddInConstants.SlideType.PollOrMultichoice, false, true, question,
                new CountdownOptions { Length = 30 }, 0, 0);
        }
    }
}
