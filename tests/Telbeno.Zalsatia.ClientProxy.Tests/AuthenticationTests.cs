/*
 * Checks AuthenticationServiceClient and the token helpers of CommonFunctions against the session
 * that the SignedInTest base provides. The tests cover the saved tokens and remember-me cookie,
 * the entitlement and its XML copy on disk, client id validation, token validation, preferences
 * stored and read back, and sign-out when the service refuses the session or can't be reached.
 * AssertSignedOut checks sign-out by reading the saved tokens and the cookie back, not by calling
 * the service.
 */
using System;
using System.IO;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.Common;
using Telbeno.Zalsatia.ExceptionHandler;
using Xunit;

namespace Telbeno.Zalsatia.ClientProxy.Tests
{
    public class AuthenticationTests : SignedInTest
    {
        /// <summary>
        /// Reads the cookies kept for the configured CookieDomainUrl and picks out the remember-me
        /// one; once the user is signed out this gives null, which AssertSignedOut relies on.
        /// </summary>
        private static string RememberMeCookie()
        {
            return CommonFunctions.GetRememberCookie(CookieHelper.GetUriCookieContainer(new Uri(CommonFunctions.GetConfigValue("CookieDomainUrl"))));
        }

        // Job 1: the sign-in cookies become tokens, which are saved, with the remember-me cookie.
        [Fact]
        public void RetrieveSessionTokenSavesTheTokensAndTheRememberMeCookie()
        {
            // The saved array is offset by one from Tokens: saved[1] holds Tokens[0], saved[2]
            // holds Tokens[1] and saved[3] the remember-me cookie, while saved[0] is not checked.
            string[] saved = CommonFunctions.GetTokens(RememberMeCookie());

            Assert.False(string.IsNullOrEmpty(Tokens[2]));
            Assert.Equal(Tokens[0], saved[1]);
            Assert.Equal(Tokens[1], saved[2]);
            Assert.Equal("remember-me-cookie", saved[3]);
        }

        // Job 2.
        [Fact]
        public void RetrieveEntitlementReadsTheEntitlementAndKeepsItsXml()
        {
            UserEntitlement entitlement = new AuthenticationServiceClient().RetrieveEntitlement();

            Assert.Equal("Research", entitlement.Entitlement);
            Assert.StartsWith("C", entitlement.CustomerId);
            // The entitlement is also written to entitlement.xml in a Telbeno.Zalsatia folder
            // under the roaming application data folder. Finding the customer id in that text
            // shows the file holds this entitlement and not an older one.
            string xml = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Telbeno.Zalsatia", "entitlement.xml"));
            Assert.Contains(entitlement.CustomerId, xml);
        }

        // Job 3: a valid client id becomes the user's; an invalid one is refused.
        [Fact]
        public void ValidatedClientIdBecomesTheUsersClientId()
        {
            AuthenticationServiceClient client = new AuthenticationServiceClient();

            // "?bad id!" is refused and "MATTER-42" accepted; the next two asserts show that only
            // the accepted id is kept, both by the GetUserClientId property and by
            // RetrieveClientId.
            Assert.False(client.ValidateBillbackString("?bad id!").IsValid);
            Assert.True(client.ValidateBillbackString("MATTER-42").IsValid);
            Assert.Equal("MATTER-42", client.GetUserClientId.ClientId);
            Assert.Equal("MATTER-42", client.RetrieveClientId().ClientId);
        }

        // Job 4.
        [Fact]
        public void ValidateRequestAcceptsTheSavedTokensOnly()
        {
            Assert.True(new AuthenticationServiceClient().ValidateRequest());

            // Replacing the tokens with ones the service never issued turns the same call from
            // true to false.
            CommonFunctions.SaveTokens("unknown-application", "unknown-session", null, null);
            Assert.False(new AuthenticationServiceClient().ValidateRequest());
        }

        // Job 5.
        [Fact]
        public void SavedPreferencesAndVersionAreReadBack()
        {
            AuthenticationServiceClient client = new AuthenticationServiceClient();
            // The customer id from the entitlement is the key under which GetUserPreferenceFromDb
            // finds the saved preferences.
            string customerId = client.RetrieveEntitlement().CustomerId;

            Assert.True(client.SaveUserPreferenceToDb("<Preferences><Signals>true</Signals></Preferences>"));
            // Without this call the version read back would not have to equal
            // CommonFunctions.GetLmoVersion.
            client.SaveUserPreferenceVersionToDb();
            UserPreferenceDataResponse preferences = client.GetUserPreferenceFromDb(customerId);

            Assert.Equal("<Preferences><Signals>true</Signals></Preferences>", preferences.UserPreferenceXml);
            Assert.Equal(CommonFunctions.GetLmoVersion, preferences.Version);
            // An unknown customer gives a response with null XML rather than an exception.
            Assert.Null(client.GetUserPreferenceFromDb("unknown-customer").UserPreferenceXml);
        }

        // Job 6: a session that the service refuses (417), or a service that can't be reached,
        // signs the user out: cookies and tokens cleared.
        [Fact]
        public void RefusedSessionSignsTheUserOut()
        {
            CommonFunctions.SaveTokens("unknown-application", "unknown-session", null, null);

            Assert.Throws<TelbenoAuthenticationException>(() => new AuthenticationServiceClient().RetrieveEntitlement());
            AssertSignedOut();
        }

        [Fact]
        public void UnreachableServiceSignsTheUserOut()
        {
            // Port 1 on localhost is used as an address the call can't reach, so the failure comes
            // from the connection and not from a refused session.
            AuthenticationServiceClient client = new AuthenticationServiceClient { ServiceUrl = "http://localhost:1" };

            Assert.Throws<TelbenoAuthenticationException>(() => client.RetrieveEntitlement());
            AssertSignedOut();
        }

        private static void AssertSignedOut()
        {
            // Signed out means the token slots hold empty strings, not null.
            string[] saved = CommonFunctions.GetTokens(null);
            Assert.Equal(string.Empty, saved[1]);
            Assert.Equal(string.Empty, saved[2]);
            Assert.Null(RememberMeCookie());
        }
    }
}
