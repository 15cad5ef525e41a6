// Stand-in for the authentication service: token exchange, entitlement, client ids, session
// checks and saved user preferences.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using LN.LMO.Shared.Contracts.Data;

namespace StandInService
{
    public partial class StandIn
    {
        private static readonly Regex ValidClientId = new Regex(@"^[A-Za-z0-9][A-Za-z0-9 ._-]{0,29}$");

        // Saved preferences, by customer id.
        private readonly Dictionary<string, UserPreferenceDataResponse> _preferences = new Dictionary<string, UserPreferenceDataResponse>();

        private class User
        {
            public string UserId;
            public string CustomerId;
            public string ClientId;
            public string ApplicationToken;
            public string SessionToken;
        }

        private void AddAuthenticationRoutes()
        {
            Route("POST", "/UAuthenticationService/getTokens", GetTokens, signedIn: false);
            Route("POST", "/AuthenticationService/entitlement/lmoentitlement", call => Reply.Xml(new WamResponseData
            {
                Entitlement = "Research",
                EntitlementValue = "Full",
                ClientValidationFlag = call.User.ClientId == null,
                CustomerId = call.User.CustomerId,
                UserEntitlement = new UserEntitlement { CustomerId = call.User.CustomerId }
            }));
            Route("POST", "/AuthenticationService/clientId/validate", call =>
            {
                string clientId = call.Xml<ClientIdRequest>().ClientId ?? string.Empty;
                bool valid = ValidClientId.IsMatch(clientId);
                if (valid)
                {
                    call.User.ClientId = clientId;
                }
                return Reply.Xml(new ClientIdResponse { ClientId = clientId, IsValid = valid });
            });
            Route("GET", "/AuthenticationService/clientId/getuserclientid", call =>
                Reply.Xml(new ClientIdResponse { ClientId = call.User.ClientId, IsValid = call.User.ClientId != null }));
            Route("GET", "/UAuthenticationService/getclientId", call => Reply.Xml(new WamClientResponse { ClientId = call.User.ClientId }));
            Route("GET", "/UAuthenticationService/validatetoken", call => WithTokens(Reply.DataContract(true), call.User));
            Route("POST", "/AuthenticationService/saveuserpreference", call =>
            {
                Preferences(call.User.CustomerId).UserPreferenceXml = call.Xml<UserPreferenceData>().UserPreferenceXml;
                return Reply.DataContract(true);
            });
            Route("POST", "/AuthenticationService/saveuserpreferenceversion", call =>
            {
                Preferences(call.User.CustomerId).Version = call.Request.Headers["LmoVersion"];
                return Reply.DataContract(true);
            });
            Route("POST", "/UAuthenticationService/getuserpreference", call =>
            {
                UserPreferenceDataResponse saved;
                return _preferences.TryGetValue(call.DataContract<UserPreferenceDataRequest>().CustomerID ?? string.Empty, out saved)
                    ? Reply.DataContract(saved)
                    : Reply.Status(404);
            });
        }

        /// <summary>
        /// Exchanges the sign-in cookies for new tokens, and sets the remember-me cookie.
        /// </summary>
        private Reply GetTokens(Call call)
        {
            TokenRequest request = call.DataContract<TokenRequest>();
            string signIn = string.IsNullOrEmpty(request.RMToken) ? request.Lna2Token : request.RMToken;
            if (string.IsNullOrEmpty(signIn))
            {
                return Reply.Status(401);
            }

            string userId = "U" + Hash(signIn);
            User user = new User
            {
                UserId = userId,
                CustomerId = "C" + Hash(userId),
                ApplicationToken = Guid.NewGuid().ToString("N"),
                SessionToken = Guid.NewGuid().ToString("N")
            };
            _tokens[user.ApplicationToken] = user;
            _tokens[user.SessionToken] = user;

            Reply reply = WithTokens(Reply.Xml(new TokenResponseData { AppToken = user.ApplicationToken, SessionToken = user.SessionToken, UserId = userId }), user);
            // Without a path, Mono keeps a cookie only for the path that set it.
            reply.Headers["Set-Cookie"] = "RememberMe=" + (string.IsNullOrEmpty(request.RMToken) ? Guid.NewGuid().ToString("N") : request.RMToken) + "; path=/";
            return reply;
        }

        private static Reply WithTokens(Reply reply, User user)
        {
            reply.Headers["X-LN-Application"] = user.ApplicationToken;
            reply.Headers["X-LN-Session"] = user.SessionToken;
            return reply;
        }

        private UserPreferenceDataResponse Preferences(string customerId)
        {
            UserPreferenceDataResponse saved;
            if (!_preferences.TryGetValue(customerId, out saved))
            {
                _preferences[customerId] = saved = new UserPreferenceDataResponse();
            }
            return saved;
        }

        private static string Hash(string value)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(value)), 0, 6).Replace("-", string.Empty);
            }
        }
    }
}
