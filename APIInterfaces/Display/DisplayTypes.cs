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

        /// <summary>A message to DeviceIdentity("") goes to every handset.</summary>
        [OperationContract]
        APIMethodInvocationResult DisplayMessages(List<MessageInformation> messages);
    }

    /// <summary>Served at &lt;hub&gt;display.</summary>
    [ServiceContract(CallbackContract = typeof(ISubscriptionEvent))]
    public interface IDisplaySubscriptionService : IDisplay, ISubscriptionService
    {
    }
}
