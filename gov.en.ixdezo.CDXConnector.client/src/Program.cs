/*
 * Reads the connector settings from the application config, checks that the required ones are
 * present, and runs a single Windows service around a CDXConnectorClientListener built from them.
 * If a required value is missing, the service still runs but with a null connector, so its OnStart
 * logs a start failure and opens no listener.
 */
using System;
using System.Configuration;
using System.ServiceProcess;

namespace gov.en.ixdezo.CDXConnector.client {
    static class Program{
        static void Main() {
            string issuerName = ConfigurationManager.AppSettings["issuerName"];
            string issuerSecret = ConfigurationManager.AppSettings["issuerSecret"];
            string servicePath = ConfigurationManager.AppSettings["servicePath"];

            string localAddress = ConfigurationManager.AppSettings["localAddress"];
            // int.Parse throws if localPort or remotePort is missing or not a number, which stops
            // Main before any service runs.
            int localPort = int.Parse(ConfigurationManager.AppSettings["localPort"]);

            string remoteHost = ConfigurationManager.AppSettings["remoteHost"];
            int remotePort = int.Parse(ConfigurationManager.AppSettings["remotePort"]);

            IConnector connector = null;

            // An empty servicePath, or one with a trailing "//", is unset. localAddress and
            // localPort are not checked.
            if (string.IsNullOrEmpty(issuerSecret) || string.IsNullOrEmpty(issuerName) || string.IsNullOrEmpty(servicePath) || servicePath.EndsWith("//") || string.IsNullOrEmpty(remoteHost) || remotePort == 0) {
                // ServiceBase.Run blocks until the service stops, so this error is logged only
                // after shutdown.
                ServiceBase.Run(new ServiceBase[] { new VESConnectorClientService(connector) });
                Logger.LogError("Please check all properties are set in appliction configuration file, XXX.exe.config.");

                return;
            }

            connector = new CDXConnectorClientListener(issuerName, issuerSecret, servicePath, localAddress, localPort, remoteHost, remotePort);
            ServiceBase.Run(new ServiceBase[] { new VESConnectorClientService(connector) });

            // Also logged only once Run returns, after the service has stopped.
            Logger.LogInfo("Remote Database listners are ready for " + remoteHost + ":" + remotePort + ".");
        }
    }
}
