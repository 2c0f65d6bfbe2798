using System;
using System.Windows.Threading;
using Talrelia.ViewPoint.Data;

namespace Talrelia.ViewPoint
{
    // Runs each vote without a presenter (for unattended test runs): it presses the keys the presenter would press.
    // It is on when the environment variable TALRELIA_VIEWPOINT_AUTOMATE is set.
    internal static class VoteControllerAutomator
    {
        public static bool Activate()
        {
            return Environment.GetEnvironmentVariable("TALRELIA_VIEWPOINT_AUTOMATE") != null;
        }

        public static void SendKeys(VotePromptState state, CountdownOptions countdownOptions)
        {
            if (state == null)
            {
                return;
            }

            switch (state.VoteState)
            {
                case VoteState.Waiting:
                case VoteState.Failing:
                case VoteState.Invalid:
                    PressEnter();
                    break;
                case VoteState.Polling:
                    // Without a countdown, close the vote once every known handset has answered
                    if (countdownOptions == null && state.NumKnownHandsets > 0 && state.NumRespondedHandsets >= state.NumKnownHandsets)
                    {
                        PressEnter();
                    }
                    break;
            }
        }

        // Sent once the prompt has finished handling the current key, so that the hook can take it
        private static void PressEnter()
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                new Action(() => System.Windows.Forms.SendKeys.SendWait("{ENTER}")));
        }
    }
}
