/*
 * Checks that Util's machine encryption round-trips and that SaveConfigurationSetting writes an
 * appSettings key to the running executable's config file, replacing an earlier value.
 */
using System;
using System.Configuration;
using Xunit;

namespace gov.en.ixdezo.CDXConnector.Tests
{
    public class UtilTests
    {
        [Fact]
        public void MachineEncryptRoundTrips()
        {
            string cipherText = Util.MachineEncrypyt("secret text");

            Assert.NotEqual("secret text", cipherText);
            Assert.Equal("secret text", Util.MachineDecrypt(cipherText));
        }

        [Fact]
        public void SaveConfigurationSettingAddsThenReplacesKey()
        {
            // A fresh Guid as the second value keeps the assertion from passing on a value left by
            // an earlier run.
            string value = Guid.NewGuid().ToString();
            Util.SaveConfigurationSetting("testKey", "first");
            Util.SaveConfigurationSetting("testKey", value);

            // Reopening the configuration from disk shows the value was saved to the file, not
            // just held in memory.
            Configuration conf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            Assert.Equal(value, conf.AppSettings.Settings["testKey"].Value);
        }
    }
}
