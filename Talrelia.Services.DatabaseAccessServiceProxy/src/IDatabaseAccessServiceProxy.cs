/*
 * Adds the channel's CommunicationState and a Close method to the database access contract.
 */
using System.ServiceModel;

namespace Talrelia.Services
{
    public interface IDatabaseAccessServiceProxy : IDatabaseAccessService
    {
        CommunicationState State { get; }

        void Close();
    }
}
