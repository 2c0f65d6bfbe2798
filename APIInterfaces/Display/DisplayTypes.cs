using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using SubscriptionServices;

namespace APIInterfaces.Display
{
    [DataContract]
    [KnownType(typeof(IndexIdentity))]
    [KnownType(typeof(SmartcardIdentity))]
    [KnownType(typeof(DeviceIdentity))]
    [KnownType(typeof(UsernamePasswordIdentity))]
    public class MessageInformation
    {
        [DataMember] public IIdentity IdentityToRouteTo { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public bool Alert { get; set; }
    }

    [DataContract]
    public class ScoreInformation
    {
    }

    /// <summary>The display operations a hub offers.</summary>
    [ServiceContract]
    [ServiceKnownType(typeof(IndexIdentity))]
    [ServiceKnownType(typeof(SmartcardIdentity))]
    [ServiceKnownType(typeof(DeviceIdentity))]
    [ServiceKnownType(typeof(UsernamePasswordIdentity))]
    public interface IDisplay
    {
        [OperationContract]
        APIMethodInvocationResult DisplayMessage(IIdentity identityToRouteTo, string message, bool userCloseable, byte timeout);

        [OperationContract]
        APIMethodInvocationResult DisplayIdentity(IIdentity identityToRouteTo, FixedIdentityType identityToDisplay, bool userCloseable, byte timeout);

        /// <summary>A message to DeviceIdentity("") goes to every handset. A modal display: the result's Handle names it.</summary>
        [OperationContract]
        APIMethodInvocationResult DisplayMessages(List<MessageInformation> messages);

        /// <summary>Shows each message on the handset it is routed to, or on every handset for DeviceIdentity(""), without taking the mode.</summary>
        [OperationContract]
        APIMethodInvocationResult PopupMessages(List<MessageInformation> messages, bool userClosable, byte timeout);

        /// <summary>Takes the modal display of this handle (from DisplayMessages) off the handsets it was shown on.</summary>
        [OperationContract]
        bool CloseModalDisplay(uint handle);
    }

    /// <summary>Served at &lt;hub&gt;display.</summary>
    [ServiceContract(CallbackContract = typeof(ISubscriptionEvent))]
    public interface IDisplaySubscriptionService : IDisplay, ISubscriptionService
    {
    }
}
