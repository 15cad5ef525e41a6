/*
 * Fetches version configuration from the server in two ways. RetrieveConfig posts a
 * caller-supplied VcmRequestData to the configuration-version path under a base URL read from the
 * LMOLAServiceUrl setting, while GetLsaFappDetails builds an LsaVcmRequest for the current user's
 * customer id and posts it to the lsafromconfig path under ServiceUrl. Both stamp instrumentation
 * data with the client label, data-contract-serialize the request, and build the same three
 * headers from tokens in the remember cookie for the CookieDomainUrl domain. Both deserialize the
 * reply into their response type, and any exception anywhere makes them return null.
 */
using Telbeno.Zalsatia.Common;
using Telbeno.Zalsatia.Helper;
using LN.LMO.Shared.Contracts.Data;
using System;
using System.Net;

namespace Telbeno.Zalsatia.ClientProxy
{
    /// <summary>
    /// VersionMgmtServiceClient class contains methods to retrieve version configuration details from the server
    /// </summary>
    public class VersionMgmtServiceClient : BaseServiceClient
    {
        /// <summary>
        /// These constants give both methods the same content type, verb, version header name and
        /// endpoint paths.
        /// </summary>
        const string ContentTypeHeader = "text/xml";
        const string HttpPostVerb = "POST";
        const string LmoVersionHeader = "LmoVersion";
        const string ServicePath = "/VersionMgmtService/configurationversion";
        const string ServicePathLsaFromConfig = "/VersionMgmtService/lsafromconfig";

        public VcmResponse RetrieveConfig(VcmRequestData configVersion)
        {
            try
            {
                // The base URL comes from the LMOLAServiceUrl setting, not from ServiceUrl as in
                // GetLsaFappDetails.
                string serviceUrl = CommonFunctions.GetConfigValue("LMOLAServiceUrl") + ServicePath;
                string requestXml = string.Empty;

                // With a null argument the request body stays an empty string and is still posted.
                if (configVersion != null)
                {
                    configVersion.Instrumentationdata = InstrumentationHelper.PrepareInstrumentationDataRequest();
                    configVersion.Instrumentationdata.ClientUsed = "VSTO Client";
                    requestXml = CommonFunctions.DataContractSerialize(typeof(VcmRequestData), configVersion);
                }

                // Tokens at indexes 0, 1 and 4 are used, so the array needs at least five entries;
                // a shorter one throws and the method returns null.
                string[] TokenCookies = CommonFunctions.GetTokens(CommonFunctions.GetRememberCookie
                                                        (CookieHelper.GetUriCookieContainer(new Uri(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("CookieDomainUrl")))));

                WebHeaderCollection headers = new WebHeaderCollection();

                headers.Add(CommonFunctions.RequestHeader("X-LN-Request", TokenCookies[0]));
                headers.Add(CommonFunctions.RequestHeader("X-LN-Application", TokenCookies[1]));
                headers.Add(CommonFunctions.RequestHeader(LmoVersionHeader, TokenCookies[4]));

                // Output is read straight off the ServiceCall result, so a null response or a
                // failed deserialize also ends in the catch below.
                var versionMgmtResponse = ServiceCall(serviceUrl, HttpPostVerb, ContentTypeHeader, requestXml, headers).Output;
                VcmResponse versionMgmtServiceResponse = (VcmResponse)CommonFunctions.DeserializeObject(versionMgmtResponse, typeof(VcmResponse));
                return versionMgmtServiceResponse;
            }
            catch (Exception)
            {

                // Every exception becomes null, so callers cannot tell a missing cookie from a
                // network or parse failure.
                return null;
            }
        }

        public LsaVcmResponse GetLsaFappDetails()
        {
            try
            {

                LsaVcmRequest lsaVcmVersion = new LsaVcmRequest();
                // If any link in this preferences chain is null, the resulting exception is caught
                // and the method returns null.
                lsaVcmVersion.CustomerId = Helper.Preferences.Current.TelbenoUserEntitlement.CustomerId;
                lsaVcmVersion.Instrumentationdata = InstrumentationHelper.PrepareInstrumentationDataRequest();
                lsaVcmVersion.Instrumentationdata.ClientUsed = "VSTO Client";

                string requestXml = CommonFunctions.DataContractSerialize(typeof(LsaVcmRequest), lsaVcmVersion);
                // Unlike RetrieveConfig, this path is appended to the inherited ServiceUrl.
                string serviceUrl = ServiceUrl + ServicePathLsaFromConfig;

                // Same cookie lookup as RetrieveConfig; fewer than five tokens throws and yields
                // null.
                string[] TokenCookies = CommonFunctions.GetTokens(CommonFunctions.GetRememberCookie
                                                        (CookieHelper.GetUriCookieContainer(new Uri(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("CookieDomainUrl")))));

                WebHeaderCollection headers = new WebHeaderCollection();

                headers.Add(CommonFunctions.RequestHeader("X-LN-Request", TokenCookies[0]));
                headers.Add(CommonFunctions.RequestHeader("X-LN-Application", TokenCookies[1]));
                headers.Add(CommonFunctions.RequestHeader(LmoVersionHeader, TokenCookies[4]));

                var lsaVcmResponse = ServiceCall(serviceUrl, HttpPostVerb, ContentTypeHeader, requestXml, headers).Output;
                LsaVcmResponse lsaVcmServiceResponse = (LsaVcmResponse)CommonFunctions.DeserializeObject(lsaVcmResponse, typeof(LsaVcmResponse));
                return lsaVcmServiceResponse;
            }
            catch (Exception)
            {

                // Any failure, from token lookup to deserialization, is reported only as a null
                // result.
                return null;
            }
        }
    }
}
