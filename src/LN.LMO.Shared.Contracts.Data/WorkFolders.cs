/*
 * Request and reply shapes for two stores, work folders and the clause bank, which mirror each
 * other field for field: item requests by FileID, folder requests by name, uploads, delivery job
 * ids and item metadata. Only the work-folder side has an update request.
 */
namespace LN.LMO.Shared.Contracts.Data
{
    public class WorkFolderItemRequest
    {
        public string FileID { get; set; }
        public string ClientUsed { get; set; }
    }

    public class ClauseBankFolderItemRequest
    {
        public string FileID { get; set; }
        public string ClientUsed { get; set; }
    }

    /// <summary>
    /// Only a job id comes back, not the document content.
    /// </summary>
    public class WorkFolderDeliveryResponse
    {
        public string JobId { get; set; }
    }

    public class ClauseBankFolderDeliveryResponse
    {
        public string JobId { get; set; }
    }

    /// <summary>
    /// A document of the add-in to upload, or to update where it has a FileID and ETag.
    /// </summary>
    public class WorkFoldersUpload
    {
        public string DocFullName { get; set; }
        public byte[] DocContent { get; set; }
        public string ETag { get; set; }
        public string FileID { get; set; }
    }

    /// <summary>
    /// Same four fields as WorkFoldersUpload, for the clause bank.
    /// </summary>
    public class ClauseBankUpload
    {
        public string DocFullName { get; set; }
        public byte[] DocContent { get; set; }
        public string ETag { get; set; }
        public string FileID { get; set; }
    }

    /// <summary>
    /// Creates an item: FileName names it and ParentFolderID places it, unlike the update request,
    /// which names an existing FileID.
    /// </summary>
    public class WorkFolderItemUploadRequest
    {
        public string FileName { get; set; }
        public byte[] FileContent { get; set; }
        public string ParentFolderID { get; set; }
        /// <summary>
        /// ClientID is a separate value from ClientUsed, which every request type here carries.
        /// </summary>
        public string ClientID { get; set; }
        public string ClientUsed { get; set; }
    }

    public class ClauseBankFolderItemUploadRequest
    {
        public string FileName { get; set; }
        public byte[] FileContent { get; set; }
        public string ParentFolderID { get; set; }
        public string ClientID { get; set; }
        public string ClientUsed { get; set; }
    }

    /// <summary>
    /// Has no file name or parent folder: the item is found by FileID alone and only its content is
    /// sent.
    /// </summary>
    public class WorkFolderItemUpdateRequest
    {
        public string FileID { get; set; }
        public byte[] FileContent { get; set; }
        public string ClientUsed { get; set; }
    }

    public class WorkFolderRequest
    {
        public string FolderName { get; set; }
        public string ClientUsed { get; set; }
    }

    public class ClauseBankFolderRequest
    {
        public string FolderName { get; set; }
        public string ClientUsed { get; set; }
    }

    public class WorkFolderResponse
    {
        public string FolderID { get; set; }
        public string FolderName { get; set; }
    }

    public class ClauseBankFolderResponse
    {
        public string FolderID { get; set; }
        public string FolderName { get; set; }
    }

    /// <summary>
    /// A stored item: its id, its name and the ETag of its current version.
    /// </summary>
    public class WorkFolderMetaData
    {
        /// <summary>
        /// FileID is the key that the item, update and upload types use to name an existing item.
        /// </summary>
        public string FileID { get; set; }
        public string FileName { get; set; }
        public string ETag { get; set; }
    }

    public class ClauseBankMetaData
    {
        public string FileID { get; set; }
        public string FileName { get; set; }
        public string ETag { get; set; }
    }
}
