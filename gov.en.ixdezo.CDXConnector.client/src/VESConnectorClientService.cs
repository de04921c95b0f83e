using System.ServiceProcess;

namespace gov.en.ixdezo.CDXConnector.client {
    public partial class VESConnectorClientService : ServiceBase {
        private IConnector connector;

        public VESConnectorClientService(IConnector connector) {
            InitializeComponent();
            this.connector = connector;
        }

        protected override void OnStart(string[] args) {
            if (connector != null) {
                Logger.LogInfo("VESConnector client service is starting");
                bwMyWorker.DoWork += (sender, workArgs) => {
                    connector.Start();
                };
                bwMyWorker.RunWorkerCompleted += (sender, workArgs) => {
                    if (workArgs.Error != null) {
                        Logger.LogError("Failed to start VESConnector client service.", workArgs.Error);
                    } else {
                        Logger.LogInfo("VESConnector client service is started");
                    }
                };

                //bwmyworker or some service could take longer time to start than the default service timeout (30 seconds). You can request for more time via this call.
                try {
                    RequestAdditionalTime(1000 * 60 * 1);
                } catch (System.NotImplementedException) {
                    // Mono has no service control manager to ask; the start goes on.
                }

                // Connector start runs on a worker thread so OnStart returns before the service
                // timeout; the completion handler logs whether it succeeded.
                bwMyWorker.RunWorkerAsync();
            } else {
                // With no connector the service still reports running but relays nothing.
                Logger.LogError("Failed to start VESConnector client service.");
            }
        }

        protected override void OnStop() {
            if (connector != null) {
                bwMyWorker.Dispose();
                bwMyWorker = null;

                connector.Stop();
                Logger.LogInfo("Remote Database on Listner service stopped.");
            }
        }
    }
}
