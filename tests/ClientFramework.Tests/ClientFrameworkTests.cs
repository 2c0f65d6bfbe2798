/*
 * Xunit tests of two client framework pieces. BetterObservableCollection holds back change
 * notifications between BeginEdit and EndEdit or CancelEdit. HubConnectionEvent goes through the
 * composite library's EventAggregator to a handler that records each state it receives.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Microsoft.Practices.Composite.Events;
using Talrelia.Modules.Shared.Events;
using Talrelia.MVVM;
using Xunit;

namespace ClientFramework.Tests
{
    public class ClientFrameworkTests
    {
        // A handset list update is batched: bound views get one Reset for a changed list, nothing for an unchanged one.
        [Fact]
        public void EditedCollectionNotifiesOnceOnEndAndNotAtAllOnCancel()
        {
            var collection = new BetterObservableCollection<int>();
            var actions = new List<NotifyCollectionChangedAction>();
            ((INotifyCollectionChanged)collection).CollectionChanged += (s, e) => actions.Add(e.Action);

            collection.BeginEdit();
            collection.Add(1);
            collection.Add(2);
            collection.EndEdit();
            collection.BeginEdit();
            collection.CancelEdit();
            collection.Add(3);

            // Traced: the two Adds in the first edit give one Reset at EndEdit, the empty edit
            // closed by CancelEdit gives nothing, and Add(3) outside any edit gives its own Add,
            // so the list is Reset then Add.
            Assert.Equal(new List<NotifyCollectionChangedAction> { NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Add }, actions);
        }

        // The hub connection publishes Connected; each module subscribes the feature on its own name for that state.
        [Fact]
        public void ModulesSeeConnectedUnderTheirOwnStateNames()
        {
            var aggregator = new EventAggregator();
            var seen = new List<HubConnectionState.HubConnectionStates>();
            // keepSubscriberReferenceAlive makes the aggregator hold the lambda strongly. By
            // default it keeps only a weak reference, and this closure, held nowhere else, could
            // be collected before Publish.
            aggregator.GetEvent<HubConnectionEvent>().Subscribe(state => seen.Add(state.State), keepSubscriberReferenceAlive: true);

            // With the default publisher-thread option the handler runs inside Publish, so seen is
            // filled before the assertions run.
            aggregator.GetEvent<HubConnectionEvent>().Publish(new HubConnectionState(HubConnectionState.HubConnectionStates.Connected, "net.tcp://127.0.0.1:1/"));

            Assert.Equal(new List<HubConnectionState.HubConnectionStates> { HubConnectionState.HubConnectionStates.Valid }, seen);
            Assert.Equal(HubConnectionState.HubConnectionStates.Online, seen[0]);
            Assert.Equal(HubConnectionState.HubConnectionStates.Initialized, seen[0]);
            Assert.Equal(HubConnectionState.HubConnectionStates.Changed, seen[0]);
        }
    }
}
