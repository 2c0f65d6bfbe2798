// Stand-in: hosts the stand-ins of DatabaseAccess, DatabaseManager, SessionManager, Agenda, Attendance, PersonRegistration, LiveDatabaseBackup,
// NumericVoteAction, TextVoteAction, FundraiserAction, FundraiserCatalogManager and NumericVoteResultCalculation.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.LiveDatabaseBackup.ServiceContract;
using Talrelia.TalreliaHub;

namespace TalreliaServicesStandIn
{
    public class StandInHost : IDisposable
    {
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();
        private readonly PortSharing _portSharing;
        private readonly NumericVoteActionStandIn _numericVoteAction = new NumericVoteActionStandIn();

        /// <param name="portSharing">Mono's net.tcp listeners cannot share a port: the one port of the base address, shared with the services host</param>
        public StandInHost(string baseAddress, PortSharing portSharing)
        {
            _portSharing = portSharing;
            Host(new DatabaseAccessStandIn(), typeof(IDatabaseAccessStandIn), baseAddress + "/DatabaseAccessService");
            Host(new SessionManagerStandIn(), typeof(ISessionManagerSubscriptionStandIn), baseAddress + "/SessionManagerService");
            Host(new PersonRegistrationStandIn(), typeof(IPersonRegistrationSubscriptionStandIn), baseAddress + "/PersonRegistrationService");
            Host(new AttendanceStandIn(), typeof(IAttendanceSubscriptionStandIn), baseAddress + "/AttendanceService");
            Host(new AgendaStandIn(), typeof(IAgendaSubscriptionStandIn), baseAddress + "/AgendaService");
            Host(new DatabaseManagerStandIn(), typeof(IDatabaseManagerSubscriptionStandIn), baseAddress + "/DatabaseManagerService");
            LiveDatabaseBackupTypes.RegisterKnownTypes();
            Host(new LiveDatabaseBackupStandIn(), typeof(ILiveDatabaseBackupService), baseAddress + "/LiveDatabaseBackupService");
            Host(_numericVoteAction, typeof(INumericVoteActionSubscriptionStandIn), baseAddress + "/NumericVoteActionService");
            Host(new TextVoteActionStandIn(), typeof(ITextVoteActionSubscriptionStandIn), baseAddress + "/TextVoteActionService");
            Host(new FundraiserActionStandIn(), typeof(IFundraiserActionSubscriptionStandIn), baseAddress + "/FundraiserActionService");
            Host(new FundraiserCatalogManagerStandIn(), typeof(IFundraiserCatalogManagerSubscriptionStandIn), baseAddress + "/FundraiserCatalogManagerService");
            Host(new NumericVoteResultCalculationStandIn(), typeof(INumericVoteResultCalculationSubscriptionStandIn), baseAddress + "/NumericVoteResultCalculationService");
        }

        /// <summary>Subscribes the stand-ins that follow other services (the numeric vote action, the WorkflowManager's hubs) once those are served.</summary>
        public void SubscribeToOtherServices()
        {
            _numericVoteAction.SubscribeToOtherServices();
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
            _numericVoteAction.Dispose();
            _portSharing.Dispose();
        }
    }
}
