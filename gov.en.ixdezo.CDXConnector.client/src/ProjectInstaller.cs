/*
 * Runs when the service is installed and writes the setup parameters into the deployed config
 * file. First, base.Install registers the service, and missing parameters abort the install. Then
 * the six values are put into positional placeholders in the config text, and the service is
 * started. If the start fails, the install still succeeds, and the failure goes to the Application
 * event log.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;

namespace gov.en.ixdezo.CDXConnector.client {
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer {
        public ProjectInstaller() {
            InitializeComponent();
        }

        /// <summary>
        /// Installs the given set of application parameters and allows the App.config to be customized.
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(System.Collections.IDictionary stateSaver) {

            // This comes first because the start call below needs the service already registered.
            base.Install(stateSaver);

            // fetch parameters
            string issuerName = Context.Parameters["Namespace"];
            string issuerSecret = Context.Parameters["Issuer"];
            string servicePath = Context.Parameters["Token"];
            string localAddress = Context.Parameters["RHOST"];
            string remotePort = Context.Parameters["RPort"];
            string localPort = Context.Parameters["LPort"];

            // sanity check - all parameters must be provided
            if (String.IsNullOrEmpty(issuerName) || String.IsNullOrEmpty(issuerSecret) || String.IsNullOrEmpty(servicePath) || String.IsNullOrEmpty(localAddress) || String.IsNullOrEmpty(remotePort) || String.IsNullOrEmpty(localPort)) {
                // Throwing after base.Install has run makes the install framework roll back the
                // registration.
                throw new Exception("All fields are required!  Installation will be abouted.");
            }

            // locate the config file
            string targetRootDir = Context.Parameters["TargetDir"];
            // TargetDir is joined with no separator, so it must end with one: "C:\App\" gives
            // "C:\App\VESConnectorClient.exe.config".
            string appConfigFile = String.Format("{0}VESConnectorClient.exe.config", targetRootDir);

            // read config, substitute w/parameters, and rewrite
            if (File.Exists(appConfigFile)) {
                string appConfig = File.ReadAllText(appConfigFile);
                // The config text is a format template. {0} gets issuerSecret, {1} servicePath,
                // {2} issuerName, {3} localAddress, {4} remotePort and {5} localPort. Any other
                // literal brace in the file must be doubled, or String.Format throws.
                appConfig = String.Format(appConfig, issuerSecret, servicePath, issuerName, localAddress, remotePort, localPort);

                // If the config file does not exist, no substitution happens and no error is
                // raised.
                File.Delete(appConfigFile);
                File.WriteAllText(appConfigFile, appConfig);
            }
            // start the service
            ServiceController serviceController = new ServiceController("VESConnectorClientService");
            try {
                serviceController.Start();
            } catch (Exception e) {
                string eventSource = "VESConnectorClient Installer";
                string eventLogName = "Application";

                // The event source is created on first use under the Application log and reused on
                // later runs.
                if (!EventLog.SourceExists(eventSource)) {
                    EventLog.CreateEventSource(eventSource, eventLogName);
                }

                EventLog eventLog = new EventLog();
                eventLog.Source = eventSource;
                eventLog.WriteEntry("The service could not be started. Please start the service manually. Error: " + e.Message, EventLogEntryType.Error);
                eventLog.Dispose();
            }
            serviceController.Dispose();
        }
    }
}
