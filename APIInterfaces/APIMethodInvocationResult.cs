using System.Runtime.Serialization;

namespace APIInterfaces
{
    /// <summary>
    /// The outcome of a hub API call. The names after each wire value are the ones other parts of the system use
    /// for the same outcome; they are not sent.
    /// </summary>
    [DataContract]
    public enum APIMethodInvocationResultType
    {
        [EnumMember] Success,
        [EnumMember] ParameterInvalid,
        [EnumMember] Error,
        [EnumMember] BaseStationIsUnlicensed,
        [EnumMember] BaseStationHardwareFault,
        [EnumMember] DeviceNotFound,
        [EnumMember] TimedOut,
        [EnumMember] TransportError,
        [EnumMember] HubNotAvaliable,

        OK = Success,
        Complete = Success,
        InvalidPassedParameter = ParameterInvalid,
        InvalidArgs = ParameterInvalid,
        OperationFailed = Error
    }

    [DataContract]
    public class APIMethodInvocationResult
    {
        public APIMethodInvocationResult(APIMethodInvocationResultType result)
        {
            Result = result;
        }

        public APIMethodInvocationResult(APIMethodInvocationResultType result, string message)
        {
            Result = result;
            Message = message;
        }

        /// <summary>A successful call that was given the mode handle.</summary>
        public APIMethodInvocationResult(uint handle)
        {
            Result = APIMethodInvocationResultType.Success;
            Handle = handle;
        }

        [DataMember] public APIMethodInvocationResultType Result { get; private set; }
        [DataMember] public string Message { get; private set; }
        [DataMember] public uint Handle { get; private set; }
    }
}
