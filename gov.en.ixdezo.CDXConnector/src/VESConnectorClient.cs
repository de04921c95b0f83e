using System;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.ServiceModel;
using Microsoft.ServiceBus;

namespace gov.en.ixdezo.CDXConnector
{
    public class VESConnectorClient : IClient
    {
        private NetworkStream networkStream;
        private string issuerName;
        private string issuerSecret;
        private string servicePath;
        private string remoteHost;
        private int remotePort;
        private Thread backgroundThread;
        private TcpClient tcpClient;

        public VESConnectorClient(TcpClient tcpClient, string issuerName, string issuerSecret, string servicePath, string remoteHost, int remotePort)
        {
            this.tcpClient = tcpClient;
            this.issuerName = issuerName;
            this.issuerSecret = issuerSecret;
            this.servicePath = servicePath;
            this.remoteHost = remoteHost;
            this.remotePort = remotePort;
            // Set before Connect: the server end may call Receive as soon as the remote host speaks.
            this.networkStream = tcpClient.GetStream();
        }

        /// <summary>
        /// This thread alwalys tries to build connection between the two end points
        /// It resides in the connector VE
        /// </summary>
        private void TopLoop()
        {
            // Check the credentials of the issuer/Solution
            TransportClientEndpointBehavior credential = new TransportClientEndpointBehavior();

            if (string.Compare(issuerName, "owner", StringComparison.OrdinalIgnoreCase ) == 0)
            {
                credential.TokenProvider = TokenProvider.CreateSharedSecretTokenProvider(issuerName, issuerSecret);
            }
            else
            {
                credential.TokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider(issuerName, issuerSecret);
            }

            NetTcpRelayBinding relayBinding = new NetTcpRelayBinding();

            DuplexChannelFactory<IServer> ServerProxy = new DuplexChannelFactory<IServer>(this, relayBinding, new EndpointAddress(servicePath));

            // This adds the issuer credentials to the endpoint behavior.
            ServerProxy.Endpoint.Behaviors.Add(credential);

            // Changed this to .CreateChannel to avoid warnings about unsupported transactions
            IServer Server = null;
            
            try
            {
                Server = ServerProxy.CreateChannel();
            }
            catch(Exception e)
            {
                Logger.LogError(e.ToString(), e);
                Logger.LogError("Have you configured the Service Bus account correctly?");
                return;
            }

            int count = 0;
            // Retry only while the local connection is open: the pump below closes it when it ends.
            while (tcpClient.Connected)
            {
                try
                {
                    // Send the port number of remote host to server
                    if (Server.Connect(remoteHost, remotePort))
                    {
                        Logger.LogInfo("RemoteHost Connected.");
                    }
                    else
                    {
                        Logger.LogWarning("Connection refused.");

                        // This will disconnect the connector, won't re-try
                        tcpClient.Close();
                        break;
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogError(exception.ToString(), exception);
                    if (count < 3)
                    {
                        count++;
                        Thread.Sleep(1000);
                        continue;
                    }

                    tcpClient.Close();

                    Logger.LogError("Have you configured the Service Bus account details?");
                    Logger.LogError("Are you sure your VESConnectorServer is running?");
                    break;
                }

                try
                {
                    networkStream = tcpClient.GetStream();
                    byte[] buffer = new byte[tcpClient.SendBufferSize];    

                    while (true)
                    {
                        // A readable socket with no data was closed by the local application: Read returns 0.
                        if (networkStream.DataAvailable || tcpClient.Client.Poll(0, SelectMode.SelectRead))
                        {
                            int bytesRead = networkStream.Read(buffer, 0, buffer.Length);
                            if (bytesRead == 0)
                            {
                                break;
                            }
                            byte[] cache = new byte[bytesRead];
                            Array.Copy(buffer, cache, bytesRead);
                            Server.Send(cache);
                        }
                        else
                        {
                            // No data to send, sleep
                            Thread.Sleep(1000);
                        }
                    }
                }
                catch (IOException exception)
                {
                    // Connection refused by remote host
                    Logger.LogError(exception.Message, exception);
                    networkStream.Close();
                    networkStream.Dispose();
                    Thread.Sleep(1000);
                    continue;
                }
                catch (ProtocolException exception)
                {
                    // Lost connection to the corresponding connector server
                    Logger.LogError(exception.Message, exception);
                    networkStream.Close();
                    networkStream.Dispose();
                    Thread.Sleep(1000);
                    continue;
                }
                catch (Exception exception)
                {
                    // Other exception
                    Logger.LogError(exception.Message, exception);
                    networkStream.Close();
                    networkStream.Dispose();
                    Thread.Sleep(1000);
                    continue;
                }
                finally
                {
                    // Enxure that the connection from CDXConnctorServer to CDXConnecorClient has been closed.
                    tcpClient.Close();
                    Logger.LogInfo("TcpClient Disconnected.");
                }
            }

            try
            {
                Server.Disconnect();
                ((ICommunicationObject)Server).Close();
                ServerProxy.Close();
            }
            catch (Exception)
            {
                // The relay is already gone: release the channel without waiting for it.
                ((ICommunicationObject)Server).Abort();
                ServerProxy.Abort();
            }
        }

        public void Start()
        {
            backgroundThread = new Thread( new ThreadStart(TopLoop));
            backgroundThread.Start();
        }

        public void Stop()
        {
            backgroundThread.Abort();
        }

        public void Receive(byte[] buffer)
        {
            try
            {
                networkStream.Write(buffer, 0, buffer.Length);
            }
            catch (IOException exception)
            {
                Logger.LogError(exception.Message, exception);
            }
            catch (ObjectDisposedException exception)
            {
                Logger.LogError(exception.Message, exception);
            }
        }
    }
}
