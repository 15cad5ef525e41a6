/*
 * Runs one processing job against the server in four steps: it posts the request XML to the
 * process endpoint, reads the job id from the reply, polls that job with the progress screen
 * attached, then fetches the result by job id and deletes the job. Only when every step succeeds
 * is the returned string the LsaData of the fetched ErrdDtResponse; every other path returns an
 * empty string. The cancel token is checked only after polling and again after the fetch.
 * PerformanceTimer gets a start stamp before submission and end stamps on several exit paths.
 */
using System;
using System.Globalization;
using System.Net;

namespace Telbeno.Zalsatia.ClientProxy
{
    using Telbeno.Zalsatia.Common;
    using Telbeno.Zalsatia.Helper.ViewModels;
    using Telbeno.Zalsatia.Logger;
    using LN.LMO.Shared.Contracts.Data;

    using System.Threading;

    /// <summary>
    /// TOAServiceClient class submits processing jobs to the server and retrieves their results.
    /// </summary>
    public class TOAServiceClient : BaseServiceClient
    {
        /// <summary>
        /// Submits the request, polls the job and retrieves its result.
        /// </summary>
        /// <param name="requestXml">
        /// The request xml.
        /// </param>
        /// <param name="progressScreen">
        /// The progress screen.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        public string CallServer(string requestXml, ProgressFormViewModel progressScreen, CancellationToken cancelToken)
        {
            string dtServiceUrl = ServiceUrl + "/ERRDService/Process/Entities";
            // Stays empty unless the whole submit, poll and fetch chain succeeds, so callers see
            // an empty string for every kind of failure.
            string outputXml = string.Empty;
            LN.LMO.Shared.Contracts.Data.ServiceResponse response;
            string getServiceUrl;
            WebHeaderCollection headers;
            // One header set is built once and reused for the submit, fetch, delete and cancel
            // calls.
            headers = RetrieveHeaders();

            // Stamped before the POST, so the measured span covers submission, polling and
            // retrieval together.
            PerformanceTimer.ServiceStart = DateTime.Now;
            response = ServiceCall(dtServiceUrl, "POST", "text/xml", requestXml, headers);
            if (response != null)
            {
                if (response.ResponseCode.Equals((ushort)OperationStatusCode.Success))
                {
                    // The submit reply is a serialized JobResponse; its JobId keys every later
                    // poll, fetch, delete and cancel call.
                    var responseJob = (JobResponse)CommonFunctions.DeserializeObject(response.Output, typeof(JobResponse));
                    JobStatusResponse pollResponse;
                    
                        // Blocks until PollJob returns; the progress screen is passed through so
                        // polling can report to it.
                        pollResponse = PollJob(responseJob.JobId, true, progressScreen);

                        if (pollResponse != null)
                        {
                            if (!string.IsNullOrEmpty(pollResponse.Status))
                            {
                                // A NotFound code from the poll ends the call with an empty result
                                // and no fetch or delete.
                                if (pollResponse.ResponseCode.Equals((ushort)OperationStatusCode.NotFound))
                                {
                                    PerformanceTimer.ServiceEnd = DateTime.Now;
                                    return outputXml;
                                }

                                // Cancellation is only observed here, after polling ends; a cancel
                                // requested during polling takes effect at this point.
                                if (!cancelToken.IsCancellationRequested)
                                {
                                    getServiceUrl = ServiceUrl + string.Format(CultureInfo.InvariantCulture, "/ERRDService/Entities/{0}", responseJob.JobId) ;
                                    // The fetch reuses the original request XML as its body,
                                    // addressed by job id in the path.
                                    response = ServiceCall(getServiceUrl, "GET", "text/xml", requestXml, headers);
                                    // The job is deleted right after the fetch, whatever the
                                    // fetch's response code and before the second cancel check.
                                    DeleteJob(responseJob.JobId, headers);
                                    // A cancel that arrives during the fetch discards the fetched
                                    // result even though the job is already deleted.
                                    if (response.ResponseCode == (ushort)OperationStatusCode.Success && !cancelToken.IsCancellationRequested)
                                    {
                                        outputXml = ((ErrdDtResponse)CommonFunctions.DeserializeObject(response.Output, typeof(ErrdDtResponse))).LsaData;
                                    }
                                }
                                else
                                {
                                    // Cancelled after polling: the job is cancelled instead of
                                    // fetched, and nothing is returned.
                                    CancelJob(responseJob.JobId, headers);
                                    PerformanceTimer.ServiceEnd = DateTime.Now;
                                    return outputXml;
                                }
                            }
                            else
                            {
                                PerformanceTimer.ServiceEnd = DateTime.Now;
                                return outputXml;
                            }
                        }
                        else
                        {
                            // A null poll response returns the empty result directly.
                            return outputXml;
                        }
                    
                }
                else
                {
                    // A submit reply whose code is not Success ends the call before any job id is
                    // read.
                    PerformanceTimer.ServiceEnd = DateTime.Now;
                    return outputXml;
                }
            }

            return outputXml;   
        }
        
    }
}
