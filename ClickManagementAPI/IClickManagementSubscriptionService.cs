/*
 * The WCF contract of the management service: subscription comes from ISubscriptionService, and
 * events come back through the ISubscriptionEvent callback contract. Each operation is a separate
 * call, so setting the poll range and reading both bounds back takes three calls.
 */
using System;
using System.ServiceModel;
using APIInterfaces;
using SubscriptionServices;

namespace ClickManagementAPI
{
    /// <summary>Served at &lt;hub&gt;clickmanagement: receiver status, keypad data, licences and training.</summary>
    [ServiceContract(CallbackContract = typeof(ISubscriptionEvent))]
    public interface IClickManagementSubscriptionService : ISubscriptionService
    {
        [OperationContract]
        bool DeleteReceverLicense(string receiverUID, DateTime fromDateTime, DateTime toDateTime);

        /// <summary>
        /// Takes the licence file's bytes and name; the outcome, with a message and the handset
        /// count, comes back in ReceiverLicenseInstallInfo.
        /// </summary>
        [OperationContract]
        ReceiverLicenseInstallInfo InstallReceiverLicense(byte[] file, string filename);

        [OperationContract]
        void ResetDeviceList();

        [OperationContract]
        void ResetDeviceResponses();

        [OperationContract]
        void ConfigureReceiver(bool isDynamic, int channel);

        [OperationContract]
        APIMethodInvocationResult RequestOpenModalVote(bool isMultiDigit);

        [OperationContract]
        bool StartTraining(int channel, int startIndex);

        [OperationContract]
        bool StopTraining();

        [OperationContract]
        uint GetMaxIndexNumberToPoll();

        [OperationContract]
        uint GetMinIndexNumberToPoll();

        [OperationContract]
        void SetIndexRangeToPoll(uint minIndexNumberToPoll, uint maxIndexNumberToPoll);
    }
}
