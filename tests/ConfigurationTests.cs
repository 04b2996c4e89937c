/*
 * Checks the self-service configuration and password encryption. The first test makes the
 * configuration three times: as shipped, after the XML file on disk is emptied with a plain write,
 * and after ChangeDataFile sets the pass-through domain. Only the instance made after
 * ChangeDataFile must see the new value.
 */
using System.IO;
using TrackIt.Core.DataAccess;
using Xunit;

namespace TrackIt.Application.Web.SelfService.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void SiteConfigurationListsVisibleFieldsInOrderAndReloadsWhenReset()
        {
            var site = new TestSite();
            var shipped = new SelfService.Configuration.SelfServiceConfiguration();
            File.WriteAllText("App_Data/TrackIt.Application.Web.SelfService.xml", "");
            var cached = new SelfService.Configuration.SelfServiceConfiguration();
            // Gives passThroughDomain a value, which the next instance must read as EXAMPLE.
            site.ChangeDataFile("TrackIt.Application.Web.SelfService.xml", "<parameter name=\"passThroughDomain\" />", "<parameter name=\"passThroughDomain\" value=\"EXAMPLE\" />");
            var reloaded = new SelfService.Configuration.SelfServiceConfiguration();

            Assert.Equal(new[] { "Summary", "CallBackNumber", "AssetId", "Priority", "Type", "Notes" }, shipped.NewWorkOrderFields);
            Assert.False(shipped.IsPassThroughEnabled);
            Assert.Null(shipped.PassThroughDomain);
            Assert.Null(cached.PassThroughDomain);
            Assert.Equal("EXAMPLE", reloaded.PassThroughDomain);
        }

        [Fact]
        public void PasswordEncryptionIsReversibleWithANewCipherTextEachTime()
        {
            // The same input must give a different cipher text each time, and both must decrypt
            // back; the ö checks that non-ASCII text survives the round trip.
            string first = ComponentEncryption.EncryptData("pa55 wörd");
            string second = ComponentEncryption.EncryptData("pa55 wörd");

            Assert.NotEqual(first, second);
            Assert.Equal("pa55 wörd", ComponentEncryption.DecryptData(first));
            Assert.Equal("pa55 wörd", ComponentEncryption.DecryptData(second));
        }
    }
}
