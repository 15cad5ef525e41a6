/*
 * Fetches the dynamic UI template for a page id with a GET and returns the template text from the
 * deserialized DUITemplateResponse.
 */
using System.Net;
using System.Globalization;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.Common;
using System.ServiceModel.Web;
using Telbeno.Zalsatia.ExceptionHandler;
using System.ServiceModel;
using Telbeno.Zalsatia.Logger;

namespace Telbeno.Zalsatia.ClientProxy
{
    public class DynamicUIServiceClient : BaseServiceClient
    {
        public string GetDUIforPageId(DUITemplateRequest DUIRequest)
        {
            
            using (FunctionTimer DUITimer = new FunctionTimer(3))
            {
                try
                {
                    // ClientUsed is set on the request object, but only PageId is sent, as a query
                    // parameter.
                    DUIRequest.ClientUsed = "VSTO Client";
                    string url = ServiceUrl + "/DynamicUIService/GetDUITemplate?pageId={0}";
                    url = string.Format(CultureInfo.CurrentCulture, url, DUIRequest.PageId);

                    WebHeaderCollection headers = RetrieveHeaders();
                    // The response code is not checked, and whatever Output holds is deserialized.
                    ServiceResponse responses = ServiceCall(url, "GET", "text/xml", string.Empty, headers);
                    AddInTrace.WriteInfo("Received template for feature " + DUIRequest.PageId, System.Diagnostics.TraceLevel.Verbose);
                    string serviceContent = responses.Output;
                    DUITemplateResponse response = (DUITemplateResponse)CommonFunctions.DeserializeObject(serviceContent, typeof(DUITemplateResponse));
                    return response.DUITemplate;
                }
                catch (TelbenoAuthenticationException)
                {
                    // Authentication failures are rethrown as a new exception and
                    // WebFaultException as is. Other exceptions also propagate, after the timer is
                    // disposed.
                    throw new TelbenoAuthenticationException();
                }
                catch (WebFaultException)
                {
                    throw;
                }
            }
        }
    }
}
