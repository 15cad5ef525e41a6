/*
 * Performs one blocking HTTP call from a ServiceRequest and turns the reply, success or HTTP error
 * alike, into a ServiceResponse of body, status and two token headers. Every call shares one
 * process-wide cookie container, so cookies that a reply sets go with later calls.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.Common;

namespace LN.Shared.ServiceAgent
{
    /// <summary>
    /// Makes the HTTP calls of the service clients.
    /// </summary>
    public static class ServiceMgr
    {
        /// <summary>
        /// Sends the request and reads the reply, an error reply (4xx, 5xx) included. A failure
        /// with no reply is thrown.
        /// </summary>
        public static ServiceResponse ServiceCall(ServiceRequest serviceRequest)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(serviceRequest.Url));
            request.Method = serviceRequest.MethodType;
            request.ContentType = serviceRequest.DataFormat;
            request.Timeout = serviceRequest.Timeout;
            request.CookieContainer = CookieHelper.Cookies;
            if (serviceRequest.Header != null)
            {
                foreach (string name in serviceRequest.Header)
                {
                    request.Headers[name] = serviceRequest.Header[name];
                }
            }

            // Failures without a reply other than connect and name failures, such as timeouts,
            // leave this method as they were thrown.
            try
            {
                // HttpWebRequest refuses a body on GET.
                if (!string.Equals(request.Method, "GET", StringComparison.OrdinalIgnoreCase))
                {
                    // A null Data still sends an empty body with ContentLength 0, as for a POST
                    // with no payload.
                    byte[] body = Encoding.UTF8.GetBytes(serviceRequest.Data ?? string.Empty);
                    request.ContentLength = body.Length;
                    // ContentLength is set before the stream opens, because the request's headers
                    // are fixed once it does.
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return ReadResponse(response);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                // A 4xx or 5xx reply arrives as a WebException carrying the response; it is read
                // like a success, so callers must check ResponseCode.
                using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                {
                    return ReadResponse(response);
                }
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.ConnectFailure)
            {
                // Mono words these failures otherwise; callers look for the .NET Framework wording.
                throw new WebException("Unable to connect to the remote server", ex, ex.Status, null);
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.NameResolutionFailure)
            {
                // Built from the request's host, so the message names the server that could not be
                // found.
                throw new WebException("The remote name could not be resolved: '" + request.RequestUri.Host + "'", ex, ex.Status, null);
            }
        }

        private static ServiceResponse ReadResponse(HttpWebResponse response)
        {
            // Reads the whole body as text; a token is null when its header is absent.
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return new ServiceResponse
                {
                    Output = reader.ReadToEnd(),
                    ResponseCode = (int)response.StatusCode,
                    ApplicationToken = response.Headers["X-LN-Application"],
                    SessionToken = response.Headers["X-LN-Session"]
                };
            }
        }
    }
}
