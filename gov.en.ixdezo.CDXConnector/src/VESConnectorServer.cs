using System;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using Microsoft.ServiceBus;
using System.Threading;

namespace gov.en.ixdezo.CDXConnector
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class VESConnectorServer : IServer, IDisposable
    {
        private TcpClient tcpClient;
        private NetworkStream stream;
        private IClient client;

        public static ServiceHost CreateServiceHost(string issuerName, string issuerSecret, string servicePath)
        {
            // Check the credentials of the issuer/solution 
            TransportClientEndpointBehavior credential = new TransportClientEndpointBehavior();

            if (string.Compare(issuerName, "owner", StringComparison.OrdinalIgnoreCase ) == 0)
            {
                credential.TokenProvider = TokenProvider.CreateSharedSecretTokenProvider(issuerName, issuerSecret);
            }
            else
            {
                credential.TokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider(issuerName, issuerSecret);
            }

            // Create the ServiceHost. This doesn't require any extra params as the service type is our own contract.
            ServiceHost host = new ServiceHost(typeof(VESConnectorServer));
            
            NetTcpRelayBinding binding = new NetTcpRelayBinding();
          
            host.AddServiceEndpoint(typeof(IServer), binding, servicePath).Behaviors.Add(credential);

            return host;
        }


        private void TopLoop()
        {
            // This connection's own socket and stream: a later Connect replaces the fields.
            TcpClient tcpClient = this.tcpClient;
            NetworkStream stream = this.stream;
            Logger.LogDebug("Client thread started.");
            while (tcpClient.Connected)
            {
                byte[] buffer = new byte[tcpClient.ReceiveBufferSize];
                try
                {
                    int n = 0;

                    // Read from the socket is a blocking call; a readable socket with no data was closed
                    // by the remote host, and Read returns 0.
                    if (stream.DataAvailable || tcpClient.Client.Poll(0, SelectMode.SelectRead))
                    {
                        n = stream.Read(buffer, 0, buffer.Length);
                        if (n == 0)
                        {
                            break;
                        }
                    }

                    if (n > 0)
                    {
                        byte[] data = new byte[n];
                        Array.Copy(buffer, data, n);
                        client.Receive(data);
                    }
                    else
                    {
                        // don't read anything
                        // don't disconnect
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception exception) // kind of broken
                {
                    Logger.LogError(exception.Message, exception);
                    Thread.Sleep(1000);
                    break;
                }
            }
            tcpClient.Close();
        }

        // The connector client points its server endpoint to this host's
        // connect 
        public bool Connect(string host, int port)
        {
            ConnectionRules rules = new ConnectionRules();

            if (rules.Check(host, port))
            {
                try
                {
                    Disconnect();
                    tcpClient = new TcpClient(host, port);
                    stream = tcpClient.GetStream();
                    client = OperationContext.Current.GetCallbackChannel<IClient>();
                }
                catch (Exception e)
                {
                    Logger.LogError(e.Message, e);
                    return false;
                }

                Thread backgroundThread = new Thread(new ThreadStart(TopLoop));
                backgroundThread.Start();

                return true;
            }

            return false;
        }
        
        public void Send(byte[] buffer)
        {
            try
            {
                stream.Write(buffer, 0, buffer.Length);
            }
            catch(IOException exception)
            {
                // Cannot send data to remote host
                Logger.LogError(exception.Message, exception);
            }
            catch (ObjectDisposedException exception)
            {
                Logger.LogError(exception.Message, exception);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception.Message, exception);
            }
        }

        /// <summary>
        /// disconnects from endpoint when connector client disconnect
        /// </summary>
        public void Disconnect()
        {
            if (tcpClient == null)
            {
                return;
            }

            try
            {
                stream.Close();
                tcpClient.Close();
                tcpClient = null;
                Logger.LogInfo("\nDisconnect");
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message, e);
            }
            
        }

        /// <summary>
        /// closes the remote connection when the session ends without Disconnect
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }
    }
}
