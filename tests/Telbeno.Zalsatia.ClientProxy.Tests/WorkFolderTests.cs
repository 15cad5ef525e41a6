/*
 * Tests the work folder, clause bank and delivery clients. Each flow creates a folder, uploads a
 * file, finds it in the XML listings, and updates it under ETag concurrency. In that scheme an
 * update succeeds only with the current ETag and returns a new one. A fetched courier job then
 * drives delivery: the document is saved into a temporary folder in each mode and checked there.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.Common;
using Xunit;

namespace Telbeno.Zalsatia.ClientProxy.Tests
{
    public class WorkFolderTests : SignedInTest
    {
        /// <summary>
        /// A new client for each test, because xUnit builds a new instance per test.
        /// </summary>
        private readonly WorkFolderServiceClient _client = new WorkFolderServiceClient();

        // Job 25: an item is listed, updated with its ETag, refused with a stale one, and couriered.
        [Fact]
        public void WorkFolderItemIsKeptAndUpdatedByItsETag()
        {
            WorkFolderResponse folder = _client.CreateWorkFolderItem(new WorkFolderRequest { FolderName = "Wage claims" });
            bool uploaded, updated, staleUpdated;
            WorkFolderMetaData item = _client.UploadWorkFolderFile(folder.FolderID, "MATTER-42",
                new WorkFoldersUpload { DocFullName = "Brief.docx", DocContent = Encoding.UTF8.GetBytes("first draft") }, out uploaded);

            Assert.True(uploaded);
            // A work folder item's name drops the extension, unlike the clause bank item below.
            Assert.Equal("Brief", item.FileName);
            Assert.Contains("<FolderName>Wage claims</FolderName>", _client.RetrieveFolderList());
            Assert.Contains("<FileID>" + item.FileID + "</FileID>", _client.RetrieveFolderItemList());

            WorkFoldersUpload update = new WorkFoldersUpload { FileID = item.FileID, ETag = item.ETag, DocContent = Encoding.UTF8.GetBytes("second draft") };
            string newETag = _client.UpdateWorkFolderFile(update, out updated);
            Assert.True(updated);
            Assert.NotEqual(item.ETag, newETag);
            // The same update is sent again still carrying the first ETag, which is now stale. It
            // is refused with the "Older Version" text and a false flag, not an exception.
            Assert.Equal("Older Version", _client.UpdateWorkFolderFile(update, out staleUpdated));
            Assert.False(staleUpdated);

            Assert.False(string.IsNullOrEmpty(_client.GetCourierJobId(new WorkFolderItemRequest { FileID = item.FileID })));
        }

        /// <summary>
        /// An unknown folder id reports failure through the out flag. The returned metadata is not
        /// checked.
        /// </summary>
        [Fact]
        public void UploadToAFolderThatIsNotThereFails()
        {
            bool uploaded;
            _client.UploadWorkFolderFile("no-such-folder", "MATTER-42", new WorkFoldersUpload { DocFullName = "Brief.docx", DocContent = new byte[1] }, out uploaded);

            Assert.False(uploaded);
        }

        // Job 26.
        [Fact]
        public void ClauseBankItemIsKeptAndUpdatedByItsETag()
        {
            ClauseBankFolderResponse folder = _client.CreateClauseBankItem(new ClauseBankFolderRequest { FolderName = "Indemnities" });
            bool uploaded, updated, staleUpdated;
            ClauseBankMetaData item = _client.UploadClauseBankFolderItem(folder.FolderID, "MATTER-42",
                new ClauseBankUpload { DocFullName = "Mutual indemnity.docx", DocContent = Encoding.UTF8.GetBytes("clause") }, out uploaded);

            Assert.True(uploaded);
            // Here the name keeps its ".docx" extension.
            Assert.Equal("Mutual indemnity.docx", item.FileName);
            Assert.Contains("<FolderName>Indemnities</FolderName>", _client.RetrieveClauseBankFolderList());
            Assert.Contains("<FileID>" + item.FileID + "</FileID>", _client.RetrieveClauseBankFolderItemList());

            ClauseBankUpload update = new ClauseBankUpload { FileID = item.FileID, ETag = item.ETag, DocContent = Encoding.UTF8.GetBytes("new clause") };
            Assert.NotEqual(item.ETag, _client.UpdateClauseBankFile(update, out updated));
            Assert.True(updated);
            // Resending with the superseded ETag is refused in the same way as for work folder
            // files.
            Assert.Equal("Older Version", _client.UpdateClauseBankFile(update, out staleUpdated));
            Assert.False(staleUpdated);

            Assert.False(string.IsNullOrEmpty(_client.GetClauseBankCourierJobId(new ClauseBankFolderItemRequest { FileID = item.FileID })));
        }

        // Job 14: a couriered item is downloaded, printed and opened, as GetDelivery's worker does.
        [Fact]
        public void DeliveredDocumentIsDownloadedPrintedAndOpened()
        {
            WorkFolderResponse folder = _client.CreateWorkFolderItem(new WorkFolderRequest { FolderName = "Delivery" });
            bool uploaded;
            WorkFolderMetaData item = _client.UploadWorkFolderFile(folder.FolderID, "MATTER-42",
                new WorkFoldersUpload { DocFullName = "Brief.docx", DocContent = Encoding.UTF8.GetBytes("brief text") }, out uploaded);
            // The job id is XML-serialized into a delivery request and posted with the signed-in
            // headers. The reply is read as job details, which every delivery below reuses.
            string jobId = _client.GetCourierJobId(new WorkFolderItemRequest { FileID = item.FileID });
            string request = CommonFunctions.XmlSerialize(typeof(DeliveryRequest), new DeliveryRequest { JobId = jobId });
            WebHeaderCollection headers = Headers();
            JobDetailResponse details = (JobDetailResponse)CommonFunctions.DataContractDeserializeObject(
                new DeliveryServiceClient().ServiceCall(ServiceUrl + "/deliveryservice/getdeliverydocument", "POST", "text/xml", request, headers).Output,
                typeof(JobDetailResponse));

            foreach (string mode in new[] { "Download", "Print", "Open" })
            {
                // Each mode gets its own new temporary folder, so no delivered file can be
                // mistaken for another.
                string folderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folderPath);
                // Only the Open mode passes true as the last argument.
                new DeliveryServiceClient().GetDocAsyn(details, headers, folderPath, mode, mode == "Open");

                // The client joins folder and file with '\', which Mono keeps in the file name.
                string prefix = Path.GetFileName(folderPath + "\\Brief");
                // On Windows, GetDirectoryName gives folderPath and the prefix is "Brief". Where
                // '\' is not a separator, the directory is the temp path and the prefix is the
                // folder's GUID followed by "\Brief". Either way the filter finds the delivered
                // file.
                string[] delivered = Directory.GetFiles(Path.GetDirectoryName(folderPath + "\\Brief"))
                    .Where(f => Path.GetFileName(f).StartsWith(prefix, StringComparison.Ordinal)).ToArray();
                // Exactly one file is delivered, and it holds the uploaded text unchanged.
                Assert.Equal("brief text", File.ReadAllText(Assert.Single(delivered)));
                // A printed copy's name carries the time of printing.
                Assert.Equal(mode == "Print", Regex.IsMatch(delivered[0], @"Brief \d+-\d+-\d{4} \d\d-\d\d"));
                // The file is deleted first because Directory.Delete fails on a folder that is not
                // empty.
                File.Delete(delivered[0]);
                Directory.Delete(folderPath);
            }

            // A document that can't be saved fails the delivery.
            string missingFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Delivery");
            // The path is two levels under a folder that doesn't exist. The delivery is expected
            // to throw an IOException or a subclass of it, such as a missing-directory error,
            // rather than create the path.
            Assert.ThrowsAny<IOException>(() => new DeliveryServiceClient().GetDocAsyn(details, headers, missingFolder, "Download", false));
        }
    }
}
