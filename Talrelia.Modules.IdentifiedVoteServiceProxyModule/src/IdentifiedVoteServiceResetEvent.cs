/*
 * Event that signals the identified vote service was reset. Its object payload carries no data,
 * and the publisher passes a fresh object each time.
 */
using Talrelia.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using System.Windows.Threading;
using System.Windows;
using System.ServiceModel;

namespace Talrelia.Modules
{
    public class IdentifiedVoteServiceResetEvent : CompositePresentationEvent<object>
    {
    }
}
