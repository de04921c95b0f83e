// Stand-in for the relay client library Microsoft.ServiceBus (WindowsAzure.ServiceBus), which is not
// served here and whose cloud relay can't be reached. It holds only the members this project calls.
// NetTcpRelayBinding carries the duplex contract over plain net.tcp (SecurityMode.None), so a
// net.tcp:// servicePath reaches the server end directly. The relay's sign-in is not rebuilt:
// TokenProvider and TransportClientEndpointBehavior only carry the credentials.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Microsoft.ServiceBus
{
    public class NetTcpRelayBinding : NetTcpBinding
    {
        public NetTcpRelayBinding() : base(SecurityMode.None)
        {
        }
    }

    public class TokenProvider
    {
        internal readonly string keyName;
        internal readonly string key;

        private TokenProvider(string keyName, string key)
        {
            this.keyName = keyName;
            this.key = key;
        }

        public static TokenProvider CreateSharedSecretTokenProvider(string issuerName, string issuerSecret)
        {
            return new TokenProvider(issuerName, issuerSecret);
        }

        public static TokenProvider CreateSharedAccessSignatureTokenProvider(string keyName, string sharedAccessKey)
        {
            return new TokenProvider(keyName, sharedAccessKey);
        }
    }

    public class TransportClientEndpointBehavior : IEndpointBehavior
    {
        public TokenProvider TokenProvider { get; set; }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
