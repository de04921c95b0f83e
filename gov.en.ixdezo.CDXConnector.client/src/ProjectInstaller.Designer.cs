using System.ServiceProcess;
namespace gov.en.ixdezo.CDXConnector.client {
    partial class ProjectInstaller : System.Configuration.Install.Installer {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {

            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);

        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceProcessInstaller1.AfterInstall += serviceProcessInstaller1_AfterInstall;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Connect VES server via .NET Service Bus.";
            this.serviceInstaller1.DisplayName = "VES Connector Client";
            this.serviceInstaller1.ServiceName = "VESConnectorClientService";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.serviceInstaller1.AfterInstall += serviceInstaller1_AfterInstall;
            this.serviceInstaller1.BeforeInstall += serviceInstaller1_BeforeInstall;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

        }

        #endregion

        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        private void serviceInstaller1_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e) {

        }

        private void serviceInstaller1_BeforeInstall(object sender, System.Configuration.Install.InstallEventArgs e) {
            ServiceController serviceController = new ServiceController("VESConnectorClientService");
            try {
                if ((serviceController != null) && (serviceController.Status == ServiceControllerStatus.Running)) {
                    serviceController.Stop();
                }
            } catch (System.InvalidOperationException) {
                // A first install: the service is not registered yet, so there is nothing to stop.
            }
            serviceController.Dispose();
        }

        private void serviceProcessInstaller1_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e) {

        }
    }
}
