/*
 * Runs ProjectInstaller.Install with its child installers cleared, passing installer parameters as
 * key=value strings through an InstallContext. One test checks that a config template in TargetDir
 * gets its placeholders filled and that the failed service start reaches an event log; the other
 * checks that an empty value is rejected.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Xunit;

namespace gov.en.ixdezo.CDXConnector.client.Tests
{
    public class ProjectInstallerTests
    {
        private static string[] Parameters(string targetDir)
        {
            // The order matters: the missing-parameter test blanks index 5, which is LPort.
            return new[] { "Namespace=owner", "Issuer=secret", "Token=net.tcp://127.0.0.1:9350/relay",
                "RHOST=127.0.0.1", "RPort=1433", "LPort=11433", "TargetDir=" + targetDir };
        }

        private static void Install(string[] parameters)
        {
            ProjectInstaller installer = new ProjectInstaller();
            // No service control manager here: leave out the service registration itself.
            installer.Installers.Clear();
            // A null log path keeps the context from writing a log file; each key=value string
            // becomes an entry in its Parameters.
            installer.Context = new InstallContext(null, parameters);
            installer.Install(new Hashtable());
        }

        [Fact]
        public void InstallFillsConfigAndLogsFailedStart()
        {
            string targetDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(targetDir);
            string config = targetDir + "VESConnectorClient.exe.config";
            // The placeholders are out of order so the assertion shows which value each position
            // receives: {2} gets Namespace, {0} Issuer and {1} Token.
            File.WriteAllText(config, "{2}|{0}|{1}|{3}|{4}|{5}");
            // Mono's local event log type writes entries as files under this folder, so the test
            // can read the failed-start entry without a system log.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + targetDir + "eventlog");

            Install(Parameters(targetDir));

            Assert.Equal("owner|secret|net.tcp://127.0.0.1:9350/relay|127.0.0.1|1433|11433", File.ReadAllText(config));
            // Takes the first .log file found anywhere under the event log folder.
            string entry = File.ReadAllText(Directory.GetFiles(targetDir + "eventlog", "*.log", SearchOption.AllDirectories)[0]);
            Assert.Contains("The service could not be started.", entry);
            Directory.Delete(targetDir, true);
        }

        [Fact]
        public void InstallWithMissingParameterThrows()
        {
            string[] parameters = Parameters(Path.GetTempPath());
            // The key is still present with an empty value, so this checks that an empty value
            // alone is enough to fail.
            parameters[5] = "LPort=";

            // Assert.Throws passes only for exactly Exception, not a subclass.
            Exception e = Assert.Throws<Exception>(() => Install(parameters));
            Assert.StartsWith("All fields are required!", e.Message);
        }
    }
}
