using System.Configuration;
using System.ServiceModel;
using System.Threading;

namespace gov.en.ixdezo.CDXConnector.server
{
    /// <summary>
    /// The relay server end: hosts VESConnectorServer at servicePath until the process is stopped.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            string servicePath = ConfigurationManager.AppSettings["servicePath"];
            ServiceHost host = VESConnectorServer.CreateServiceHost(ConfigurationManager.AppSettings["issuerName"],
                ConfigurationManager.AppSettings["issuerSecret"], servicePath);

            host.Open();
            Logger.LogInfo("VESConnectorServer is listening on " + servicePath + ".");

            Thread.Sleep(Timeout.Infinite);
        }
    }
}
