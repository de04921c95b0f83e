/*
 * Turns the comma-separated "allow" setting into a host:port whitelist that the relay server
 * checks before opening a connection.
 */
using System;
using System.Configuration;
using System.Linq;

namespace gov.en.ixdezo.CDXConnector
{
    /// <summary>
    /// rules from appsettings.allow
    /// </summary>
    public class ConnectionRules
    {
        private string[] rules;

        public ConnectionRules()
        {
            string allow = ConfigurationManager.AppSettings["allow"];

            if (string.IsNullOrEmpty(allow))
            {
                return;
            }

            rules = allow.Split(',');

            for (int i = 0; i < rules.Length; i++)
            {
                // Trimming lets "a:1, b:2" match "b:2".
                rules[i] = rules[i].Trim();
            }
        }

        /// <summary>
        /// return true if the host:port exists in the rule
        /// </summary>
        public bool Check(string server, int port)
        {
            // A missing or empty setting leaves rules null, which allows every host and port.
            if (rules == null)
            {
                return true;
            }

            // Exact, case-sensitive match: "Host:80" does not match a call with "host" and 80.
            return rules.Contains(string.Format("{0}:{1}", server, port));
        }
    }
}
