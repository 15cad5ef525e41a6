/*
 * Runs the document-quotations job and returns its quotations, with the same start, poll, fetch,
 * delete and unwrap steps as the citation client. Cancellation is read from the progress view
 * model's token, which is checked before the status is examined and again before the result is
 * fetched.
 */
using System;
using System.Collections.Generic;
using Telbeno.Zalsatia.Logger;
using System.ServiceModel;

using System.Globalization;
using Telbeno.Zalsatia.Common;
using LN.LMO.Shared.Contracts;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.ExceptionHandler;
using Dakota.AbstractDocLibrary;
using Telbeno.Zalsatia.Helper;
using LN.Shared.ServiceAgent;
using System.Net;

namespace Telbeno.Zalsatia.ClientProxy
{
    public class CQServiceClient : BaseServiceClient
    {
        /// <summary>
        /// progressScreen must not be null: PollJob accepts null, but this method reads its
        /// CancelToken directly once polling returns. Each early exit returns an empty list.
        /// </summary>
        public List<Dakota.Common.Quotation> CallServer(string requestXml, Helper.ViewModels.ProgressFormViewModel progressScreen)
        {
            List<Dakota.Common.Quotation> returnList = new List<Dakota.Common.Quotation> ();
            string ProcessCQServiceUrl = ServiceUrl + "/ERRDService/Process/DocumentQuotations";
           
            WebHeaderCollection headers = RetrieveHeaders();
            
            ServiceResponse serviceResponse = ServiceCall(ProcessCQServiceUrl, "POST", "text/xml", requestXml, headers);

            if (serviceResponse != null)
            {
                if (!serviceResponse.ResponseCode.Equals((int)System.Net.HttpStatusCode.OK))
                {
                    return returnList;
                }

                JobResponse oJobResponse = (JobResponse)CommonFunctions.DeserializeObject(serviceResponse.Output, typeof(JobResponse));

                JobStatusResponse oPollJobResponse = PollJob(oJobResponse.JobId,true, progressScreen);

                if (oPollJobResponse != null)
                {
                    // Cancellation is checked before the status here, so a cancelled job gets a
                    // cancel request even when its status is empty.
                    if (progressScreen.CancelToken.IsCancellationRequested)
                    {
                        CancelJob(oJobResponse.JobId, headers);
                        PerformanceTimer.ServiceEnd = DateTime.Now;
                        return returnList;
                    }

                    if (String.IsNullOrEmpty(oPollJobResponse.Status))
                    {
                        PerformanceTimer.ServiceEnd = DateTime.Now;
                        return returnList;
                    }
                    //If job failed don't process any further
                    if (oPollJobResponse.ResponseCode.Equals((int)JobStatusEnum.Failed))
                    {
                        PerformanceTimer.ServiceEnd = DateTime.Now;
                        return returnList;
                    }

                    // The fetch runs only while the token is still unset; otherwise control falls
                    // through to the final return with the empty list.
                    if (!progressScreen.CancelToken.IsCancellationRequested)
                    {
                        string serviceURL = ServiceUrl + String.Format(CultureInfo.InvariantCulture, "/ERRDService/DocumentQuotations/{0}", oJobResponse.JobId);
                        ServiceResponse CQresponse = ServiceCall(serviceURL, "GET", "text/xml", requestXml, headers);
                        
                        // The job is deleted right after the fetch, before the reply code is
                        // checked.
                        DeleteJob(oJobResponse.JobId, headers);

                        if (CQresponse.ResponseCode == (int)HttpStatusCode.OK)
                        {
                            int initialIndex = CQresponse.Output.IndexOf('>');
                            int endingIndex = CQresponse.Output.IndexOf("</string>");
                            // Applies the same string-element unwrapping and HTML decoding as the
                            // citation client, here producing Quotation objects; a body without
                            // "</string>" makes Substring throw.
                            CQresponse.Output = CQresponse.Output.Substring(initialIndex + 1, endingIndex - initialIndex - 1);
                            CQresponse.Output = WebUtility.HtmlDecode(CQresponse.Output);
                            returnList = (List<Dakota.Common.Quotation>)CommonFunctions.DataContractDeserializeObject(CQresponse.Output, typeof(List<Dakota.Common.Quotation>));
                        }

                        return returnList;
                    }
                }
            }
            return returnList;
        }
    }
}
