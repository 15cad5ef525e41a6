// Stand-in for the work folder and clause bank services, and for document delivery: folders and
// items kept for each user, items with an ETag of their version, and courier jobs that deliver an
// item's content.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LN.LMO.Shared.Contracts.Data;

namespace StandInService
{
    public partial class StandIn
    {
        private readonly List<Folder> _folders = new List<Folder>();
        private readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
        private readonly Dictionary<string, Delivery> _deliveries = new Dictionary<string, Delivery>();

        private class Folder
        {
            public string Owner, Kind, Id, Name;
        }

        private class Item
        {
            public string Owner, Kind, Id, FolderId, Name, ETag;
            public byte[] Content;
        }

        private class Delivery
        {
            public Item Item;
            public int Polls;
        }

        private void AddWorkFolderRoutes()
        {
            const string Service = "/WorkFolderService/(workfolder|clausebank)";
            Route("GET", Service + "/retrieve/folder", call =>
            {
                List<Folder> folders = _folders.Where(f => f.Owner == call.User.UserId && f.Kind == Kind(call)).ToList();
                return Reply.DataContract(IsClauseBank(call)
                    ? (object)folders.Select(f => new ClauseBankFolderResponse { FolderID = f.Id, FolderName = f.Name }).ToList()
                    : folders.Select(f => new WorkFolderResponse { FolderID = f.Id, FolderName = f.Name }).ToList());
            });
            Route("GET", Service + "/retrieve/folderitem", call =>
            {
                List<Item> items = _items.Values.Where(i => i.Owner == call.User.UserId && i.Kind == Kind(call)).ToList();
                return Reply.DataContract(IsClauseBank(call)
                    ? (object)items.Select(i => new ClauseBankMetaData { FileID = i.Id, FileName = i.Name, ETag = i.ETag }).ToList()
                    : items.Select(i => new WorkFolderMetaData { FileID = i.Id, FileName = i.Name, ETag = i.ETag }).ToList());
            });
            Route("POST", Service + "/create", call =>
            {
                string name = IsClauseBank(call) ? call.Xml<ClauseBankFolderRequest>().FolderName : call.Xml<WorkFolderRequest>().FolderName;
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Reply.Status(400);
                }
                Folder folder = new Folder { Owner = call.User.UserId, Kind = Kind(call), Id = Guid.NewGuid().ToString("N"), Name = name };
                _folders.Add(folder);
                return Reply.DataContract(IsClauseBank(call)
                    ? (object)new ClauseBankFolderResponse { FolderID = folder.Id, FolderName = folder.Name }
                    : new WorkFolderResponse { FolderID = folder.Id, FolderName = folder.Name });
            });
            Route("POST", Service + "/upload", call =>
            {
                Item item = new Item { Owner = call.User.UserId, Kind = Kind(call), Id = Guid.NewGuid().ToString("N"), ETag = Guid.NewGuid().ToString("N") };
                if (IsClauseBank(call))
                {
                    ClauseBankFolderItemUploadRequest request = call.DataContract<ClauseBankFolderItemUploadRequest>();
                    item.FolderId = request.ParentFolderID;
                    item.Name = request.FileName;
                    item.Content = request.FileContent;
                }
                else
                {
                    WorkFolderItemUploadRequest request = call.DataContract<WorkFolderItemUploadRequest>();
                    item.FolderId = request.ParentFolderID;
                    item.Name = request.FileName;
                    item.Content = request.FileContent;
                }
                if (!_folders.Any(f => f.Owner == item.Owner && f.Kind == item.Kind && f.Id == item.FolderId))
                {
                    return Reply.Status(404);
                }
                _items[item.Id] = item;
                return Reply.DataContract(IsClauseBank(call)
                    ? (object)new ClauseBankMetaData { FileID = item.Id, FileName = item.Name, ETag = item.ETag }
                    : new WorkFolderMetaData { FileID = item.Id, FileName = item.Name, ETag = item.ETag });
            });
            Route("POST", Service + "/update", call =>
            {
                WorkFolderItemUpdateRequest request = call.DataContract<WorkFolderItemUpdateRequest>();
                Item item = FindItem(call, request.FileID);
                if (item == null)
                {
                    return Reply.Status(404);
                }
                if (call.Request.Headers["ETag"] != item.ETag)
                {
                    // The client saved over a version that is no longer the newest.
                    return Reply.Text("Older Version");
                }
                item.Content = request.FileContent;
                item.ETag = Guid.NewGuid().ToString("N");
                return Reply.DataContract(item.ETag);
            });
            Route("POST", Service + "/retrieve/folderitem/job", call =>
            {
                Item item = FindItem(call, IsClauseBank(call) ? call.Xml<ClauseBankFolderItemRequest>().FileID : call.Xml<WorkFolderItemRequest>().FileID);
                if (item == null)
                {
                    return Reply.Status(404);
                }
                string jobId = Guid.NewGuid().ToString("N");
                _deliveries[jobId] = new Delivery { Item = item };
                return Reply.DataContract(IsClauseBank(call) ? (object)new ClauseBankFolderDeliveryResponse { JobId = jobId } : new WorkFolderDeliveryResponse { JobId = jobId });
            });
        }

        private void AddDeliveryRoutes()
        {
            Route("POST", "/deliveryservice/getjobstatus", call =>
            {
                Delivery delivery;
                string status = !_deliveries.TryGetValue(call.Xml<DeliveryRequest>().JobId ?? string.Empty, out delivery) ? "failed"
                    : ++delivery.Polls > 1 ? "success" : "inprogress";
                return Reply.Xml(new JobStatusResponse { Status = status });
            });
            Route("POST", "/deliveryservice/getdeliverydocument", call =>
            {
                Delivery delivery;
                if (!_deliveries.TryGetValue(call.Xml<DeliveryRequest>().JobId ?? string.Empty, out delivery))
                {
                    return Reply.Status(404);
                }
                string extension = Path.GetExtension(delivery.Item.Name).TrimStart('.');
                return Reply.DataContract(new JobDetailResponse
                {
                    Detail = new Dictionary<string, string> { { delivery.Item.Id, Path.GetFileNameWithoutExtension(delivery.Item.Name) } },
                    IsZip = "false",
                    FileType = extension.Length > 0 ? extension : "docx"
                });
            });
            Route("POST", "/deliveryservice/getdocumentcontent", call =>
            {
                Item item = FindItem(call, call.Xml<DeliveryRequest>().Location);
                return item == null ? Reply.Status(404) : Reply.Xml(new DeliveryResponse { DocumentName = item.Name, ResponseBytes = item.Content });
            });
        }

        private static bool IsClauseBank(Call call)
        {
            return Kind(call) == "clausebank";
        }

        private static string Kind(Call call)
        {
            return call[1].ToLowerInvariant();
        }

        private Item FindItem(Call call, string id)
        {
            Item item;
            return id != null && _items.TryGetValue(id, out item) && item.Owner == call.User.UserId ? item : null;
        }
    }
}
