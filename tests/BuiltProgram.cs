/*
 * Starts a built program from a fresh temporary folder so a test can run it as a separate process
 * and watch its console output. The constructor copies every DLL from the test's own base
 * directory plus the named exe and its .config, rewrites the config's appSettings values for the
 * given keys, then launches it under mono, or mono-service when service is true, with standard
 * output redirected. Output lines collect in one shared buffer under a lock, which WaitFor polls.
 * Terminate sends SIGTERM the way the host stops a service, and Dispose kills any process still
 * running, waits for it and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace gov.en.ixdezo.CDXConnector.Tests
{
    /// <summary>
    /// A built program started the README's way from a copy of its build folder, with some appSettings changed.
    /// </summary>
    internal sealed class BuiltProgram : IDisposable
    {
        /// <summary>
        /// A Guid name gives each instance its own folder, so programs started by different tests
        /// never share config files or the service lock file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly StringBuilder output = new StringBuilder();
        private readonly Process process;

        public BuiltProgram(string exe, bool service, IDictionary<string, string> settings)
        {
            Directory.CreateDirectory(folder);
            string buildFolder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(buildFolder, "*.dll").Concat(new[] { exe, exe + ".config" }))
            {
                File.Copy(Path.Combine(buildFolder, file), Path.Combine(folder, Path.GetFileName(file)));
            }

            string configFile = Path.Combine(folder, exe + ".config");
            XDocument config = XDocument.Load(configFile);
            // Only keys already present as add elements are changed; a settings key with no
            // matching element is ignored, and config keys not in settings keep their built
            // values.
            foreach (XElement add in config.Root.Element("appSettings").Elements("add"))
            {
                string value;
                if (settings.TryGetValue((string)add.Attribute("key"), out value))
                {
                    add.SetAttributeValue("value", value);
                }
            }
            config.Save(configFile);

            // The -l:service.lock path is relative, so with the working directory set below, the
            // lock file lands in the copied folder.
            ProcessStartInfo start = new ProcessStartInfo(service ? "mono-service" : "mono", service ? "--debug -l:service.lock " + exe : exe);
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            // The handler runs on another thread; taking the same lock as WaitFor keeps a read
            // from seeing a half-appended buffer. It is attached before BeginOutputReadLine so no
            // line is missed.
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
        }

        /// <summary>
        /// true once the program has logged text, false after 20 seconds without it
        /// </summary>
        public bool WaitFor(string text)
        {
            // 200 polls 100 ms apart make the 20-second limit; all output so far is searched, so
            // text logged before the call also counts.
            for (int i = 0; i < 200; i++)
            {
                lock (output)
                {
                    if (output.ToString().Contains(text))
                    {
                        return true;
                    }
                }
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// SIGTERM, as the host's stop
        /// </summary>
        public void Terminate()
        {
            // mono-service catches SIGTERM only once OnStart has returned; before that the signal kills it.
            while ((Convert.ToUInt64(File.ReadAllLines("/proc/" + process.Id + "/status")
                .First(line => line.StartsWith("SigCgt:")).Substring(7).Trim(), 16) & (1UL << 14)) == 0)
            {
                // SigCgt is the hex mask of caught signals, and bit 14 stands for signal 15,
                // SIGTERM.
                Thread.Sleep(100);
            }
            // Waiting for kill to exit makes sure the signal is sent before the caller goes on.
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
        }

        public void Dispose()
        {
            // The process is waited for in both cases so its files are released before the folder
            // is deleted recursively.
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}
