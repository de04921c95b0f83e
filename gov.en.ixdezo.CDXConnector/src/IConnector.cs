/*
 * Declares start, stop and status for connectors, and a session-bound duplex contract: the caller
 * opens a remote socket with Connect, pushes bytes with one-way Send, and gets bytes back through
 * the IClient.Receive callback.
 */
using System.Net.Sockets;
using System.ServiceModel;
using Microsoft.ServiceBus;

namespace gov.en.ixdezo.CDXConnector
{
    public interface IConnector
    {
        void Start();
        void Stop();
        bool GetStatus();
    }

    // Define a service contract.
    [ServiceContract(CallbackContract = typeof(IClient),
                     SessionMode = SessionMode.Required)]
    public interface IServer
    {
        /// <summary>
        /// Two-way so the caller learns whether the remote connection was allowed and opened.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool Connect(string host, int port);

        [OperationContract(IsOneWay = true)]
        void Send(byte[] buffer);

        [OperationContract(IsOneWay = false)]
        void Disconnect();
    }

    public interface IClient
    {
        [OperationContract(IsOneWay = true)]
        void Receive(byte[] buffer);
    }
}
