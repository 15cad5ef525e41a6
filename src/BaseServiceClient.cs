/*
 * Provides the shared HTTP plumbing for the service clients. It supplies a base URL read from
 * configuration, a single ServiceCall wrapper that every request passes through, header
 * construction from stored tokens, and job helpers that poll, cancel and delete server-side jobs.
 * ServiceCall saves any token pair the server returns. It turns a 417 error body or a connection
 * failure into a cleared session and a TelbenoAuthenticationException. Derived clients post a
 * request, take a job id from the reply, call PollJob until the job ends, fetch the result and
 * then call DeleteJob. WamResponse is a separate plain holder of three strings.
 */
using Telbeno.Zalsatia.Common;
using LN.LMO.Shared.Contracts;
using LN.LMO.Shared.Contracts.Data;
using LN.Shared.ServiceAgent;
using System;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using Telbeno.Zalsatia.Helper;
using System.Threading;
using Telbeno.Zalsatia.Dialogs;
using System.Windows;
using System.Windows.Threading;
using Telbeno.Zalsatia.ExceptionHandler;
using System.Globalization;

namespace Telbeno.Zalsatia.ClientProxy
{
    /// <summary>
    /// Three settable strings with no behaviour; ResponseCode is kept as text here, while the code
    /// below compares ServiceResponse codes as integers.
    /// </summary>
    public class WamResponse
    {
        public string Output { get; set; }
        public string Etag { get; set; }
        public string ResponseCode { get; set; }
    }
    public class BaseServiceClient    
    {
        #region Properties                

        /// <summary>
        /// Used to create properties
        /// </summary>
        private string _serviceUrl = string.Empty;

        /// <summary>
        /// Gets the server URL from the .exe.config
        /// </summary>
        public string ServiceUrl
        {
            get
            {
                return _serviceUrl;
            }
            // Every URL built in this class and its subclasses is this value followed by a path
            // that begins with "/", so a value ending in a slash yields a double slash.
            set
            {
                _serviceUrl = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Construcor
        /// </summary>
        public BaseServiceClient()
        {
           // Get the server url
            _serviceUrl = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("LMOLAServiceUrl");
        }

        #endregion        

        #region Service Methods
        /// <summary>
        /// Make the actual Service call
        /// </summary>
        /// <param name="url">Service</param>
        /// <param name="methodType">POST or Get</param>
        /// <param name="dataformat">Xml or Json</param>
        /// <param name="content">Content to call</param>
        /// <param name="header">Request Header Collction</param>
        /// <returns>Service Response object</returns>
        public ServiceResponse ServiceCall(string url, string methodType, string dataformat, string content, WebHeaderCollection header)
        {
            try
            {
                // The TimeOut setting is converted with Convert.ToInt32, so a non-numeric value
                // throws a FormatException that reaches the general catch below and is rethrown.
                ServiceResponse serviceResponse = ServiceMgr.ServiceCall(new ServiceRequest
                {
                    Url = url,
                    MethodType = methodType,
                    DataFormat = dataformat,
                    Data = content,
                    Timeout = Convert.ToInt32(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("TimeOut")),
                    Header = header
                });

                //Save tokens to tokens.xml file.
                if (!string.IsNullOrWhiteSpace(serviceResponse.ApplicationToken) && !string.IsNullOrWhiteSpace(serviceResponse.SessionToken))
                {
                    // Tokens are persisted only when both the application and the session token
                    // are non-blank; a response carrying just one of them leaves the stored tokens
                    // unchanged.
                    CommonFunctions.SaveTokens(serviceResponse.ApplicationToken, serviceResponse.SessionToken, null,null);
                }

                ////If response is 417 clear cookies and treat it as there are no saved credentials              
                if(serviceResponse.ResponseCode.Equals((int)HttpStatusCode.ExpectationFailed))
                {
                    // On a 417 the body is read as an Error contract, and the clean-up runs only
                    // when its own error code is also 417; otherwise the 417 response is returned
                    // to the caller like any other.
                    Error oError = (Error)CommonFunctions.DataContractDeserializeObject(serviceResponse.Output, typeof(Error));
                    if (oError.ResponseErrorCode.Equals(HttpStatusCode.ExpectationFailed))
                    {
                        // Session cookies and stored tokens are wiped before the throw, so
                        // whatever handles the exception starts from an empty session.
                        CookieHelper.ClearSessionCookies();
                        CommonFunctions.RemoveTokensFromTokensXml(false);
                        throw new TelbenoAuthenticationException();
                    }   
                }

                return serviceResponse;
            }
            catch (TelbenoAuthenticationException)
            {
                // The authentication exception is caught here only so that it skips the general
                // handler below; a new instance is thrown in its place.
                throw new TelbenoAuthenticationException();
            }
            catch (Exception ex)
            {
                // Connection failures are recognised by their English message text. A match is
                // handled like a rejected session, and any other exception propagates.
                if (ex.Message.Contains("Unable to connect to the remote server") || ex.Message.Contains("The remote name could not be resolved"))
                {
                    CookieHelper.ClearSessionCookies();
                    CommonFunctions.RemoveTokensFromTokensXml(false);
                    throw new TelbenoAuthenticationException();
                }

                throw ex;
            }
        }

        #endregion

        #region Common Job Methods       

        /// <summary>
        /// Check the Job status for the in-progress Process/Analysis Job.
        /// </summary>
        /// <param name="JobId"></param>
        /// <param name="CancelDisable"></param>
        /// <returns></returns>
        public JobStatusResponse PollJob(string JobId, bool CancelDisable, Helper.ViewModels.ProgressFormViewModel progressScreen)
        {
            // JobId is required because it forms both the status URL and the request body.
            if (JobId == null)
            {
                throw new ArgumentNullException("JobId");
            }

            string pollJobURL = ServiceUrl + "/ERRDService/Job/{0}/Status";

            // For JobId "42" the URL becomes ServiceUrl + "/ERRDService/Job/42/Status".
            pollJobURL = String.Format(pollJobURL, JobId);

            //Get Job Request XML
            JobRequest oJobRequest = new JobRequest();
            oJobRequest.JobId = JobId;            

            string requestXml = CommonFunctions.XmlSerialize(typeof(JobRequest), oJobRequest);
            // Headers are built once and reused for every poll, so tokens that ServiceCall saves
            // during polling are not sent until this method is called again.
            WebHeaderCollection headers = RetrieveHeaders();

            // Starts as an empty response so that the caller still gets a non-null object when
            // polling stops through cancellation or a non-OK reply before any status arrives.
            JobStatusResponse jobResponse = new JobStatusResponse();
            ServiceResponse jobServiceResponse = null;
            
            // While the job is in progress or pending for the service to get assigned, poll the state of the job. 
            // Once the Job is done, break the loop.
            
            int PollInterval = int.Parse(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("JobStatusPollingTimeInterval"), CultureInfo.InvariantCulture);
            // Outer loop: wait, check cancellation, poll, and repeat until the response code
            // equals Completed.
            do
            {
                int SleepInterval = 0;

                //Ensure the timeout interval is hit or service occurs before next call
                do
                {
                    //use for settings if needed to speedup/slowdown job polling
                    Thread.Sleep(500);
                    // Sleeps in 500 ms steps until at least PollInterval has passed. With a 1200
                    // ms setting it sleeps three times (1500 ms), and with 500 or less it still
                    // sleeps once. The short steps let a cancel request be noticed within about
                    // half a second.
                    SleepInterval += 500;

                    if (progressScreen != null && progressScreen.CancelToken.IsCancellationRequested)
                        break;
                } while (SleepInterval < PollInterval);

                //Poll the Job Status
                if ((progressScreen != null && progressScreen.CancelToken.IsCancellationRequested))
                {
                    // Cancellation ends polling without another service call, and the last
                    // response received is returned, which may not be Completed.
                    break;
                }
                else
                {
                    // The serialized JobRequest is sent as the body of this GET.
                    jobServiceResponse = ServiceCall(pollJobURL, "GET", "text/xml", requestXml, headers);

                    if (jobServiceResponse != null)
                    {
                        // A non-OK HTTP status ends polling and returns the previous jobResponse.
                        if (!jobServiceResponse.ResponseCode.Equals((int)System.Net.HttpStatusCode.OK))
                            break;

                        jobResponse = (JobStatusResponse)CommonFunctions.DeserializeObject(jobServiceResponse.Output, typeof(JobStatusResponse));

                        if (jobResponse.Status != null)
                        {                           
                            // A Failed code becomes an exception only when Status is present; a
                            // Completed code ends the outer loop through its condition.
                            if (jobResponse.ResponseCode.Equals((int)JobStatusEnum.Failed))
                            {
                                throw new JobSubmissionServerException();
                            }
                        }
                    }
                }

            } while (!jobResponse.ResponseCode.Equals((int)JobStatusEnum.Completed));
            //Disable Progress bar Cancel button after completion of service call
            if (CancelDisable && progressScreen != null)
            {
                // The Cancel flag is set on the view model from the calling thread, while the
                // progress reset is marshalled to the UI thread with a blocking Invoke.
                progressScreen.IsCancelEnabled = false;
                UIThreadSynchronization.Dispatcher.Invoke(new Action(() => { progressScreen.UpdateProgress(0); }));
            }
            return jobResponse;
        }

        /// <summary>
        ///Cancel Job
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="headers"></param>
        public void CancelJob(string jobId, WebHeaderCollection headers)
        {
            // A null collection is replaced with freshly built headers, so callers may pass the
            // headers they already used for the job, or none.
            if (headers == null)
            {
                headers = RetrieveHeaders();
            }

            // The enum value is formatted into the path by name, so job "42" gives
            // /ERRDService/Job/42/Status/Cancelled, sent as a PUT with an empty body.
            string url = ServiceUrl + string.Format("/ERRDService/Job/{0}/Status/{1}", jobId, JobStatusEnum.Cancelled);

            ServiceCall(url, "PUT", "text/xml", string.Empty, headers);
        }

        /// <summary>
        /// Delete Job
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="headers"></param>
        public void DeleteJob(string jobId, WebHeaderCollection headers)
        {
            if (headers == null)
            {
                headers = RetrieveHeaders();
            }

            // Sent as a DELETE with an empty body; the job clients issue it right after fetching a
            // result.
            string url = ServiceUrl + string.Format(CultureInfo.InvariantCulture, "/ERRDService/Job/{0}", jobId);

            ServiceCall(url, "DELETE", "text/xml", string.Empty, headers);
        }

        #endregion

        #region Special Calls
        /// <summary>
        /// Retrieves the authentication tokens
        /// </summary>
        /// <returns>Web header collection containing the tokens</returns>
        protected static WebHeaderCollection RetrieveHeaders()
        {
            // The remember-me cookie is read from the cookie container for the configured
            // CookieDomainUrl and used to look up the stored tokens.
            string remembermeCookie = CommonFunctions.GetRememberCookie(CookieHelper.GetUriCookieContainer(new Uri(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("CookieDomainUrl"))));
            string[] tokens = CommonFunctions.GetTokens(remembermeCookie);
                      
            // GetTokens must return at least five entries: indexes 0 to 4 fill the five request
            // headers in order, and a shorter array throws IndexOutOfRangeException.
            WebHeaderCollection oHeaders = new WebHeaderCollection() { CommonFunctions.RequestHeader("X-LN-Request", tokens[0]), CommonFunctions.RequestHeader("X-LN-Application", tokens[1]), CommonFunctions.RequestHeader("X-LN-Session", tokens[2]), CommonFunctions.RequestHeader("RememberMe", tokens[3]), CommonFunctions.RequestHeader("LmoVersion", tokens[4]) };

            return oHeaders;
        }
        #endregion
    }
}
