/*
 * Tests two clients against the signed-in service. One fetches a page's UI template by page id.
 * The other answers the configuration and the local search app's location, and the app details
 * depend on the entitlement held in Preferences.
 */
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.Common;
using Telbeno.Zalsatia.Helper;
using Xunit;

namespace Telbeno.Zalsatia.ClientProxy.Tests
{
    public class SettingsTests : SignedInTest
    {
        // Job 15.
        [Fact]
        public void GetDUIforPageIdFetchesThatPagesTemplate()
        {
            Assert.Equal("<Page Id=\"Citations\"><Title>Page Citations</Title></Page>",
                new DynamicUIServiceClient().GetDUIforPageId(new DUITemplateRequest { PageId = "Citations" }));
        }

        // Job 24: the configuration of this client's version, and where the local search app is.
        [Fact]
        public void VersionManagementAnswersTheConfigurationAndTheLocalSearchApp()
        {
            VersionMgmtServiceClient client = new VersionMgmtServiceClient();
            // GetLsaFappDetails reads the entitlement from Preferences, so it is fetched and
            // stored first.
            Preferences.Current.TelbenoUserEntitlement = new AuthenticationServiceClient().RetrieveEntitlement();

            // The configuration returned names the same version that this client reports for
            // itself.
            Assert.Equal(CommonFunctions.GetLmoVersion, client.RetrieveConfig(new VcmRequestData()).ConfigurationVersion);
            Assert.Equal(ServiceUrl + "/lsa", client.GetLsaFappDetails().LsaFappUrl);

            // With an empty entitlement, the client gives no app details at all, and null comes
            // back.
            Preferences.Current.TelbenoUserEntitlement = new UserEntitlement();
            Assert.Null(client.GetLsaFappDetails());
        }
    }
}
