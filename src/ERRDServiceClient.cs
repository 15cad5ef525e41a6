using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.ServiceModel.Web;
using System.Threading;
using System.Xml.Serialization;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.Common;
using Telbeno.Zalsatia.Helper;
using Telbeno.Zalsatia.Logger;

namespace Telbeno.Zalsatia.ClientProxy
{
    /// <summary>
    /// Client for the remote citation service. Every call builds its URL from ServiceUrl, sends
    /// headers from RetrieveHeaders and posts XML bodies as text/xml.
    /// </summary>
    public class ERRDServiceClient : BaseServiceClient
    {
        #region Service Methods

        /// <summary>
        /// Calls the POST GetCitationdata and retrieves citation data for the specified docuemnt.
        /// </summary>
        /// <param name="citationRequest">Citation Request</param>
        /// <returns>Citation data</returns>
        public string GetCitationData(CitationRequest citationRequest)
        {
            using (new FunctionTimer(3, "GetCitationData", @"C:\Main\Source\LN.LMO.LA.Client\Telbeno.Lmo.ClientProxy\ERRDServiceClient.cs"))
            {
                var serviceCall = ServiceUrl + @"/ERRDService/GetCitation";
                var inputData = string.Empty;

                // A null request is still posted, with an empty body. Only a non-null request gets
                // instrumentation data attached and is serialized.
                if (citationRequest != null)
                {
                    citationRequest.Instrumentationdata = InstrumentationHelper.PrepareInstrumentationDataRequest();
                    // The client tag is set after PrepareInstrumentationDataRequest so that it is
                    // part of the data that gets serialized.
                    citationRequest.Instrumentationdata.ClientUsed = "VSTO Client";
                    inputData = CommonFunctions.XmlSerialize(typeof (CitationRequest), citationRequest);
                }

                try
                {
                    WebHeaderCollection headers = RetrieveHeaders();
                    var response = ServiceCall(serviceCall, "POST", "text/xml", inputData, headers);

                    return response.Output;
                }
                catch (WebFaultException ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Calls the POST GetShepardsSignalList and retrieves Shepards Signal data for the specified docuemnt.
        /// </summary>
        /// <param name="citationRequest">Citation Request</param>
        /// <returns>Shepards Signal data</returns>
        public string GetShepardsSignalList(CitationRequest citationRequest)
        {
            using (new FunctionTimer(3, "GetShepardsSignalList", @"C:\Main\Source\LN.LMO.LA.Client\Telbeno.Lmo.ClientProxy\ERRDServiceClient.cs"))
            {
                var serviceCall = ServiceUrl + @"/ERRDService/GetShepardsSignalList";
                var inputData = string.Empty;

                // Same request shape as GetCitationData; only the endpoint differs.
                if (citationRequest != null)
                {
                    citationRequest.Instrumentationdata = InstrumentationHelper.PrepareInstrumentationDataRequest();
                    citationRequest.Instrumentationdata.ClientUsed = "VSTO Client";
                    inputData = CommonFunctions.XmlSerialize(typeof(CitationRequest), citationRequest);
                }

                try
                {
                    WebHeaderCollection headers = RetrieveHeaders();
                    var response = ServiceCall(serviceCall, "POST", "text/xml", inputData, headers);

                    return response.Output;
                }
                catch (WebFaultException ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Calls the POST Process method and extracts the LNITerms from the document passed to
        /// it.
        /// </summary>
        /// <param name="background">The background request.</param>
        /// <returns>List of LNITerms (Passed to UI in xml string)</returns>
        public string GetCitations(BackgroundRequest background)
        {
            try
            {
                var serviceCall = ServiceUrl + @"/ERRDService/Background/Citation";
                var inputData = string.Empty;

                if (background != null)
                {
                    background.Instrumentationdata = InstrumentationHelper.PrepareInstrumentationDataRequest();
                    background.Instrumentationdata.ClientUsed = "VSTO Client";
                    inputData = CommonFunctions.XmlSerialize(typeof (BackgroundRequest), background);
                }

                WebHeaderCollection headers = RetrieveHeaders();
                ServiceResponse response = ServiceCall(serviceCall, "POST", "text/xml", inputData, headers);

                // A null response is passed back to the caller as null, not as an empty string.
                if (response != null)
                    return response.Output;

                return null;
            }
            catch (WebFaultException ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Retrieves the full document for the specified item content.
        /// </summary>
        /// <param name="documentRequest"></param>
        /// <returns>The full document for the specified item content.</returns>
        public string GetCSRFullDocument(DocumentRequest documentRequest)
        {
            try
            {
                // The format string has no placeholder, so LniTerm is read but never appears in
                // the URL.
                string serviceCall = string.Format(ServiceUrl + @"/ERRDService/Process/RetrieveFullDocument",
                                                    documentRequest != null ? documentRequest.LniTerm : null);
                string inputData = string.Empty;

                if (documentRequest != null)
                    inputData = CommonFunctions.DataContractSerialize(typeof (DocumentRequest), documentRequest);

                WebHeaderCollection headers = RetrieveHeaders();
                ServiceResponse response = ServiceCall(serviceCall, "POST", "text/xml", inputData, headers);

                // Only a 200 response is deserialized. Any other code, or no response at all,
                // returns the fixed message text rather than document content.
                if (response != null && response.ResponseCode == (int)HttpStatusCode.OK)
                {
                    if (response.ResponseCode == (int)HttpStatusCode.OK)
                    {
                        var document = (DocumentResponse)CommonFunctions.DeserializeObject(response.Output,
                                                                                            typeof (DocumentResponse));

                        return document.FullDocContent;
                    }
                    return @"Response Code:" + response.ResponseCode;
                }

                return "Unable to retrieve document.";
            }
            catch (WebFaultException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Calls the GET citationContext method which takes a documentId and returns an Atom
        /// document with citation context entries.
        /// </summary>
        /// <param name="documentId">The docs vault id for the original document</param>
        /// <returns>List of LNITerms (Passed to UI in xml string)</returns>
        public string GetCitationContext(string documentId)
        {
            var serviceCall = string.Format("/ERRDService/citationcontext?documentid={0}", documentId);
            serviceCall = ServiceUrl + serviceCall;
            WebHeaderCollection headers = RetrieveHeaders();
            // The GET output is itself an XML-serialized ServiceResponse, so it is deserialized a
            // second time to reach the inner Output.
            string responseText = ServiceCall(serviceCall, "GET", "text/xml", string.Empty, headers).Output;

            /* call the Deserialization method here and return the deserialized output
             * from the service call*/

            var response = (ServiceResponse)CommonFunctions.DeserializeObject(responseText, typeof(ServiceResponse));
            return response.Output;
        }




        /// <summary>
        /// Retrieves the analyze results for a specified item content
        /// </summary>
        /// <param name="background">The data for the background request</param>
        /// <param name="worker">BackgroundWorker to ping if cancellation is requested</param>
        /// <returns>The full document for theh specified item content</returns>
        public string GetAnalyzeJobData(BackgroundRequest background, CancellationToken cancelToken,
                                                BackgroundWorker worker)
        {
            try
            {
                // Checked before the POST, so a cancelled token starts no server job. After this
                // point only the worker's CancellationPending is consulted.
                if (cancelToken.IsCancellationRequested)
                {
                    return null;
                }

                // Instrumentationdata must already be set by the caller. Unlike the other calls,
                // this method does not prepare it.
                background.Instrumentationdata.ClientUsed = "VSTO Client";
                string backgroundRequest = CommonFunctions.XmlSerialize(typeof(BackgroundRequest), background);

                string serviceCall = ServiceUrl + @"/ERRDService/Process/Background";

                WebHeaderCollection headers = RetrieveHeaders();
                if (worker != null)
                {
                    //send a progress message to the UI asking it to display the processing
                    //screen for this particular Window.
                    worker.ReportProgress(0, "ProcessingDoc");
                }
                ServiceResponse response = ServiceCall(serviceCall, "POST", "text/xml",
                                                        backgroundRequest, headers);
                if (response != null)
                {
                    if (response.ResponseCode.Equals((int)HttpStatusCode.BadRequest))
                    {
                        return string.Empty;
                    }
                    var jobResponse = (JobResponse)CommonFunctions.DeserializeObject(response.Output, typeof(JobResponse));
                    // Blocks until the job is completed or failed, or until cancellation is
                    // requested on the worker.
                    JobStatusResponse jobStatusResponse = GetJobStatus(jobResponse.JobId, worker);

                    if (jobStatusResponse != null)
                    {
                        //Check if cancellation was requested
                        if (worker != null && worker.CancellationPending)
                        {
                            //send call to cancel the job
                            CancelErrdJob(jobResponse.JobId);
                            return null;
                        }

                        // A failed or cancelled job returns an empty string. Such jobs are not
                        // deleted here.
                        if (jobStatusResponse.ResponseCode.Equals((int)JobStatusEnum.Failed) || jobStatusResponse.ResponseCode.Equals((int)JobStatusEnum.Cancelled))
                        {
                            return string.Empty;
                        }

                        string serviceRequest = ServiceUrl + string.Format(CultureInfo.InvariantCulture,
                                                                                   "/ERRDService/Background/{0}",
                                                                                   jobResponse.JobId);
                        // The serialized request is passed as the body of this GET as well.
                        ServiceResponse resp = ServiceCall(serviceRequest, "GET", "text/xml",
                                                            backgroundRequest, headers);

                        // Deleted only after the result has been read, so the output is never
                        // fetched from a job that is already gone.
                        DeleteErrdJob(jobResponse.JobId, headers);

                        return resp.Output;
                    }
                }
                return null;
            }
            catch (WebFaultException)
            {
                throw;
            }
        }

        #endregion

        #region Async Service Task Method

        /// <summary>
        /// Calls the GET Job Information method until the job has returned a status code indicating it is done, failed, or cancelled
        /// </summary>
        /// <param name="JobId">String</param>
        /// <returns>ServiceResponse as String</returns>
        protected JobStatusResponse GetJobStatus(string JobId, BackgroundWorker worker)
        {
            try
            {
                if (JobId == null)
                {
                    throw new ArgumentNullException("JobId");
                }
                string serviceCall = ServiceUrl + @"/ERRDService/Job/{0}/Status";
                serviceCall = string.Format(serviceCall, JobId);

                var jobRequest = new JobRequest();
                jobRequest.JobId = JobId;
                WebHeaderCollection headers = RetrieveHeaders();
                string inputData = CommonFunctions.XmlSerialize(typeof(JobRequest), jobRequest);
                var jobStatusResponse = new JobStatusResponse();
                ServiceResponse response = null;
                // A missing or non-numeric config value throws FormatException or
                // ArgumentNullException here. These are not caught by the WebFaultException
                // handler.
                int interval = int.Parse(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("JobStatusPollingTimeInterval"), CultureInfo.InvariantCulture);
                do
                {
                    if (worker != null && worker.CancellationPending)
                    {
                        CancelErrdJob(JobId);
                        break;
                    }

                    // On the first pass this is a fresh object with no Status yet, so the Failed
                    // and Cancelled check only applies to a response that has been deserialized.
                    if (jobStatusResponse.Status != null)
                    {
                        if (jobStatusResponse.ResponseCode.Equals((int)JobStatusEnum.Failed) || jobStatusResponse.ResponseCode.Equals((int)JobStatusEnum.Cancelled))
                        {
                            break;
                        }
                    }

                    Thread.Sleep(interval);
                    response = ServiceCall(serviceCall, "GET", "text/xml", inputData, headers);
                    // A null response keeps the previous status. The loop then polls again rather
                    // than ending.
                    if (response != null)
                    {
                        jobStatusResponse = (JobStatusResponse)CommonFunctions.DeserializeObject(
                                        response.Output, typeof(JobStatusResponse));
                    }
                } while (!jobStatusResponse.ResponseCode.Equals((int)JobStatusEnum.Completed));

                if (worker != null)
                {
                    // Progress 0 with no state object signals that polling has ended, whatever the
                    // outcome.
                    worker.ReportProgress(0);
                }

                return jobStatusResponse;
            }
            catch (WebFaultException)
            {
                throw;
            }
        }

        /// <summary>
        /// Asks the service to move the job to the Cancelled status. The status segment is the enum
        /// name as text.
        /// </summary>
        public void CancelErrdJob(string jobId)
        {
            try
            {
                string fmt = ServiceUrl + @"/ERRDService/Job/{0}/Status/{1}";
                string errdStatusCancelled = JobStatusEnum.Cancelled.ToString();
                string serviceCall = string.Format(fmt, jobId, errdStatusCancelled);

                WebHeaderCollection headers = RetrieveHeaders();
                ServiceCall(serviceCall, "PUT", "text/xml", string.Empty, headers);
            }
            catch (WebFaultException)
            {
                throw;
            }
        }

        /// <summary>
        /// Headers can be reused from the caller. Null means fresh headers are fetched.
        /// </summary>
        public void DeleteErrdJob(string jobId, WebHeaderCollection headers)
        {
            if (headers == null)
                headers = RetrieveHeaders();

            string serviceCall = ServiceUrl + string.Format(CultureInfo.InvariantCulture, @"/ERRDService/Job/{0}", jobId);
            ServiceCall(serviceCall, "DELETE", "text/xml", string.Empty, headers);
        }

        #endregion
    }
}
