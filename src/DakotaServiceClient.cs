/*
 * Sends documents to remote services and returns either the processed document or the citations
 * and entities found in it. Each public method serializes its input, sets
 * PerformanceTimer.ServiceStart, runs the HTTP work in a task, and waits for that task with
 * WaitWithPumping. The two citation methods share one job protocol. A POST returns a JobResponse
 * with a JobId, and PollJob is called with that id. Unless the status is empty, the submission
 * limit is exceeded or cancellation is requested, the results are fetched with a GET and the job
 * is deleted. Authentication and job-submission exceptions raised inside the task are unwrapped
 * from the AggregateException and rethrown to the caller, and FindEntitiesAndCitations also stores
 * its raw entity data in the static CitationsAndEntites.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using LN.LMO.Shared.Contracts.Data;
using System.Linq;
using Telbeno.Zalsatia.Common;
using Telbeno.Zalsatia.Dialogs;
using Dakota.AbstractDocLibrary;
using System.Windows.Forms;
using Telbeno.Zalsatia.Logger;
using Telbeno.Zalsatia.Helper;
using Telbeno.Zalsatia.Helper.ViewModels;
using Telbeno.Zalsatia.ExceptionHandler;

namespace Telbeno.Zalsatia.ClientProxy
{
    /// <summary>
    /// This class calls the services that process documents and find citations and entities
    /// </summary>
    public class DakotaServiceClient : BaseServiceClient
    {
        /// <summary>
        /// Static, so one value is shared by every instance and every call.
        /// FindEntitiesAndCitations clears it to empty when it starts and sets it to the response's
        /// LsaData only after a successful, uncancelled fetch, so after any early return it stays
        /// empty.
        /// </summary>
        private static string _citationsAndEntities;

        /// <summary>
        /// CitationsAndEntites
        /// </summary>
        public static string CitationsAndEntites
        {
            get { return _citationsAndEntities; }
            set { _citationsAndEntities = value; }
        }

        /// <summary>
        /// ExecuteProcessDoc
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public string ExecuteProcessDoc(String xmlDoc)
        {
            // Stays empty when the service answers with a status other than OK. The method returns
            // null instead when a non-aggregate exception is caught below.
            string responseXml = string.Empty;
            
            try
            {
                // The service call runs on a pool thread. An exception in the body does not escape
                // here; it faults the task and is rethrown, wrapped in an AggregateException, when
                // Result is read.
                Task<string> processDocTask = Task.Factory.StartNew(() =>
                {
                    var request = CommonFunctions.DataContractSerialize(typeof(string), xmlDoc);

                    string url = ServiceUrl + "/DakotaService/ProcessDoc";
                    WebHeaderCollection headers = RetrieveHeaders();
                    // ServiceStart and ServiceEnd bracket only the HTTP call, not the
                    // serialization before it or the parsing after it.
                    PerformanceTimer.ServiceStart = DateTime.Now;
                    ServiceResponse responses = ServiceCall(url, "POST", "text/xml", request, headers);
                    PerformanceTimer.ServiceEnd = DateTime.Now;
                    if (responses.ResponseCode == (int)HttpStatusCode.OK)
                    {
                        // The reply is a serialized string element: the text between the first '>'
                        // and the closing "</string>" tag is taken, then entity-decoded. For
                        // example "<string ...>&lt;a/&gt;</string>" yields "<a/>".
                        int startPos = responses.Output.IndexOf('>');
                        // If the reply has no "</string>" tag, endPos is -1 and the length passed
                        // to Substring is negative whatever startPos is, so Substring throws. That
                        // faults the task and ends in the AggregateException handler.
                        int endPos = responses.Output.IndexOf("</string>");
                        responseXml = responses.Output.Substring(startPos + 1, endPos - startPos - 1);
                        responseXml = System.Net.WebUtility.HtmlDecode(responseXml);
                        
                    }
                    return responseXml;
                });
                
                // IsCompleted is true for a faulted or cancelled task as well as a finished one,
                // so reading Result here is also where exceptions from the task body surface.
                CommonFunctions.WaitWithPumping(processDocTask);
                if (processDocTask.IsCompleted)
                {
                    responseXml = processDocTask.Result;
                }
            }
            catch (AggregateException ex)
            {
                // Handle calls the lambda once per inner exception. An authentication exception is
                // replaced by a new TelbenoAuthenticationException, and a
                // JobSubmissionServerException is rethrown as is; both leave Handle at once. Any
                // other exception returns false, so Handle throws a new AggregateException holding
                // it. That exception leaves the method, because a throw inside a catch clause is
                // not caught by the sibling clauses below.
                ex.Handle((exc) =>
                {
                    if (exc is TelbenoAuthenticationException)
                    {
                        throw new TelbenoAuthenticationException();
                    }
                    if (exc is JobSubmissionServerException)
                    {
                        throw exc;
                    }
                    return false;
                });
            }
            catch (WebException webException)
            {
                // Reached only for exceptions thrown outside the task body, since those thrown
                // inside arrive as AggregateException. The caller gets null here, not the empty
                // string of a non-OK reply.
                AddInTrace.WriteException(webException);
                return null;
            }
            catch (Exception en)
            {
                AddInTrace.WriteException(en);
                return null;
            }
            return responseXml;
        }

        /// <summary>
        /// This function returns the list of citations passed from the docTool server when 
        /// documentCitation is hit.  
        /// </summary>
        /// <param name="pDoc"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public List<DocToolsCite> ProcessCitations(AbstractDoc pDoc, string operation, ProgressFormViewModel progressViewModel)
        {
            CancellationToken cancelToken;
            List<DocToolsCite> dtCiteList = new List<DocToolsCite>();
            WebHeaderCollection headers = RetrieveHeaders();
            // With the CCF signal preference on, an operation equal to "onetouchccf" in any case
            // gets "_Signal" appended. For example, "OneTouchCcf" becomes "OneTouchCcf_Signal",
            // which changes the URL path. A null operation throws NullReferenceException, either
            // here or inside the task.
            if (Telbeno.Zalsatia.Helper.Preferences.Current.IsCcfShepSignal && operation.ToLowerInvariant().Equals("onetouchccf"))
            {
                operation += "_Signal";
            }
            // The document is serialized once. It is sent as the POST body and passed again with
            // the GET that fetches the results.
            string requestXml = CommonFunctions.DataContractSerialize(typeof(AbstractDoc), pDoc);
            string url = string.Format(ServiceUrl + "/ERRDService/Process/DocumentCitations/{0}", operation);
            if (progressViewModel != null)
                progressViewModel.UpdateProgress(0, "ProcessingDoc");
            // Processes pending Windows Forms messages so the progress update can be painted
            // before the method blocks on the task.
            System.Windows.Forms.Application.DoEvents();
            // ServiceStart is set on the calling thread. ServiceEnd is set by each early return
            // inside the task and again at the normal end of the method.
            PerformanceTimer.ServiceStart = DateTime.Now;
            try
            {
                // The same token is passed to StartNew and checked after polling. With no view
                // model it is default(CancellationToken), which never reports cancellation. A
                // token that is already cancelled before the task starts yields a cancelled task
                // whose Result throws an AggregateException.
                cancelToken = progressViewModel != null ? progressViewModel.CancelToken : default(CancellationToken);
                Task<List<DocToolsCite>> PostDocToolTask = Task.Factory.StartNew(() =>
                {
                    var responses = ServiceCall(url, "POST", "text/xml", requestXml, headers);
                    // A null response falls through to the final return with the empty list.
                    if (responses != null)
                    {
                        // Any status other than OK ends the call with an empty list, without
                        // polling.
                        if (!responses.ResponseCode.Equals((int)HttpStatusCode.OK))
                        {
                            PerformanceTimer.ServiceEnd = DateTime.Now;
                            return dtCiteList;
                        }
                        JobResponse jobResponse = (JobResponse)CommonFunctions.DeserializeObject(responses.Output, typeof(JobResponse));
                        // Computed after the "_Signal" suffix may have been added. Only
                        // "onetouchcq" in any case gives false, so "onetouchccf_signal" still
                        // gives true.
                        bool isCcf = !operation.ToLowerInvariant().Equals("onetouchcq");
                        var status = this.PollJob(jobResponse.JobId, isCcf, progressViewModel);
                        // A null status, an empty Status, a JobSubmitLimitExceeded response code
                        // and a pending cancellation each end with an empty list. Only the
                        // cancellation path also calls CancelJob.
                        if (status != null)
                        {
                            if (string.IsNullOrEmpty(status.Status))
                            {
                                PerformanceTimer.ServiceEnd = DateTime.Now;
                                return dtCiteList;
                            }
                            if (status.ResponseCode.Equals(ClientResponse.JobSubmitLimitExceeded))
                            {
                                PerformanceTimer.ServiceEnd = DateTime.Now;
                                return dtCiteList;
                            }
                            if (cancelToken.IsCancellationRequested)
                            {
                                CancelJob(jobResponse.JobId, headers);
                                PerformanceTimer.ServiceEnd = DateTime.Now;
                                return dtCiteList;
                            }
                            string urlJobRes = ServiceUrl + String.Format(CultureInfo.InvariantCulture, "/ERRDService/DocumentCitations/{0}", jobResponse.JobId);

                            var urlResponse = ServiceCall(urlJobRes, "GET", "text/xml", requestXml, headers);
                            // DeleteJob runs right after the fetch, whatever status code the fetch
                            // returned, so the job is deleted even when its results do not arrive.
                            DeleteJob(jobResponse.JobId, headers);
                            if (urlResponse.ResponseCode == (int)HttpStatusCode.OK)
                            { 
                                // A cancellation that arrives during the fetch discards the
                                // results. The job has already been deleted, so CancelJob is not
                                // called.
                                if (!cancelToken.IsCancellationRequested)
                                {
                                    // The reply is unwrapped and entity-decoded as in
                                    // ExecuteProcessDoc. The remaining text is a data-contract
                                    // serialized List<DocToolsCite>.
                                    int startPos = urlResponse.Output.IndexOf('>');
                                    int endPos = urlResponse.Output.IndexOf("</string>");
                                    urlResponse.Output = urlResponse.Output.Substring(startPos + 1, endPos - startPos - 1);
                                    urlResponse.Output = System.Net.WebUtility.HtmlDecode(urlResponse.Output);

                                    dtCiteList = (List<DocToolsCite>)CommonFunctions.DataContractDeserializeObject(urlResponse.Output, typeof(List<DocToolsCite>));
                                }
                            }

                            return dtCiteList;
                        }
                    }
                    return dtCiteList;
                }, cancelToken);

                
                CommonFunctions.WaitWithPumping(PostDocToolTask);
                if (PostDocToolTask.IsCompleted)
                {
                    dtCiteList = PostDocToolTask.Result;
                }
            }
            catch (JobSubmissionServerException jEx)
            {
                // These two catch clauses see only exceptions thrown directly in the try block.
                // The same types thrown inside the task arrive wrapped, and the AggregateException
                // handler below unwraps them.
                throw jEx;
            }
            catch (TelbenoAuthenticationException)
            {
                // A fresh TelbenoAuthenticationException is thrown, not the caught instance.
                throw new TelbenoAuthenticationException();
            }
            catch (AggregateException ex)
            {
                // Unwraps exceptions as in ExecuteProcessDoc. Nothing here is logged or turned
                // into null, so every failure reaches the caller.
                ex.Handle((exc) =>
                {
                    if (exc is TelbenoAuthenticationException)
                    {
                        throw new TelbenoAuthenticationException();
                    }
                    if (exc is JobSubmissionServerException)
                    {
                        throw exc;
                    }
                    return false;
                });
            }
            catch (Exception) { throw; }

            // Reached only when no exception left the try block. An early return inside the task
            // has already set ServiceEnd, and it is set again here.
            PerformanceTimer.ServiceEnd = DateTime.Now;
            return dtCiteList;
        }

        /// <summary>
        /// This Method will initiate the call to ErrdServices to get Citations, Entities
        /// Creates the request object and passes these objects as a response back to the UI
        /// to be shown on the DocTools Pane.
        /// </summary>
        /// <param name="url">The url to be used for posting the document.</param>
        /// <param name="request">The Document related details in form of a object.</param>
        /// <param name="progressScreen">Instance of the Progress Screen to update the proress.</param>
        /// <returns></returns>
        public List<DocToolsCite> FindEntitiesAndCitations(string url, ErrdDtRequest request, ProgressFormViewModel progressScreen, CancellationToken cancelToken = default(CancellationToken))
        {

            List<DocToolsCite> dtCiteList = new List<DocToolsCite>();
            // Cleared before any request, so entity data left by an earlier call is dropped as
            // soon as this call starts.
            _citationsAndEntities = string.Empty;
            // The application id depends on the text of the current thread's stack trace. A frame
            // containing "OutlookRibbon" gives "2"; any other caller gets "1".
            if (!Environment.StackTrace.Contains("OutlookRibbon"))
            {
                request.AppId = "1";
            }
            else
            {
                request.AppId = "2";
            }

            // Instrumentation data is attached before serialization, so it goes out in the POST
            // body.
            request.Instrumentationdata = InstrumentationHelper.PrepareInstrumentationDataRequest();

            //Set the Client value as 'VSTO Client' for VSTO Word and VSTO Outlook.
            request.Instrumentationdata.ClientUsed = "VSTO Client";
            string requestXml = CommonFunctions.DataContractSerialize(typeof(ErrdDtRequest), request);
            WebHeaderCollection headers = RetrieveHeaders();
            PerformanceTimer.ServiceStart = DateTime.Now;

            if (progressScreen != null)
            {
                progressScreen.UpdateProgress(0, "ProcessingDoc");
                // Enables cancelling on the progress screen. The token checked inside the task is
                // still the cancelToken argument, not one taken from progressScreen.
                progressScreen.IsCancelEnabled = true;
                System.Windows.Forms.Application.DoEvents();
            }

            try
            {
                // The POST goes to the url the caller supplies, while the results address is built
                // from ServiceUrl and the JobId.
                var findEntitiesCitationsTask =
                    Task.Factory.StartNew(() =>
                    {
                        var response = ServiceCall(url, "POST", "text/xml", requestXml, headers);
                        if (response != null)
                        {
                            if (!response.ResponseCode.Equals((int)HttpStatusCode.OK))
                            {
                                PerformanceTimer.ServiceEnd = System.DateTime.Now;
                                return dtCiteList;
                            }

                            JobResponse jobResponse = (JobResponse)CommonFunctions.DeserializeObject(response.Output, typeof(JobResponse));
                            // isCcf is always true here, unlike ProcessCitations, where
                            // "onetouchcq" turns it off. A null status falls through and returns
                            // the empty list.
                            var status = PollJob(jobResponse.JobId, true, progressScreen);
                            if (status != null)
                            {
                                // An empty Status, a JobSubmitLimitExceeded response code and a
                                // pending cancellation each end with an empty list, and only
                                // cancellation also calls CancelJob.
                                if (string.IsNullOrEmpty(status.Status))
                                {
                                    PerformanceTimer.ServiceEnd = System.DateTime.Now;
                                    return dtCiteList;
                                }
                                if (status.ResponseCode.Equals(ClientResponse.JobSubmitLimitExceeded))
                                {
                                    PerformanceTimer.ServiceEnd = System.DateTime.Now;
                                    return dtCiteList;
                                }
                                if (cancelToken.IsCancellationRequested)
                                {
                                    CancelJob(jobResponse.JobId, headers);
                                    PerformanceTimer.ServiceEnd = System.DateTime.Now;
                                    return dtCiteList;
                                }

                                string urlJobRes = ServiceUrl + String.Format(CultureInfo.InvariantCulture, "/ERRDService/Entities/{0}", jobResponse.JobId);
                                var urlResponse = ServiceCall(urlJobRes, "GET", "text/xml", requestXml, headers);
                                // As in ProcessCitations, the job is deleted whatever the fetch
                                // returned.
                                DeleteJob(jobResponse.JobId, headers);
                                // Unlike ProcessCitations, the reply is not unwrapped from a
                                // string element. It deserializes directly into ErrdDtResponse.
                                if (urlResponse.ResponseCode == (int)HttpStatusCode.OK && !cancelToken.IsCancellationRequested)
                                {
                                    // Two payloads come back. LsaData is kept as raw text in the
                                    // static field, and DtCite is itself a data-contract
                                    // serialized citation list that needs a second
                                    // deserialization.
                                    ErrdDtResponse res = (ErrdDtResponse)CommonFunctions.DeserializeObject(urlResponse.Output, typeof(ErrdDtResponse));
                                    _citationsAndEntities = res.LsaData;
                                    dtCiteList = (List<DocToolsCite>)CommonFunctions.DataContractDeserializeObject(res.DtCite, typeof(List<DocToolsCite>));

                                }
                                return dtCiteList;
                            }
                        }

                        return dtCiteList;
                    }, cancelToken);

                // Exceptions from the task surface here as AggregateException when Result is read.
                CommonFunctions.WaitWithPumping(findEntitiesCitationsTask);
                if (findEntitiesCitationsTask.IsCompleted)
                {
                    dtCiteList = findEntitiesCitationsTask.Result;
                }
            }
            catch (AggregateException ex)
            {
                // Unwraps exceptions as in ExecuteProcessDoc. There is no separate catch for the
                // two exception types thrown outside the task, so those pass unchanged through the
                // rethrowing catch below.
                ex.Handle((exc) =>
                {
                    if (exc is TelbenoAuthenticationException)
                    {
                        throw new TelbenoAuthenticationException();
                    }
                    if (exc is JobSubmissionServerException)
                    {
                        throw exc;
                    }
                    return false;
                });


            }
            catch (Exception) { throw; }

            // Set again even when an early return inside the task has already set it.
            PerformanceTimer.ServiceEnd = DateTime.Now;
            return dtCiteList;
        }

    }
}
