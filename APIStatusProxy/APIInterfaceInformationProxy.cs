/*
 * A client-side helper that asks a hub's apiInformation endpoint for its InterfaceInformation. The
 * binding and address are fixed at construction. Each call builds a channel factory, makes one
 * request and aborts the factory, so no channel is held between calls.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using APIInterfaces;

namespace APIStatusProxy
{
    /// <summary>Asks a hub's apiInformation service for its interface information.</summary>
    public class APIInterfaceInformationProxy
    {
        private readonly Binding _binding;
        private readonly EndpointAddress _address;

        public APIInterfaceInformationProxy(Binding binding, EndpointAddress address)
        {
            _binding = binding;
            _address = address;
        }

        public InterfaceInformation GetInterfaceInformation()
        {
            // A new factory per call; only the binding and address are reused.
            ChannelFactory<IAPIInterfaceInformation> factory = new ChannelFactory<IAPIInterfaceInformation>(_binding, _address);
            try
            {
                return factory.CreateChannel().GetInterfaceInformation();
            }
            finally
            {
                // Runs whether the call returned or threw, aborting the factory and the channel
                // made from it without a graceful close.
                factory.Abort();
            }
        }
    }
}
