using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Talrelia.Services
{
    /// <summary>
    /// Every callback contract of the services inherits IServiceStatusEvents. Mono's contract generator takes the
    /// callback operations from the methods the callback interface declares itself (Type.GetMethods leaves out those it
    /// inherits), so neither end knows ServiceInitialisationStatusChanged: the service's callback proxy fails on it
    /// and the client's callback dispatcher has no operation for it. This adds the inherited callback operations with
    /// Mono's own generator, as it does for the declared ones; where the contract already holds them (.NET) it does nothing.
    /// </summary>
    internal static class InheritedCallbackOperations
    {
        private static readonly MethodInfo FillOperations = typeof(ContractDescription).Assembly
            .GetType("System.ServiceModel.Description.ContractDescriptionGenerator")
            ?.GetMethod("FillOperationsForInterface", BindingFlags.NonPublic | BindingFlags.Static);

        private static readonly MethodInfo FillClientOperations = typeof(ContractDescription)
            .GetMethod("FillClientOperations", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>The client's side: before its channel factory opens.</summary>
        public static void Add(ContractDescription contract)
        {
            if (FillOperations == null || contract.CallbackContractType == null)
            {
                return;
            }
            lock (contract)
            {
                foreach (Type inherited in contract.CallbackContractType.GetInterfaces())
                {
                    if (inherited.GetMethods().Any(m => !contract.Operations.Any(o => o.SyncMethod == m)))
                    {
                        FillOperations.Invoke(null, new object[] { contract, inherited, null, true });
                    }
                }
            }
        }

        /// <summary>
        /// The service's side, for a callback channel it got in this operation's context: the contract of the channel's proxy
        /// and the callback runtime of the endpoint, which sends the messages. Mono gives the proxy the service contract with
        /// its callback contract or, where the service's class implements a contract that the callback contract inherits
        /// (IServiceStatusEvents), the callback interface's own contract, which holds the inherited operations already but
        /// under other actions than the client's: the runtime takes its operations from the endpoint's contract, as the
        /// client does.
        /// </summary>
        public static void Add(object callbackChannel, OperationContext context)
        {
            if (FillOperations == null || FillClientOperations == null || !RemotingServices.IsTransparentProxy(callbackChannel))
            {
                return;
            }
            object proxy = RemotingServices.GetRealProxy(callbackChannel);
            object channel = proxy.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(proxy);
            var contract = channel?.GetType().GetProperty("Contract")?.GetValue(channel) as ContractDescription;
            if (contract == null)
            {
                return;
            }
            Add(contract);
            EndpointDispatcher endpoint = context.EndpointDispatcher;
            ContractDescription endpointContract = context.Host.Description.Endpoints
                .First(e => e.Contract.Name == endpoint.ContractName && e.Contract.Namespace == endpoint.ContractNamespace).Contract;
            Add(endpointContract);
            ClientRuntime callbackRuntime = endpoint.DispatchRuntime.CallbackClientRuntime;
            lock (callbackRuntime)
            {
                FillClientOperations.Invoke(endpointContract, new object[] { callbackRuntime, true });
            }
        }
    }
}
