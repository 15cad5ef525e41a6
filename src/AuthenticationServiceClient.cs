using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.Common;
using Telbeno.Zalsatia.Helper;
using Telbeno.Zalsatia.Logger;
using LN.Shared.ServiceAgent;
using System;
using System.Net;

namespace Telbeno.Zalsatia.ClientProxy
{
    /// <summary>
    /// Summary description for AuthenticationService.
    /// </summary>
    public class AuthenticationServiceClient : BaseServiceClient
    {
        #region Constructor
        /// <summary>
        /// The Constructor
        /// </summary>
        public AuthenticationServiceClient()
        {

        }
        #endregion

        #region Author Service API

        /// <summary>
        /// Retrieves the tokens from the Root Token Service
        /// </summary>
        /// <returns>Array containing the application token, the session token and the user id</returns>
        public string[] RetrieveSessionToken(string remembermeCookie, string lna2Cookie)
        {
            // The array always has three slots: index 0 holds the application token, 1 the session
            // token and 2 the user id.
            string[] tokens = new string[3];
            try
            {
                // Construct the url
                string serviceQuery = ServiceUrl + "/UAuthenticationService/getTokens";

                // The remember-me and second sign-in cookie values travel in the body. The service
                // exchanges them for tokens.
                TokenRequest oTokenRequest = new TokenRequest();
                oTokenRequest.RMToken = remembermeCookie;
                oTokenRequest.Lna2Token = lna2Cookie;
                oTokenRequest.LmoVersion = CommonFunctions.GetLmoVersion;
                oTokenRequest.ClientUsed = "VSTO Client";

                // This request is serialized with the data contract serializer, while the client
                // id and save-preference requests use the XML serializer. Each body must match
                // what its endpoint expects.
                string request = CommonFunctions.DataContractSerialize(typeof(TokenRequest), oTokenRequest);

                // Call the Service
                string response = ServiceCall(serviceQuery, "POST", "text/xml", request, null).Output;  

                // Get token data
                TokenResponseData oTokenResponse = (TokenResponseData)CommonFunctions.DeserializeObject(response, typeof(TokenResponseData));

                tokens[0] = oTokenResponse.AppToken;
                tokens[1] = oTokenResponse.SessionToken;
                tokens[2] = oTokenResponse.UserId;
            }
            catch
            {
                // The rethrow keeps the original stack trace. Any failure reaches the caller, and
                // no partial token array is returned.
                throw;
            }
            return tokens;
        }

        /// <summary>
        /// Retrieves the user entitlements from the Authentication Service
        /// </summary>
        /// <returns>The user entitlement data</returns>
        public UserEntitlement RetrieveEntitlement()
        {
            // Construct the url
            string url = ServiceUrl + "/AuthenticationService/entitlement/lmoentitlement";

            // Add the token headers            
            WebHeaderCollection headers = BaseServiceClient.RetrieveHeaders();

            // Call the service
            ServiceResponse serviceResponse = ServiceCall(url, "POST", "text/xml", string.Empty, headers);
            // On any status other than 200, response stays empty and no entitlement XML is saved.
            string response = string.Empty;

            // Keep and save the xml containing the entitlement data
            if (serviceResponse.ResponseCode.Equals((int)(HttpStatusCode.OK)))
            {
                response = serviceResponse.Output;
                // The raw XML is stored before deserializing, so the saved copy matches the
                // server's reply even if a later step throws.
                Preferences.Current.SaveEntitlementXml(response);
            }
            
            // On an empty response this default instance is used, and its UserEntitlement property
            // is what the next lines dereference.
            WamResponseData serviceResult = new WamResponseData();

            // Serializing the service response to WamResponse object
            if (!string.IsNullOrWhiteSpace(response))
            {
                serviceResult =
                    (WamResponseData)CommonFunctions.DeserializeObject(response, typeof(WamResponseData));
            }

            // The top-level entitlement, value, validation flag and customer id are copied onto
            // the nested UserEntitlement, so callers read everything from one object.
            UserEntitlement userEntitlement = serviceResult.UserEntitlement;
            userEntitlement.Entitlement = serviceResult.Entitlement;
            userEntitlement.EntitlementValue = serviceResult.EntitlementValue;
            userEntitlement.ClientValidationFlag = serviceResult.ClientValidationFlag;
            userEntitlement.CustomerId = serviceResult.CustomerId;

            return userEntitlement;           
        }

        /// <summary>
        /// Validation Method for Client Id.
        /// </summary>
        /// <param name="clientId">Client Id</param>
        /// <returns>response</returns>
        public ClientIdResponse ValidateBillbackString(string clientId)
        {
            // Exceptions are logged and swallowed, so a null return covers both a failed call and
            // an empty reply.
            try
            {
                // Construct the url
                string serviceQuery = ServiceUrl + "/AuthenticationService/clientId/validate";
                ClientIdRequest oClientIdRequest = new ClientIdRequest();
                oClientIdRequest.ClientId = clientId;
                oClientIdRequest.ClientUsed = "VSTO Client";
                string request = CommonFunctions.XmlSerialize(typeof(ClientIdRequest), oClientIdRequest);
                WebHeaderCollection headers = BaseServiceClient.RetrieveHeaders();
              
                // Call the Service
                string serviceResponse = ServiceCall(serviceQuery, "POST", "text/xml", request, headers).Output; 
             
                // client validation
                if (!string.IsNullOrEmpty(serviceResponse))
                {
                    // The reply is not checked for a 200 status. Any non-empty body is
                    // deserialized as a ClientIdResponse.
                    ClientIdResponse  clientIdResponse = (ClientIdResponse)CommonFunctions.DeserializeObject(serviceResponse, typeof(ClientIdResponse));
                    return clientIdResponse;
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }

            return null;
        }      

        /// <summary>
        /// Retrieves the client id of the user
        /// </summary>
        /// <returns>response</returns>
        public ClientIdResponse GetUserClientId
        {
            // Each read of this property makes a network call. It returns null on an empty reply
            // or any exception.
            get
            {
                try
                {
                    // Construct the url
                    string serviceQuery = ServiceUrl + "/AuthenticationService/clientId/getuserclientid";
                    // Add the token headers            
                    WebHeaderCollection headers = BaseServiceClient.RetrieveHeaders();
                    // Call the Service
                    string serviceResponse = ServiceCall(serviceQuery, "GET", "text/xml", string.Empty, headers).Output;                   

                    // Customer Client Details
                    if (!string.IsNullOrEmpty(serviceResponse))
                    {
                        ClientIdResponse clientIdResponse = (ClientIdResponse)CommonFunctions.DeserializeObject(serviceResponse, typeof(ClientIdResponse));
                        return clientIdResponse;
                    }
                }
                catch (Exception ex)
                {
                    AddInTrace.WriteException(ex);
                }

                return null;
            }
        }

        /// <summary>
        /// Retrieve ClientId from WAM.
        /// </summary>
        /// <returns>WamClientResponse</returns>
        public WamClientResponse RetrieveClientId()
        {
            // Unlike the client id lookups above, this method lets exceptions reach the caller and
            // does not return null for them.
            WamClientResponse wamClientResponse = null;

            try
            {
                // Construct the url
                string url = ServiceUrl + "/UAuthenticationService/getclientId";

                // Add the token headers            
                WebHeaderCollection headers = BaseServiceClient.RetrieveHeaders();

               
                string response = ServiceCall(url, "GET", "text/xml", string.Empty, headers).Output;

                //Serializing the service response to WamResponse object
                wamClientResponse =
                    (WamClientResponse)CommonFunctions.DeserializeObject(response, typeof(WamClientResponse));
            }
            catch (Exception)
            {
                throw;
            }
            
            return wamClientResponse;
        }

        /// <summary>
        /// Retrieves the validity of the session tokens
        /// </summary>
        /// <returns>true if tokens are valid, false if invalid</returns>
        public bool ValidateRequest()
        {
            // The tokens are valid only when the service returns a serialized true. A missing body
            // or any exception yields false.
            bool valid = false;

            try
            {
                // Construct the url
                string url = ServiceUrl + "/UAuthenticationService/validatetoken";

                // Add headers            
                WebHeaderCollection headers = BaseServiceClient.RetrieveHeaders();
                
                // Call the Service
                ServiceResponse serviceResponse = ServiceCall(url, "GET", "text/xml", string.Empty, headers);
                // The tokens checked below are the ones echoed back in the response, not the ones
                // sent in the headers.
                string response = serviceResponse.Output;

                // Verify tokens
                if (string.IsNullOrWhiteSpace(serviceResponse.ApplicationToken) && string.IsNullOrWhiteSpace(serviceResponse.SessionToken))
                {
                    // The result is invalid only when both echoed tokens are blank. If either one
                    // is present, the body decides.
                    valid = false;
                }
                else if (!string.IsNullOrWhiteSpace(response))
                {
                    // response format is <bool xmlns="http://schemas.microsoft.com/2003/10/Serialization/">true</bool>
                    valid = (bool)CommonFunctions.DataContractDeserializeObject(response, typeof(bool));
                }
            }
            catch
            {
                return false;
            }
            return valid;
        }


        /// <summary>
        /// Post User Preference to DB
        /// </summary>
        /// <param name="userPreferenceXML"></param>
        /// <returns>True</returns>
        public bool SaveUserPreferenceToDb(string userPreferenceXML)
        {
            // Construct the url
            string url = ServiceUrl + "/AuthenticationService/saveuserpreference";
            // The preference XML is nested inside a request object, so it is serialized a second
            // time as a string field.
            UserPreferenceData oUserPreferenceData = new UserPreferenceData();
            oUserPreferenceData.UserPreferenceXml = userPreferenceXML;
            oUserPreferenceData.ClientUsed = "VSTO Client";

            string request = CommonFunctions.XmlSerialize(typeof(UserPreferenceData), oUserPreferenceData);
            // Add the token headers            
            WebHeaderCollection headers = BaseServiceClient.RetrieveHeaders();

            // Call the service
            ServiceCall(url, "POST", "text/xml", request, headers);

            // The method returns true whatever the service replied. Failures surface only as
            // exceptions from ServiceCall.
            return true;
        }


        /// <summary>
        /// Get User Preference from Db.
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <returns>Response XML</returns>

        public UserPreferenceDataResponse GetUserPreferenceFromDb(string customerId)
        {
            //Construct the url
            string serviceQuery = ServiceUrl + "/UAuthenticationService/getuserpreference";
            // On any status other than 200, this empty instance is returned rather than null.
            UserPreferenceDataResponse responseData = new UserPreferenceDataResponse();
            // Add the headers            
            WebHeaderCollection headers = BaseServiceClient.RetrieveHeaders();
            UserPreferenceDataRequest oUserPreferenceDataRequest = new UserPreferenceDataRequest();
            oUserPreferenceDataRequest.CustomerID = customerId;
            oUserPreferenceDataRequest.ClientUsed = "VSTO Client";

            string request = CommonFunctions.DataContractSerialize(typeof(UserPreferenceDataRequest), oUserPreferenceDataRequest);
            // Call the Service
            ServiceResponse serviceResponse = ServiceCall(serviceQuery, "POST", "text/xml", request, headers);

            // Return the response xml containing the Get User Preference data
            if (serviceResponse.ResponseCode.Equals((int)(HttpStatusCode.OK)))
            {
                // Get User Preference data
                responseData = (UserPreferenceDataResponse)CommonFunctions.DataContractDeserializeObject(serviceResponse.Output, typeof(UserPreferenceDataResponse));
            }

            return responseData;
        }

        /// <summary>
        /// Save User Preference version to Db.
        /// </summary>       
        /// <returns>void</returns>
        public void SaveUserPreferenceVersionToDb()
        {
            //Construct the url
            string serviceQuery = ServiceUrl + "/AuthenticationService/saveuserpreferenceversion";           
            // Add the headers            
            WebHeaderCollection headers = BaseServiceClient.RetrieveHeaders();
            // The response is ignored. Only exceptions from ServiceCall reach the caller.
            ServiceCall(serviceQuery, "POST", "text/xml", string.Empty, headers);
        }
        #endregion
    }
}
