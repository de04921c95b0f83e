/*
 * Runs the built server and client as separate processes on loopback and drives them through
 * sockets. Each test instance picks a free port for the server's net.tcp servicePath and another
 * for the client's localPort; StartServer waits for the server's listening line, while StartClient
 * launches the client under mono-service and leaves the waiting to the test. Tests then connect to
 * localPort, exchange bytes with a local listener playing the remote host, and check the log lines
 * for refusal, failed start and stop.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace gov.en.ixdezo.CDXConnector.Tests
{
    public class RelayTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own two ports.
        /// </summary>
        private readonly string servicePath = "net.tcp://127.0.0.1:" + FreePort() + "/CDXConnector";
        private readonly int localPort = FreePort();

        private static int FreePort()
        {
            // Port 0 lets the system choose an unused port; LocalEndpoint reports the chosen
            // number once the listener has started.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private BuiltProgram StartServer(string allow)
        {
            BuiltProgram server = new BuiltProgram("VESConnectorServer.exe", false,
                new Dictionary<string, string> { { "servicePath", servicePath }, { "allow", allow } });
            Assert.True(server.WaitFor("VESConnectorServer is listening"));
            return server;
        }

        private BuiltProgram StartClient(string issuerName, int remotePort)
        {
            return new BuiltProgram("VESConnectorClient.exe", true, new Dictionary<string, string> {
                { "issuerName", issuerName }, { "servicePath", servicePath },
                { "localPort", localPort.ToString() }, { "remotePort", remotePort.ToString() } });
        }

        private NetworkStream ConnectLocal()
        {
            TcpClient local = new TcpClient("127.0.0.1", localPort);
            // A 20-second receive timeout makes a stalled relay fail the test instead of hanging
            // it.
            local.ReceiveTimeout = 20000;
            return local.GetStream();
        }

        private static string ReadText(NetworkStream stream)
        {
            byte[] buffer = new byte[1024];
            // One Read returns whatever has arrived, up to 1024 bytes, so each short message here
            // is read with a single call.
            return Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task BytesComeBackFromRemoteHostThroughBothEnds(bool localCloses)
        {
            // This listener plays the remote host; its port is both the server's allow entry and
            // the client's remotePort.
            TcpListener echo = new TcpListener(IPAddress.Loopback, 0);
            echo.Start();
            int echoPort = ((IPEndPoint)echo.LocalEndpoint).Port;
            // The remote host speaks first, then echoes a line, then (unless the local end closes) closes its side;
            // it reads 0 once the relay has closed its connection.
            Task<int> remote = Task.Run(() =>
            {
                TcpClient remoteClient = echo.AcceptTcpClient();
                NetworkStream stream = remoteClient.GetStream();
                stream.ReadTimeout = 20000;
                // 9 is the byte length of "greeting\n".
                stream.Write(Encoding.ASCII.GetBytes("greeting\n"), 0, 9);
                byte[] buffer = new byte[1024];
                int n = stream.Read(buffer, 0, buffer.Length);
                stream.Write(buffer, 0, n);
                if (!localCloses)
                {
                    // A half-close from the remote side lets the relay see end of stream there; in
                    // either case the last Read returns 0 only once the relay has closed its
                    // connection.
                    remoteClient.Client.Shutdown(SocketShutdown.Send);
                }
                return stream.Read(buffer, 0, buffer.Length);
            });

            using (StartServer("127.0.0.1:" + echoPort))
            using (BuiltProgram client = StartClient("owner", echoPort))
            {
                Assert.True(client.WaitFor("Listening for connections..."));
                NetworkStream local = ConnectLocal();
                // The remote host speaks first, so this checks bytes flow from remote to local
                // before the local side sends anything.
                Assert.Equal("greeting\n", ReadText(local));
                byte[] line = Encoding.ASCII.GetBytes("hello relay\n");
                local.Write(line, 0, line.Length);

                Assert.Equal("hello relay\n", ReadText(local));
                Assert.True(client.WaitFor("RemoteHost Connected."));
                if (localCloses)
                {
                    local.Close();
                }
                Assert.Equal(0, await remote);
                // No new connection to the remote host once this one has ended.
                Thread.Sleep(1500);
                // Pending reports a connection waiting to be accepted, which would mean the relay
                // dialed the remote host again.
                Assert.False(echo.Pending());
            }
            echo.Stop();
        }

        [Fact]
        public void RemoteHostOutsideAllowIsRefused()
        {
            // The allow entry names port 1 while the client targets another free port, so the
            // server must refuse; Read returning 0 shows the local connection was closed without
            // data.
            using (StartServer("127.0.0.1:1"))
            using (BuiltProgram client = StartClient("owner", FreePort()))
            {
                Assert.True(client.WaitFor("Listening for connections..."));
                NetworkStream local = ConnectLocal();

                Assert.Equal(0, local.Read(new byte[16], 0, 16));
                Assert.True(client.WaitFor("Connection refused."));
            }
        }

        [Fact]
        public void IncompleteSettingsLeaveServiceWithoutConnector()
        {
            // An empty issuerName makes the service log a failed start yet keep running, so
            // Terminate still has a live process to signal.
            using (BuiltProgram client = StartClient("", 7000))
            {
                Assert.True(client.WaitFor("Failed to start VESConnector client service."));
                client.Terminate();
                Assert.True(client.WaitFor("Please check all properties are set"));
            }
        }

        [Fact]
        public void StopClosesLocalPort()
        {
            using (BuiltProgram client = StartClient("owner", 7000))
            {
                Assert.True(client.WaitFor("Listening for connections..."));
                client.Terminate();

                Assert.True(client.WaitFor("Remote Database on Listner service stopped."));
                // Once stopped, nothing listens on localPort, so connecting there throws.
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", localPort));
            }
        }

        [Fact]
        public void StopAfterLocalPortInUse()
        {
            // Holding localPort first makes the client's listener fail to bind.
            TcpListener taken = new TcpListener(IPAddress.Loopback, localPort);
            taken.Start();
            using (BuiltProgram client = StartClient("owner", 7000))
            {
                Assert.True(client.WaitFor("VESConnector client service is started"));
                // The listener tries to start four times, a second apart, then gives up.
                Thread.Sleep(4500);
                // Stopping after the retries have given up checks that the stop still logs with no
                // listener running.
                client.Terminate();

                Assert.True(client.WaitFor("Remote Database on Listner service stopped."));
            }
            taken.Stop();
        }
    }
}
