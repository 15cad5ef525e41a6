/*
 * Client for two parallel families of work folder and clause bank calls: listing folders and
 * items, requesting a courier job id for an item, uploading a file, updating a file under an ETag,
 * and creating an item. Each call builds a URL under ServiceUrl, takes headers from
 * RetrieveHeaders, stamps ClientUsed with the client label, serializes the request, and posts or
 * gets through ServiceCall. Replies are deserialized with DataContractDeserializeObject, though
 * job and create requests are serialized with XmlSerialize and uploads and updates with
 * DataContractSerialize. Error handling differs by family: list, job and create calls let
 * exceptions propagate, uploads log exceptions and return empty metadata with isSuccess false, and
 * updates signal failure by returning an empty string or the "Older Version" literal.
 */
namespace Telbeno.Zalsatia.ClientProxy
{
    using System;
    using System.IO;
    using System.Net;
    using System.ServiceModel.Web;

    using Telbeno.Zalsatia.Common;
    using Telbeno.Zalsatia.Helper;
    using Telbeno.Zalsatia.Logger;
    using LN.LMO.Shared.Contracts.Data;

    /// <summary>
    /// WorkFolderServiceClient class contains methods to create or get work folders.
    /// </summary>
    public class WorkFolderServiceClient : BaseServiceClient
    {
        /// <summary>
        /// Retrieves the folder list.
        /// </summary>
        /// <returns>List of Folders</returns>
        public string RetrieveFolderList()
        {
            // Returns the raw XML output without deserializing it, leaving parsing to the caller.
            string serviceUrl = ServiceUrl + "/WorkFolderService/workfolder/retrieve/folder";
            var headers = RetrieveHeaders();
            // A GET with an empty body; the headers alone identify the caller.
            var folderList = ServiceCall(serviceUrl, "GET", "text/xml", string.Empty, headers).Output;
            return folderList;
        }

        /// <summary>
        /// Retrieve Folder Item List
        /// </summary>
        /// <returns>List of Folder Items</returns>
        public string RetrieveFolderItemList()
        {
            string serviceUrl = ServiceUrl + "/WorkFolderService/workfolder/retrieve/folderitem";
            var headers = RetrieveHeaders();
            var folderItemList = ServiceCall(serviceUrl, "GET", "text/xml", string.Empty, headers).Output;
            return folderItemList;
        }

        /// <summary>
        /// Get the Courier Job data
        /// </summary>
        /// <param name="workFolderItem">Work Folder Item data</param>
        /// <returns>Courier Job guid, once the job submitted otherwise empty guid</returns>
        public string GetCourierJobId(WorkFolderItemRequest workFolderItem)
        {
            // The catch only rethrows WebFaultException unchanged and other exceptions propagate
            // anyway, so failures reach the caller as thrown.
            try
            {
                string serviceUrl = ServiceUrl + "/WorkFolderService/workfolder/retrieve/folderitem/job";

                // The label is written onto the caller's object, so the change outlives this call.
                workFolderItem.ClientUsed = "VSTO Client";

                // The request goes through XmlSerialize but the reply is read with the
                // data-contract deserializer.
                var requestXml = CommonFunctions.XmlSerialize(typeof(WorkFolderItemRequest), workFolderItem);
                var headers = RetrieveHeaders();
                var response = ServiceCall(serviceUrl, "POST", "text/xml", requestXml, headers).Output;
                return ((WorkFolderDeliveryResponse)CommonFunctions.DataContractDeserializeObject(response, typeof(WorkFolderDeliveryResponse))).JobId;
            }
            catch (WebFaultException)
            {
                throw;
            }
        }

        /// <summary>
        /// Uploads a document into the selected folder and returns the server's metadata for it,
        /// with isSuccess reporting whether the server accepted it.
        /// </summary>
        public WorkFolderMetaData UploadWorkFolderFile(string selectedFolder, string clientID, WorkFoldersUpload wfUploaddata, out bool isSuccess)
        {        
            isSuccess = false;
            // A fresh empty metadata object is the failure result, so the method never returns
            // null and callers must check isSuccess.
            WorkFolderMetaData uploadResponseData = new WorkFolderMetaData();
            try
            {
                WorkFolderItemUploadRequest uploadData = new WorkFolderItemUploadRequest();
                string serviceUrl = ServiceUrl + "/WorkFolderService/workfolder/upload";
                WebHeaderCollection headers = RetrieveHeaders();
                // With null upload data the name and content stay unset, but the request is still
                // sent.
                if (wfUploaddata != null)
                {
                    // The extension is stripped, so "Report.docx" is sent as "Report"; the clause
                    // bank upload sends the full name unchanged.
                    uploadData.FileName = Path.GetFileNameWithoutExtension(wfUploaddata.DocFullName);
                    uploadData.FileContent = wfUploaddata.DocContent;
                }
                uploadData.ParentFolderID = selectedFolder;
                uploadData.ClientID = clientID;
                uploadData.ClientUsed = "VSTO Client";
                var requestXml = CommonFunctions.DataContractSerialize(typeof(WorkFolderItemUploadRequest), uploadData);
                var uploadResponse = ServiceCall(serviceUrl, "POST", "text/xml", requestXml, headers);
                // Only an HTTP 200 reply is deserialized and counted as success.
                if (uploadResponse != null && uploadResponse.ResponseCode == (int)HttpStatusCode.OK)
                {
                    uploadResponseData = (WorkFolderMetaData)CommonFunctions.DataContractDeserializeObject(uploadResponse.Output, typeof(WorkFolderMetaData));
                    isSuccess = true;
                    return uploadResponseData;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, leaving isSuccess false and the empty
                // metadata as the result.
                AddInTrace.WriteException(ex);
            }

            return uploadResponseData;
        }

        /// <summary>
        /// Posts new content for an existing file and returns the deserialized server string, the
        /// "Older Version" literal, or an empty string.
        /// </summary>
        public String UpdateWorkFolderFile( WorkFoldersUpload wfUpdateData, out bool isSuccess)
        {       
            isSuccess = false;
            WorkFolderItemUpdateRequest updateData = new WorkFolderItemUpdateRequest();
            string serviceUrl = ServiceUrl + "/WorkFolderService/workfolder/update";
            // Defaults to empty so the ETag header is still added when the update data is null.
            string Etag = string.Empty;
           
            WebHeaderCollection headers = RetrieveHeaders();
            if (wfUpdateData != null)
            {
                Etag = wfUpdateData.ETag;
                updateData.FileID = wfUpdateData.FileID;
                updateData.FileContent = wfUpdateData.DocContent;
            }
            updateData.ClientUsed = "VSTO Client";

            // The caller's ETag travels as a header, and the server's "Older Version" reply to it
            // is checked below.
            headers.Add(CommonFunctions.RequestHeader("ETag", Etag));
            var requestXml = CommonFunctions.DataContractSerialize(typeof(WorkFolderItemUpdateRequest), updateData);
            var updateResponse = ServiceCall(serviceUrl, "POST", "text/xml", requestXml, headers);
            if (updateResponse != null)
            {
                // Success needs both a 200 code and an output other than "Older Version"; the
                // output is then read as a data-contract string.
                if (updateResponse.ResponseCode == (int)HttpStatusCode.OK && updateResponse.Output.Equals("Older Version") == false)
                {
                    isSuccess = true;
                    return (String)CommonFunctions.DataContractDeserializeObject(updateResponse.Output, typeof(System.String));
                }
                else if (updateResponse.Output.Equals("Older Version") == true)
                {
                    // "Older Version" is returned whatever the status code, so callers compare the
                    // result to this literal to detect a stale ETag.
                    return "Older Version";
                }
                else
                {
                    // Any other reply is a failure reported as an empty string with isSuccess
                    // false.
                    return String.Empty;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Creates a Work folder item
        /// </summary>
        /// <param name="workFolderRequest">The folder create request</param>
        /// <returns>WorkFolderResponse</returns>
        public WorkFolderResponse CreateWorkFolderItem(WorkFolderRequest workFolderRequest)
        {
            string serviceUrl = ServiceUrl + "/WorkFolderService/workfolder/create";   
            WebHeaderCollection headers = RetrieveHeaders();

            // Like the other calls, this overwrites ClientUsed on the caller's request object.
            workFolderRequest.ClientUsed = "VSTO Client";
                
            var requestXml = CommonFunctions.XmlSerialize(typeof(WorkFolderRequest), workFolderRequest);
            var folderCreateResponse = ServiceCall(serviceUrl, "POST", "text/xml", requestXml, headers);
            // Only an HTTP 200 reply is deserialized; any other code returns null.
            if (folderCreateResponse.ResponseCode.Equals((int)HttpStatusCode.OK))
            {
                return (WorkFolderResponse)CommonFunctions.DataContractDeserializeObject(folderCreateResponse.Output, typeof(WorkFolderResponse));
            }

            return null;           
            
        }

        /// <summary>
        /// Retrieves the clause bank folder list.
        /// </summary>
        /// <returns>List of clause bank folders</returns>
        public string RetrieveClauseBankFolderList()
        {
            // Same pattern as RetrieveFolderList, against the clause bank path.
            string serviceUrl = ServiceUrl + "/WorkFolderService/clausebank/retrieve/folder";
            var headers = RetrieveHeaders();
            // The raw XML output is returned without deserializing it.
            var folderList = ServiceCall(serviceUrl, "GET", "text/xml", string.Empty, headers).Output;
            return folderList;
        }

        /// <summary>
        /// Retrieves the clause bank folder item list.
        /// </summary>
        /// <returns>List of clause bank folder items</returns>
        public string RetrieveClauseBankFolderItemList()
        {
            string serviceUrl = ServiceUrl + "/WorkFolderService/clausebank/retrieve/folderitem";
            var headers = RetrieveHeaders();
            var folderItemList = ServiceCall(serviceUrl, "GET", "text/xml", string.Empty, headers).Output;
            return folderItemList;
        }

        /// <summary>
        /// Get the Courier Job data for a clause bank item
        /// </summary>
        /// <param name="atcbItem">Clause bank folder item data</param>
        /// <returns>Courier Job guid</returns>
        public string GetClauseBankCourierJobId(ClauseBankFolderItemRequest atcbItem)
        {
            // As in GetCourierJobId, the catch only rethrows, so every exception reaches the
            // caller.
            try
            {
                string serviceUrl = ServiceUrl + "/WorkFolderService/clausebank/retrieve/folderitem/job";

                // The label is written onto the caller's item object.
                atcbItem.ClientUsed = "VSTO Client";

                var requestXml = CommonFunctions.XmlSerialize(typeof(ClauseBankFolderItemRequest), atcbItem);
                var headers = RetrieveHeaders();
                var response = ServiceCall(serviceUrl, "POST", "text/xml", requestXml, headers).Output;
                // The reply is read as a ClauseBankFolderDeliveryResponse and only its JobId is
                // returned.
                return ((ClauseBankFolderDeliveryResponse)CommonFunctions.DataContractDeserializeObject(response, typeof(ClauseBankFolderDeliveryResponse))).JobId;
            }
            catch (WebFaultException)
            {
                throw;
            }
        }

        /// <summary>
        /// Mirrors UploadWorkFolderFile for clause bank items, with the same empty-metadata result
        /// on failure and logging of exceptions.
        /// </summary>
        public ClauseBankMetaData UploadClauseBankFolderItem(string selectedFolder, string clientID, ClauseBankUpload atcbUploaddata, out bool isSuccess)
        {
            isSuccess = false;
            ClauseBankMetaData uploadResponseData = new ClauseBankMetaData();
            try
            {
                ClauseBankFolderItemUploadRequest uploadData = new ClauseBankFolderItemUploadRequest();
                string serviceUrl = ServiceUrl + "/WorkFolderService/clausebank/upload";
                WebHeaderCollection headers = RetrieveHeaders();
                if (atcbUploaddata != null)
                {
                    // The full document name is sent as is, with no extension stripping.
                    uploadData.FileName = atcbUploaddata.DocFullName;
                    uploadData.FileContent = atcbUploaddata.DocContent;
                }
                uploadData.ParentFolderID = selectedFolder;
                uploadData.ClientID = clientID;
                uploadData.ClientUsed = "VSTO Client";
                var requestXml = CommonFunctions.DataContractSerialize(typeof(ClauseBankFolderItemUploadRequest), uploadData);
                var uploadResponse = ServiceCall(serviceUrl, "POST", "text/xml", requestXml, headers);
                // Only a non-null HTTP 200 reply sets isSuccess and returns parsed metadata.
                if (uploadResponse != null && uploadResponse.ResponseCode == (int)HttpStatusCode.OK)
                {
                    uploadResponseData = (ClauseBankMetaData)CommonFunctions.DataContractDeserializeObject(uploadResponse.Output, typeof(ClauseBankMetaData));
                    isSuccess = true;
                    return uploadResponseData;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; the empty metadata and false isSuccess
                // report the failure.
                AddInTrace.WriteException(ex);
            }

            return uploadResponseData;
        }

        public String UpdateClauseBankFile(ClauseBankUpload atcbUpdateData, out bool isSuccess)
        {
            isSuccess = false;
            // Clause bank updates reuse the work folder update request type, filling only file id,
            // content and client label.
            WorkFolderItemUpdateRequest updateData = new WorkFolderItemUpdateRequest();
            string serviceUrl = ServiceUrl + "/WorkFolderService/clausebank/update";

            WebHeaderCollection headers = RetrieveHeaders();
            // The ETag header is added before the body is filled, with an empty value when the
            // update data is null.
            headers.Add(CommonFunctions.RequestHeader("ETag", atcbUpdateData != null ? atcbUpdateData.ETag : string.Empty));
            if (atcbUpdateData != null)
            {
                updateData.FileID = atcbUpdateData.FileID;
                updateData.FileContent = atcbUpdateData.DocContent;
            }
            updateData.ClientUsed = "VSTO Client";

            var requestXml = CommonFunctions.DataContractSerialize(typeof(WorkFolderItemUpdateRequest), updateData);
            var updateResponse = ServiceCall(serviceUrl, "POST", "text/xml", requestXml, headers);
            if (updateResponse != null)
            {
                // As in UpdateWorkFolderFile, success needs a 200 code and an output other than
                // "Older Version".
                if (updateResponse.ResponseCode == (int)HttpStatusCode.OK && updateResponse.Output.Equals("Older Version") == false)
                {
                    isSuccess = true;
                    return (String)CommonFunctions.DataContractDeserializeObject(updateResponse.Output, typeof(System.String));
                }
                else if (updateResponse.Output.Equals("Older Version") == true)
                {
                    // The stale-version literal is returned whatever the status code, for callers
                    // to compare against.
                    return "Older Version";
                }
                else
                {
                    // Other failures return an empty string with isSuccess left false.
                    return String.Empty;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Creates a clause bank item
        /// </summary>
        /// <param name="atcbRequest">The clause bank create request</param>
        /// <returns>ClauseBankFolderResponse</returns>
        public ClauseBankFolderResponse CreateClauseBankItem(ClauseBankFolderRequest atcbRequest)
        {
            string serviceUrl = ServiceUrl + "/WorkFolderService/clausebank/create";
            WebHeaderCollection headers = RetrieveHeaders();

            // ClientUsed is overwritten on the caller's request object before serialization.
            atcbRequest.ClientUsed = "VSTO Client";

            var requestXml = CommonFunctions.XmlSerialize(typeof(ClauseBankFolderRequest), atcbRequest);
            var itemCreateResponse = ServiceCall(serviceUrl, "POST", "text/xml", requestXml, headers);
            // Only an HTTP 200 reply is deserialized into the clause bank response; otherwise the
            // method returns null.
            if (itemCreateResponse.ResponseCode.Equals((int)HttpStatusCode.OK))
            {
                return (ClauseBankFolderResponse)CommonFunctions.DataContractDeserializeObject(itemCreateResponse.Output, typeof(ClauseBankFolderResponse));
            }

            return null;
        }
    }
}
