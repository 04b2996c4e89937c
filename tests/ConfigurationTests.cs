using System.IO;
using TrackIt.Core.Configuration;
using TrackIt.Core.DataAccess;
using Xunit;

namespace TrackIt.Application.Web.SelfService.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void SiteConfigurationListsVisibleFieldsInOrderAndReloadsWhenReset()
        {
            string locator = ConfigurationLocatorFactory.GetRampConfigurationLocator(SelfService.Configuration.SelfServiceConfiguration.ConfigurationLocatorKey);
            string shipped = File.ReadAllText(locator);
            try
            {
                var before = new SelfService.Configuration.SelfServiceConfiguration();
                File.WriteAllText(locator, shipped.Replace("name=\"passThroughEnabled\" value=\"false\"", "name=\"passThroughEnabled\" value=\"TRUE\"").Replace("<parameter name=\"passThroughDomain\" />", "<parameter name=\"passThroughDomain\" value=\"EXAMPLE\" />"));
                var cached = new SelfService.Configuration.SelfServiceConfiguration();
                using (var configuration = ConfigurationFactory.GetInstance())
                {
                    configuration.ResetClientCacheChecksum(locator);
                }
                var reloaded = new SelfService.Configuration.SelfServiceConfiguration();

                Assert.Equal(new[] { "Summary", "CallBackNumber", "AssetId", "Priority", "Type", "Notes" }, before.NewWorkOrderFields);
                Assert.False(before.IsPassThroughEnabled);
                Assert.Null(before.PassThroughDomain);
                Assert.False(cached.IsPassThroughEnabled);
                Assert.True(reloaded.IsPassThroughEnabled);
                Assert.Equal("EXAMPLE", reloaded.PassThroughDomain);
            }
            finally
            {
                File.WriteAllText(locator, shipped);
                using (var configuration = ConfigurationFactory.GetInstance())
                {
                    configuration.ResetClientCacheChecksum(locator);
                }
            }
        }

        [Fact]
        public void PasswordEncryptionIsReversibleWithANewCipherTextEachTime()
        {
            string first = ComponentEncryption.EncryptData("pa55 wörd");
            string second = ComponentEncryption.EncryptData("pa55 wörd");

            Assert.NotEqual(first, second);
            Assert.Equal("pa55 wörd", ComponentEncryption.DecryptData(first));
            Assert.Equal("pa55 wörd", ComponentEncryption.DecryptData(second));
        }
    }
}
