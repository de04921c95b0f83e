/*
 * Accepts local TCP connections on a background thread and hands each one to a VESConnectorClient,
 * which relays it through the service bus path to the remote host and port. The static constructor
 * reads the socket buffer size once for all instances. Start creates the thread that builds the
 * listener, so Stop relies on Start having run first. Stop clears the status flag before closing
 * the listener, so the accept loop treats the resulting socket error as shutdown rather than
 * failure.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Configuration;

namespace gov.en.ixdezo.CDXConnector
{
    public class CDXConnectorClientListener : IConnector
    {
        static CDXConnectorClientListener()
        {
            bufferSize = 1024;
            string bufferSizeSetting = ConfigurationManager.AppSettings["BufferSize"];
            Logger.LogInfo("Buffer Size is set to " + bufferSizeSetting);
            // TryParse writes 0 to bufferSize when it fails, so the default is set again: "abc" or
            // "-5" ends at 1024, while "4096" keeps 4096.
            if (string.IsNullOrEmpty(bufferSizeSetting) || !int.TryParse(bufferSizeSetting, out bufferSize) || bufferSize <= 0)
            {
                bufferSize = 1024;
            }
        }

        private bool status = true;
        private static int bufferSize;

        private int localPort;
        private string solutionName;
        private string solutionPassword;   
        private string servicePath;
        private string remoteHost;
        private int remotePort;
        private Thread backgroundThread;
        private string localAddress;

        private TcpListener tcpListener;

        public CDXConnectorClientListener(string solutionName, string solutionPassword, string servicePath,
            string localAddress, int localPort, string remoteHost, int remotePort)
        {
            this.solutionName = solutionName;
            this.solutionPassword = solutionPassword;
            this.servicePath = servicePath;
            this.localAddress = localAddress;
            this.localPort = localPort;
            this.remoteHost = remoteHost;
            this.remotePort = remotePort;
        }

        private void TopLoop()
        {
            tcpListener = new TcpListener(IPAddress.Parse(localAddress), localPort);
            int count = 0;
            while (true)
            {
                try
                {
                    tcpListener.Start();
                }
                catch (Exception e)
                {
                    Logger.LogError(e.Message, e);
                    // Start is tried four times in all, one second apart: count goes 0, 1, 2, 3,
                    // and the fourth failure returns, ending the thread.
                    if (count < 3)
                    {
                        count++;
                        Thread.Sleep(1000);
                        continue;
                    }

                    // The listener never started: there is nothing to accept on.
                    return;
                }
                break;
            }

            while (status)
            {
                Logger.LogInfo("Listening for connections...");

                TcpClient tcpClient;
                try
                {
                    tcpClient = tcpListener.AcceptTcpClient();
                }
                catch (SocketException) when (!status)
                {
                    // Stop closed the listener while it waited for a connection.
                    return;
                }
                // VESConnectorClient sizes its read buffer from SendBufferSize, so this setting is
                // also the largest chunk relayed per Send.
                tcpClient.SendBufferSize = tcpClient.ReceiveBufferSize = bufferSize;

                // Each connection gets its own relay client and thread; no reference is kept here,
                // so Stop does not end connections already accepted.
                VESConnectorClient client = new VESConnectorClient(tcpClient, solutionName, solutionPassword, servicePath, remoteHost, remotePort);

                client.Start();

                Logger.LogInfo("New connection accepted, ConnectorClient started.");
            }
        }

        public void Start()
        {
            backgroundThread = new Thread(new ThreadStart(TopLoop));
            backgroundThread.Start();
        }

        public void Stop()
        {
            status = false;
            tcpListener.Stop();
            backgroundThread.Abort();
        }

        /// <summary>
        /// Reports only the flag: true from construction until Stop, even if the listener never
        /// started.
        /// </summary>
        public bool GetStatus()
        {
            return status;
        }
    }
}
