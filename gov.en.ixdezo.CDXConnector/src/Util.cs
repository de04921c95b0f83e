/*
 * Protects strings with Windows DPAPI at machine scope, returning Base64 text, and writes a single
 * app setting back to the executable's config file. Machine scope means any account on the same
 * computer can decrypt the value, but another computer cannot.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace gov.en.ixdezo.CDXConnector
{
    public class Util
    {
        public static string MachineEncrypyt(string plainText)
        {
            byte[] clearText = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(ProtectedData.Protect(clearText, null, DataProtectionScope.LocalMachine));
        }

        public static string MachineDecrypt(string cipherText)
        {
            // FromBase64String throws on text that is not Base64, and Unprotect throws a
            // CryptographicException for data protected on another machine.
            byte[] encryptedBytes = ProtectedData.Unprotect(Convert.FromBase64String(cipherText), null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(encryptedBytes);
        }
        //http://msdn.microsoft.com/en-us/library/system.configuration.configuration.appsettings(v=vs.110).aspx
        public static void SaveConfigurationSetting(string key, string value)
        {
            // Opens the config file of the running executable, not a per-user file.
            Configuration conf = ConfigurationManager.OpenExeConfiguration(
                    ConfigurationUserLevel.None);

            // Add a new setting   
            if (conf.AppSettings.Settings[key] != null)
            {
                // Removing first makes the key hold only the new value.
                conf.AppSettings.Settings.Remove(key);
            }

            // The saved file changes, but ConfigurationManager.AppSettings in this process may
            // keep returning the value it already cached.
            conf.AppSettings.Settings.Add(new KeyValueConfigurationElement(key, value));
        
            // Save the setting
            conf.Save(ConfigurationSaveMode.Modified);
            
        }
    }
}
