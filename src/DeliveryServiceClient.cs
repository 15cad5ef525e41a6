/*
 * Delivers a finished job's documents by polling a delivery service from a BackgroundWorker while
 * a modal Dialog shows progress. GetDelivery packs the serialized request, headers, mode, path and
 * open flag into a DeliveryProcess and starts the worker. ExecuteDelivery polls the job status
 * until the job succeeds, fails or is cancelled. For modes other than email, it then asks for the
 * document details and hands them to GetDocAsyn, which downloads each document and saves, opens or
 * prints it. The completed handler closes the dialog and turns the worker's result into a message
 * for the user.
 */
using System;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Telbeno.Zalsatia.Logger;
using Telbeno.Zalsatia.Common;
using System.Linq;
using LN.LMO.Shared.Contracts.Data;
using System.ComponentModel;
using Telbeno.Zalsatia.Dialogs;
using System.Windows.Forms;
using LN.Shared.ServiceAgent;
using System.Web.Script.Serialization;
using Telbeno.Zalsatia.Helper;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Telbeno.Zalsatia.Common.Utilities;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Web;

namespace Telbeno.Zalsatia.ClientProxy
{
    public class DeliveryServiceClient : BaseServiceClient
    {

        /// <summary>
        /// The dialog of the delivery in progress. GetDelivery creates it; the DoWork handler
        /// closes it on a WebFaultException, the completed handler closes it otherwise, and the
        /// completed handler then sets it to null.
        /// </summary>
        private Dialog processingdialog;
        private bool _isWorkFolder;
        public Dialog Processingdialog
        {
            get { return processingdialog; }
            set { processingdialog = value; }
        }

        public bool IsWorkFolder
        {
            get { return _isWorkFolder; }
            set { _isWorkFolder = value; }
        }

        /// <summary>
        /// This method will start a scheduler to retrieve the document from the server
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="path"></param>
        /// <param name="mode"></param>
        public string GetDelivery(string jobId, string path, string mode, bool openInWord)
        {
            // The timer is disposed whenever the method leaves, including through the rethrow
            // below.
            using (FunctionTimer swGetDocument = new FunctionTimer(3))
            {
                try
                {
                    DeliveryRequest requestobj = new DeliveryRequest();
                    requestobj.JobId = jobId;
                    requestobj.ClientUsed = "VSTO Client";
                    // The same serialized request, carrying only the JobId and the client name, is
                    // posted to both the status endpoint and the document-details endpoint.
                    string request = CommonFunctions.XmlSerialize(typeof(DeliveryRequest), requestobj);
                    WebHeaderCollection headers = RetrieveHeaders();

                    using (BackgroundWorker bwdelivery = new BackgroundWorker())
                    {
                        bwdelivery.WorkerSupportsCancellation = true;
                        // Modes are compared case-sensitively. Only "Download" and "Print" get the
                        // download message; every other mode, including "Email", gets the email
                        // message.
                        if (mode == "Download" || mode == "Print")
                        {
                            Processingdialog = new Dialog("Delivery Processing", CommonFunctions.GetFromResource("DeliveryDownloadMsg"), true, "Cancel");
                        }
                        else
                        {
                            Processingdialog = new Dialog("Delivery Processing", CommonFunctions.GetFromResource("DeliveryEmailMsg"), true, "Cancel");
                        }

                        bwdelivery.DoWork += new DoWorkEventHandler(bwdelivery_DoWork);
                        bwdelivery.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwdelivery_RunWorkerCompleted);
                        Processingdialog.BackgroundWorker = bwdelivery;

                        // DeliveryProcess becomes the worker's e.Argument. ExecuteDelivery reads
                        // every value from it rather than from this instance.
                        DeliveryProcess obj = new DeliveryProcess();
                        obj.RequestXml = request;
                        obj.Headers = headers;
                        obj.Mode = mode;
                        obj.Path = path;
                        obj.OpenInWord = openInWord;
                        // The worker starts before ShowDialog, which blocks this method until the
                        // dialog is closed. The outcome is reported by the completed handler, not
                        // returned from here.
                        bwdelivery.RunWorkerAsync(obj);
                        Processingdialog.ShowDialog();
                    }
                    // Always empty. Success, failure and cancellation are shown to the user by
                    // bwdelivery_RunWorkerCompleted instead.
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    AddInTrace.WriteException(ex);
                    throw ex;
                }
            }

        }

        private void bwdelivery_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                // Whatever ExecuteDelivery returns becomes e.Result for the completed handler:
                // true (also on cancellation), the failure text, an empty string, or
                // "RENDER_1003".
                e.Result = ExecuteDelivery(worker, e);
            }
            catch (WebFaultException ex)
            {
                // Closes the dialog before rethrowing. The worker passes the exception to the
                // completed handler through e.Error, which it reports as a failed delivery.
                if(Processingdialog != null) Processingdialog.Close();
                throw ex;
            }

        }

        private object ExecuteDelivery(BackgroundWorker worker, DoWorkEventArgs e)
        {
            var path = ((DeliveryProcess)e.Argument).Path;
            var mode = ((DeliveryProcess)e.Argument).Mode;
            var openInWord = ((DeliveryProcess)e.Argument).OpenInWord;
            string status = string.Empty;
            string url = ServiceUrl + "/deliveryservice/getjobstatus";
            // Loops until the status equals "success" exactly. string.Compare is case-sensitive
            // here, so any other status, including an unrecognized one, polls again.
            while (string.Compare(status, "success") != 0)
            {
                // Cancellation is checked once per poll, before the sleep. Setting e.Cancel makes
                // the completed handler see a cancelled run, so the returned value is never read.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return e.Cancel;
                }
                // TimeInterval is read and parsed on every poll and passed to Thread.Sleep as
                // milliseconds. A value that is not an integer throws FormatException, which
                // reaches the completed handler as e.Error.
                Thread.Sleep(int.Parse(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("TimeInterval")));
                // Output is read without a status-code check. An empty output is treated as a
                // failed delivery.
                string output = ServiceCall(url, "POST", "text/xml", ((DeliveryProcess)e.Argument).RequestXml, ((DeliveryProcess)e.Argument).Headers).Output;
                if (!string.IsNullOrEmpty(output))
                {
                    JobStatusResponse docstatus = (JobStatusResponse)CommonFunctions.DeserializeObject(output, typeof(JobStatusResponse));
                    status = docstatus.Status;
                }
                else
                {
                    e.Result = CommonFunctions.GetFromResource("DeliveryFailureMsg");
                    return e.Result;
                }

                // In "Email" mode, success ends the worker here with an empty result, for which
                // the completed handler shows no message; no document is fetched.
                if ((string.Compare(status, "success")) == 0 && (string.Compare(mode, "Email")) == 0)
                {
                    e.Result = string.Empty;
                    return e.Result;
                }
                if ((string.Compare(status, "failed") == 0))
                {
                    e.Result = CommonFunctions.GetFromResource("DeliveryFailureMsg");
                    return e.Result;
                }
                // The code is passed through as is, and the completed handler shows the courier
                // error dialog for it.
                if ((string.Compare(status, "RENDER_1003") == 0))
                {
                    e.Result = "RENDER_1003";
                    return e.Result;
                }
            }
            // Reached only after a "success" status in a mode other than "Email".
            if (mode != "Email")
            {
                // A last cancellation check before the document details are requested.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return e.Cancel;
                }
                url = ServiceUrl + "/deliveryservice/getdeliverydocument";
                string output = ServiceCall(url, "POST", "text/xml", ((DeliveryProcess)e.Argument).RequestXml, ((DeliveryProcess)e.Argument).Headers).Output;
                if (!string.IsNullOrEmpty(output))
                {
                    // This reply is read with the data-contract deserializer, while the status
                    // reply above goes through DeserializeObject.
                    JobDetailResponse docdetails = (JobDetailResponse)CommonFunctions.DataContractDeserializeObject(output, typeof(JobDetailResponse));
                    // Downloading runs on the worker thread. GetDocAsyn logs its errors and
                    // rethrows them to the completed handler, except for a saved document that
                    // no program could open.
                    GetDocAsyn(docdetails, ((DeliveryProcess)e.Argument).Headers, path, mode, openInWord);
                }
                else
                {
                    e.Result = CommonFunctions.GetFromResource("DeliveryFailureMsg");
                    return e.Result;
                }
            }

            // Its text "True" matches neither message in the completed handler, so a finished
            // download shows no message.
            return true;
        }

        private void bwdelivery_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled is checked first, because reading e.Result on a cancelled run throws
            // InvalidOperationException.
            if (e.Cancelled)
            {
                if(Processingdialog != null) Processingdialog.Close();
            }
            else
            {
                if (Processingdialog != null) Processingdialog.Close();
                // The result is compared to the localized failure text, so the message shown
                // depends on ExecuteDelivery returning exactly that resource string. A worker
                // that threw has no result, and its error counts as that failure.
                var result = e.Error != null ? CommonFunctions.GetFromResource("DeliveryFailureMsg") : e.Result.ToString();
                if (result == CommonFunctions.GetFromResource("DeliveryFailureMsg"))
                {
                    System.Windows.MessageBox.Show(CommonFunctions.GetFromResource("DeliveryFailureMsg"));
                }
                else if(result == "RENDER_1003")
                {
                    ErrorDialog dialog = new ErrorDialog { Message = CommonFunctions.GetFromResource("CourierErrorMsg") , ButtonText = "OK"};
                    dialog.ShowDialog();
                }
            }
            // Cleared in every case, cancelled or not, once the dialog has been closed.
            Processingdialog = null;
        }


        /// <summary>
        /// This method will call the service to get the document
        /// </summary>
        /// <param name="jobDetailResponse"></param>
        /// <param name="headers"></param>
        public void GetDocAsyn(JobDetailResponse jobDetailResponse, WebHeaderCollection headers, string path, string mode, bool openInWord)
        {
            try
            {
                // Detail maps each server location (key) to a file name (value).
                Dictionary<string, string> locationNames = jobDetailResponse.Detail;
                string isZip = jobDetailResponse.IsZip;
                string fileType = jobDetailResponse.FileType;
                // For printing, a configured PrintDocumentPath replaces the caller's path; an
                // empty setting keeps the caller's path.
                if (mode == "Print")
                {
                    string printLocationPath = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("PrintDocumentPath");

                    if (!String.IsNullOrEmpty(printLocationPath))
                    {
                        path = printLocationPath;
                    }

                }

                // An empty Detail dictionary means nothing is fetched and nothing is reported.
                if (locationNames.Count > 0)
                {
                    DeliveryMode objDeliveryMode = new DeliveryMode();
                    // IsZip is a string, and only the exact value "true" selects the
                    // single-archive branch.
                    if (isZip == "true")
                    {
                        DeliveryRequest request = new DeliveryRequest();
                        // Only the first location is requested, and the DocumentName in the reply
                        // names the saved file.
                        request.Location = locationNames.Keys.First();
                        request.Iszip = true;
                        request.ClientUsed = "VSTO Client";
                        string requestXml = CommonFunctions.XmlSerialize(typeof(DeliveryRequest), request);
                        string url = ServiceUrl + "/deliveryservice/getdocumentcontent";
                        ServiceResponse responses = ServiceCall(url, "POST", "text/xml", requestXml, headers);
                        if (responses.ResponseCode == (int)HttpStatusCode.OK)
                        {
                            DeliveryResponse response = (DeliveryResponse)CommonFunctions.DeserializeObject(responses.Output, typeof(DeliveryResponse));
                            string folder = path;
                            path = path + "\\" + response.DocumentName;
                            // The file name comes from the reply, so the file is written only if
                            // the combined path resolves inside the chosen folder. A null byte
                            // array, or a name such as "..\x.zip", skips the download without any
                            // message.
                            if (response.ResponseBytes != null && IsWithinFolder(folder, path))
                            {
                                objDeliveryMode.Download(response.ResponseBytes, path);
                            }
                        }
                    }
                    else
                    {
                        foreach (KeyValuePair<string, string> location in locationNames)
                        {
                            string locationPath = string.Empty;
                            string fileName = location.Value;
                            // Strips backslash, slash, colon, asterisk, question mark, double
                            // quote, angle brackets and pipe from the name, then cuts the result
                            // to at most 150 characters.
                            Regex r = new Regex("[\\\\\\/:\\*\\?\"<>|]");
                            fileName = r.Replace(fileName, String.Empty);
                            fileName = (fileName.Length > 150) ? fileName.Substring(0, 150) : fileName;
                            if (mode == "Print")
                            {
                                // Printed copies get the current local time appended, as
                                // month-day-year and a 12-hour hour-minute with AM or PM, so
                                // prints made in different minutes get different names.
                                locationPath = path + "\\" + fileName + " " + DateTime.Now.ToString("M-d-yyyy hh-mm tt") + "." + fileType;
                            }
                            else
                            {
                                locationPath = path + "\\" + fileName + "." + fileType;
                            }
                            DeliveryRequest request = new DeliveryRequest();
                            request.Location = location.Key;
                            request.Iszip = false;
                            request.ClientUsed = "VSTO Client";
                            string requestXml = CommonFunctions.XmlSerialize(typeof(DeliveryRequest), request);
                            string url = ServiceUrl + "/deliveryservice/getdocumentcontent";
                            ServiceResponse responses = ServiceCall(url, "POST", "text/xml", requestXml, headers);
                            // A location whose request does not return OK is skipped, and the loop
                            // goes on with the next one.
                            if (responses.ResponseCode == (int)HttpStatusCode.OK)
                            {
                                DeliveryResponse response = (DeliveryResponse)CommonFunctions.DeserializeObject(responses.Output, typeof(DeliveryResponse));
                                if (response != null)
                                {
                                    if (openInWord)
                                    {
                                        string docPath = string.Empty;
                                        // A name that was blank, or became blank after stripping,
                                        // is replaced by a temporary file whose ".tmp" is swapped
                                        // for the file type.
                                        if ((!string.IsNullOrWhiteSpace(fileName)))
                                        {
                                            docPath = locationPath;
                                        }
                                        else
                                        {
                                            docPath = Path.GetTempFileName().Replace(".tmp", "." + fileType);
                                        }
                                        System.IO.File.WriteAllBytes(docPath, response.ResponseBytes);
                                        // Process.Start opens the file with its associated
                                        // program. If there is none, it throws Win32Exception,
                                        // which is caught below after the file has been written.
                                        System.Diagnostics.Process.Start(docPath);
                                    }
                                    else
                                    {
                                        objDeliveryMode.Download(response.ResponseBytes, locationPath);
                                        if (mode == "Print")
                                        {
                                            // GetDocAsyn runs on the worker thread here, so
                                            // printing is queued at Render priority on the
                                            // dispatcher held by UIThreadSynchronization.
                                            // locationPath is declared inside the loop, so each
                                            // callback prints its own file.
                                            UIThreadSynchronization.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                objDeliveryMode.PrintDocumentpdf(locationPath);

                                            }), DispatcherPriority.Render);
                                        }
                                    }


                                }
                            }
                        }
                    }
                }

            }
            catch (Win32Exception ex)
            {
                // The document is saved; only the program to open it is missing.
                AddInTrace.WriteException(ex);
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
                // Other exceptions are logged and rethrown. From the worker they reach the
                // completed handler as e.Error, which shows the failure message.
                throw;
            }

        }

        /// <summary>
        /// True only when filePath resolves to a location strictly inside folder.
        /// </summary>
        private static bool IsWithinFolder(string folder, string filePath)
        {
            // The trailing separator keeps a sibling such as C:\out2 from matching the folder
            // C:\out. GetFullPath resolves ".." first, so C:\out\..\a.zip becomes C:\a.zip and is
            // rejected. The length check also rejects the folder itself.
            string folderFull = Path.GetFullPath(folder + "\\");
            string fileFull = Path.GetFullPath(filePath);
            return fileFull.Length > folderFull.Length && fileFull.StartsWith(folderFull, StringComparison.OrdinalIgnoreCase);
        }

    }
}
