using System;
using System.Windows.Forms;
using Talrelia.ViewPoint.Data;

namespace Talrelia.ViewPoint
{
    /// <summary>
    /// The WPF part of the add-in's start: the vote controller, which hands the adapters' events on through
    /// Application.Current, and the host's slide-show calls (the poll round, the Presenter View warning).
    /// </summary>
    public class SlideShowVoting : IDisposable
    {
        public VoteController VoteController { get; private set; }

        /// <summary>Creates the vote controller on the host's UI thread, then connects the start to the services.</summary>
        public SlideShowVoting(GlobalState start)
        {
            if (System.Windows.Application.Current == null)
            {
                new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
            }
            VoteController = new VoteController(start.Container);
            start.Connect();
        }

        /// <summary>The host starts a slide show: false when the presenter declines the Presenter View warning.</summary>
        public bool SlideShowBegin(bool presenterView)
        {
            if (presenterView && PreferenceOptions.Instance.WarnAgainstPresenterView)
            {
                using (var warning = new WarnAgainstPresenterView())
                {
                    bool goOn = warning.ShowDialog() == DialogResult.Yes;
                    PreferenceOptions.Instance.WarnAgainstPresenterView = !warning.DoNotShowAgain;
                    if (!goOn)
                    {
                        return false;
                    }
                }
            }
            VoteController.InitialisePoll();
            return true;
        }

        public void SlideShowEnd()
        {
            VoteController.FinalisePoll();
            VoteController.Reset();
        }

        public void Dispose()
        {
            VoteController.Dispose();
        }
    }
}
