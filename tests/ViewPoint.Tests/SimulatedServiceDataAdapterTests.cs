/*
 * Checks the simulated adapter's answers. With 5000 simulated handsets, every handset answers
 * once, using only the question's keys and no more keys than the question allows. A vote that is
 * cancelled and then opened again gets answers only from the new vote's handsets. The handset
 * count is set on the shared PreferenceOptions.Instance before each adapter is built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talrelia.ViewPoint.Data;
using Talrelia.ViewPoint.DataServiceInterface;
using Xunit;

namespace ViewPoint.Tests
{
    public class SimulatedServiceDataAdapterTests
    {
        [Fact]
        public void MultipleChoiceVoteGetsAnAnswerFromEverySimulatedHandset()
        {
            // more handsets than milliseconds in the simulated voting period: the answers come without pauses
            const int handsets = 5000;
            // This is set before the adapter is constructed.
            PreferenceOptions.Instance.NumberSimulatedHandsets = handsets;
            var adapter = new SimulatedServiceDataAdapter();
            var question = new MultipleChoiceQuestion { Text = "Which?", MaxNumResponses = 2 };
            question.Choices.Add(new DiscreteChoice(2, "1", "Red"));
            question.Choices.Add(new DiscreteChoice(2, "2", "Green"));
            question.Choices.Add(new DiscreteChoice(2, "3", "Blue"));
            var allAnswered = new ManualResetEventSlim();
            bool opened = false;
            adapter.VoteOpened += () => opened = true;
            // The list passed to the event has one entry per handset that has answered, so it
            // reaches 5000 only when all of them have.
            adapter.VoteResponseReceived += r => { if (r.Count == handsets) allAnswered.Set(); };
            List<Response> closed = null;
            adapter.VoteClosed += r => closed = r;

            adapter.RequestOpenVote(question, APIInterfaces.OptionalIdentityType.Anonymous);
            // Wait takes milliseconds, so the vote fails the test if it takes longer than 20
            // seconds.
            Assert.True(allAnswered.Wait(20000));
            adapter.RequestStopVote(question);

            Assert.True(opened);
            Assert.Equal(ViewPointObject.DataSource.Local, question.Source);
            // There are as many distinct UIDs as handsets, so no handset answers twice and none is
            // left out.
            Assert.Equal(handsets, closed.Select(r => r.UID).Distinct().Count());
            foreach (Response r in closed)
            {
                // A handset can pick up to MaxNumResponses keys, and they are joined with commas,
                // for example "1,3".
                string[] keys = r.Value.Split(',');
                Assert.InRange(keys.Length, 1, 2);
                Assert.All(keys, k => Assert.Contains(k, new[] { "1", "2", "3" }));
            }
        }

        [Fact]
        public void AVoteCancelledAndOpenedAgainGetsAnswersOnlyFromItsOwnHandsets()
        {
            PreferenceOptions.Instance.NumberSimulatedHandsets = 50;
            var adapter = new SimulatedServiceDataAdapter();
            var question = new MultipleChoiceQuestion { Text = "Which?", MaxNumResponses = 1 };
            question.Choices.Add(new DiscreteChoice(1, "1", "Red"));
            var twentyAnswered = new ManualResetEventSlim();
            // Twenty answers show that the first generator is running before the vote is
            // cancelled.
            adapter.VoteResponseReceived += r => { if (r.Count == 20) twentyAnswered.Set(); };

            adapter.RequestOpenVote(question, APIInterfaces.OptionalIdentityType.Anonymous);
            Assert.True(twentyAnswered.Wait(20000));
            adapter.RequestCancelVote(question);
            adapter.RequestOpenVote(question, APIInterfaces.OptionalIdentityType.Anonymous);
            // The pause gives the second generator time to add answers before the stop.
            Thread.Sleep(700);
            adapter.RequestStopVote(question);

            // one generator numbers its handsets from 0 without gaps
            List<int> handsets = adapter.Responses.Select(r => int.Parse(r.UID)).OrderBy(h => h).ToList();
            // If the stopped vote holds 12 answers, their UIDs must be exactly 0 to 11. An answer
            // left over from the cancelled generator would cause a duplicate or a gap.
            Assert.Equal(Enumerable.Range(0, handsets.Count), handsets);
        }
    }
}
