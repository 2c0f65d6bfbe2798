using System.Threading;
using Microsoft.Practices.Composite.Events;
using Services.Tests;
using Talrelia.Modules;
using Talrelia.Services;
using Talrelia.ViewPoint;
using Xunit;

namespace ViewPoint.Tests
{
    /// <summary>ViewPoint's status monitor against the programs: the hub (licensed, on the base station) and the services program.</summary>
    public class StatusMonitorProgramsTests : IClassFixture<ServicesFixture>
    {
        public StatusMonitorProgramsTests(ServicesFixture program)
        {
        }

        [Fact]
        public void StatusMonitorReachesOkWhenTheMeetingConnects()
        {
            var events = new EventAggregator();
            // as ViewPointHostExample registers the numeric vote action service
            using (var multiChoice = new MultipleChoiceVoteActionServiceSendOnlyProxy("MultipleChoiceVoteActionServiceClient"))
            using (var numeric = new NumericVoteActionServiceSendOnlyProxy("NumericVoteActionServiceClient"))
            {
                // a missing service fails the call instead of being retried
                multiChoice.RetryOpen = numeric.RetryOpen = false;
                var monitor = new ServiceStatusMonitor(events, multiChoice, numeric, null);
                ServiceStatus status = null;
                monitor.ServiceStatusChangedEvent += s => status = s;

                // the services hear the hub's features and access points a moment after they start
                for (int i = 0; ; i++)
                {
                    events.GetEvent<MeetingConnectedEvent>().Publish(new MeetingConnectedData());
                    if (status.OverallStatus == ServiceStatus.ServiceStatusEnum.OK || i == 100) break;
                    Thread.Sleep(100);
                }
                Assert.Equal(ServiceStatus.ServiceStatusEnum.OK, status.OverallStatus);
                Assert.Equal(1u, status.NumLicensedHubs);
            }
        }
    }
}
