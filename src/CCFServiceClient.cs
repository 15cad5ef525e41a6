/*
 * Runs the CCF citation job on the server and returns the resulting citations. Both methods post
 * the request XML to start a job and then poll it through PollJob. They stop early with an empty
 * list on a missing status, a failed job or cancellation. Otherwise they fetch the result, delete
 * the job and unwrap the returned XML string into a list of DocToolsCite. They differ mainly in
 * the start endpoint and in where PerformanceTimer is stamped.
 */
using System;
using System.Collections.Generic;
using Telbeno.Zalsatia.Logger;
using System.ServiceModel;

using System.Globalization;
using LN.LMO.Shared.Contracts;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.ExceptionHandler;
using Telbeno.Zalsatia.Common;
using Dakota.AbstractDocLibrary;
using Telbeno.Zalsatia.Helper;
using LN.Shared.ServiceAgent;
using System.Net;
using System.Threading;

namespace Telbeno.Zalsatia.ClientProxy
{
    public class CCFServiceClient : BaseServiceClient
    {
        /// <summary>
        /// Returns an empty list, not null, on each early exit. The caller's cancelToken, separate
        /// from the view model's own token, decides whether the finished job is read or cancelled.
        /// </summary>
        public List<DocToolsCite> CallServer(string requestXml, Helper.ViewModels.ProgressFormViewModel progressViewModel, CancellationToken cancelToken)
        {
            string processCCFURL = string.Format(ServiceUrl + "/ERRDService/Process/CCF");
            List<DocToolsCite> docToolsCiteList = new List<DocToolsCite>();
            WebHeaderCollection headers = RetrieveHeaders();
            // These headers are reused below for the cancel, fetch and delete calls; PollJob
            // builds its own.
            ServiceResponse serviceResponse = ServiceCall(processCCFURL, "POST", "text/xml", requestXml, headers);

            if (serviceResponse != null)
            {
                if (!serviceResponse.ResponseCode.Equals((int)System.Net.HttpStatusCode.OK))
                {
                    // A non-OK start reply ends the run: ServiceEnd is stamped and no job is
                    // polled.
                    PerformanceTimer.ServiceEnd = DateTime.Now;
                    return docToolsCiteList;
                }

                // The start reply carries the job id that every later call addresses.
                JobResponse jobResponse = (JobResponse)CommonFunctions.DeserializeObject(serviceResponse.Output, typeof(JobResponse));

                // PollJob blocks this thread until the job completes, fails, is cancelled or gets
                // a non-OK reply; passing true disables the progress Cancel button once polling
                // ends.
                JobStatusResponse jobStatusResponse = PollJob(jobResponse.JobId, true, progressViewModel);

                if (jobStatusResponse != null)
                {
                    // An empty Status means polling ended without a usable status, for example
                    // when cancellation or a non-OK reply came before any status arrived.
                    if (String.IsNullOrEmpty(jobStatusResponse.Status))
                    {
                        PerformanceTimer.ServiceEnd = DateTime.Now;
                        return docToolsCiteList;
                    }

                    if (jobStatusResponse.ResponseCode.Equals((int)JobStatusEnum.Failed))
                    {
                        PerformanceTimer.ServiceEnd = DateTime.Now;
                        return docToolsCiteList;
                    }

                    if (cancelToken.IsCancellationRequested)
                    {
                        // The server job is asked to cancel using the same headers, and the empty
                        // list is returned.
                        CancelJob(jobResponse.JobId, headers);
                        PerformanceTimer.ServiceEnd = DateTime.Now;
                        return docToolsCiteList;
                    }

                    string getCCFResultURL = ServiceUrl + String.Format(CultureInfo.InvariantCulture, "/ERRDService/DocumentCitations/{0}", jobResponse.JobId);
                    // The result is fetched with a GET that also carries the request XML as its
                    // body.
                    ServiceResponse ccfResultServiceResponse = ServiceCall(getCCFResultURL, "GET", "text/xml", requestXml, headers);                    

                    // On this path the delete is issued whatever the fetch returned.
                    DeleteJob(jobResponse.JobId, headers);

                    // A cancellation that arrives during the fetch discards the result and returns
                    // the empty list.
                    if (ccfResultServiceResponse.ResponseCode == (int)HttpStatusCode.OK && !cancelToken.IsCancellationRequested)
                    {
                        // The body is XML with a single string element. The text between the first
                        // '>' and "</string>" is taken, then HTML-decoded into the serialized
                        // citation list. For example, "<string ...>&lt;a/&gt;</string>" becomes
                        // "<a/>".
                        int initialIndex = ccfResultServiceResponse.Output.IndexOf('>');
                        int endingIndex = ccfResultServiceResponse.Output.IndexOf("</string>");
                        // A body without "</string>" makes endingIndex -1, so Substring throws
                        // ArgumentOutOfRangeException.
                        ccfResultServiceResponse.Output = ccfResultServiceResponse.Output.Substring(initialIndex + 1, endingIndex - initialIndex - 1);
                        ccfResultServiceResponse.Output = WebUtility.HtmlDecode(ccfResultServiceResponse.Output);
                        docToolsCiteList = (List<DocToolsCite>)CommonFunctions.DataContractDeserializeObject(ccfResultServiceResponse.Output, typeof(List<DocToolsCite>));
                    }
                    return docToolsCiteList;
                }
            }
            return docToolsCiteList;
        }

        /// <summary>
        /// Same flow as CallServer against the ParentTree start endpoint. This method also records
        /// ServiceStart before the first request and ServiceEnd when the start reply is null.
        /// </summary>
        public List<DocToolsCite> CallGetParentTreeCites(string requestXml, Helper.ViewModels.ProgressFormViewModel progressViewModel, CancellationToken cancelToken)
        {
            string processCCFURL = ServiceUrl + "/ERRDService/Process/CCF/ParentTree";
            List<DocToolsCite> docToolsCiteList = new List<DocToolsCite>();
            WebHeaderCollection headers = RetrieveHeaders();
            PerformanceTimer.ServiceStart = DateTime.Now;
            ServiceResponse serviceResponse = ServiceCall(processCCFURL, "POST", "text/xml", requestXml, headers);

            if (serviceResponse != null)
            {
                if (!serviceResponse.ResponseCode.Equals((int)System.Net.HttpStatusCode.OK))
                {
                    PerformanceTimer.ServiceEnd = DateTime.Now;
                    return docToolsCiteList;
                }

                JobResponse jobResponse = (JobResponse)CommonFunctions.DeserializeObject(serviceResponse.Output, typeof(JobResponse));

                JobStatusResponse jobStatusResponse = PollJob(jobResponse.JobId, true, progressViewModel);

                if (jobStatusResponse != null)
                {
                    if (String.IsNullOrEmpty(jobStatusResponse.Status))
                    {
                        PerformanceTimer.ServiceEnd = DateTime.Now;
                        return docToolsCiteList;
                    }

                    if (jobStatusResponse.ResponseCode.Equals((int)JobStatusEnum.Failed))
                    {
                        PerformanceTimer.ServiceEnd = DateTime.Now;
                        return docToolsCiteList;
                    }

                    if (cancelToken.IsCancellationRequested)
                    {
                        CancelJob(jobResponse.JobId, headers);
                        PerformanceTimer.ServiceEnd = DateTime.Now;
                        return docToolsCiteList;
                    }

                    string getCCFResultURL = ServiceUrl + String.Format(CultureInfo.InvariantCulture, "/ERRDService/DocumentCitations/{0}", jobResponse.JobId);
                    ServiceResponse ccfResultServiceResponse = ServiceCall(getCCFResultURL, "GET", "text/xml", requestXml, headers);

                    DeleteJob(jobResponse.JobId, headers);

                    if (ccfResultServiceResponse.ResponseCode == (int)HttpStatusCode.OK && !cancelToken.IsCancellationRequested)
                    {
                        // Unwraps and decodes the string element in the same way as CallServer
                        // before deserializing.
                        int initialIndex = ccfResultServiceResponse.Output.IndexOf('>');
                        int endingIndex = ccfResultServiceResponse.Output.IndexOf("</string>");
                        ccfResultServiceResponse.Output = ccfResultServiceResponse.Output.Substring(initialIndex + 1, endingIndex - initialIndex - 1);
                        ccfResultServiceResponse.Output = WebUtility.HtmlDecode(ccfResultServiceResponse.Output);
                        docToolsCiteList = (List<DocToolsCite>)CommonFunctions.DataContractDeserializeObject(ccfResultServiceResponse.Output, typeof(List<DocToolsCite>));
                    }

                    return docToolsCiteList;
                }
            }

            // Reached only when the start reply was null; the empty list is returned after
            // ServiceEnd is stamped.
            PerformanceTimer.ServiceEnd = DateTime.Now;

            return docToolsCiteList;
        }
    }
}
