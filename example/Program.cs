// Example: the add-in's first steps against the stand-in service. Start the stand-in first.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Dakota.AbstractDocLibrary;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.ClientProxy;
using Telbeno.Zalsatia.Common;
using Telbeno.Zalsatia.Helper;
using Telbeno.Zalsatia.Helper.ViewModels;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // Sign in with the cookies that the sign-in page left, and read the entitlement.
            AuthenticationServiceClient authentication = new AuthenticationServiceClient();
            // The two cookie values go in as strings. Of the array that comes back, index 2 is
            // shown as the user and index 1 is kept as the session id, so these lines depend on
            // that order.
            string[] tokens = authentication.RetrieveSessionToken("example-remember-me", "example-lna2");
            Console.WriteLine("Signed in as " + tokens[2]);
            UserEntitlement entitlement = authentication.RetrieveEntitlement();
            Console.WriteLine("Customer " + entitlement.CustomerId + ", entitlement " + entitlement.Entitlement);
            // Both values go into the one Preferences instance that the process keeps for its
            // lifetime, so code that runs later in the process can read the entitlement and the
            // session id.
            Preferences.Current.TelbenoUserEntitlement = entitlement;
            Preferences.Current.LNSessionId = tokens[1];

            // Find the citations of a short text.
            string text = "As in Harlow v. Pine Ridge Mills, 512 U.S. 901, 905 (1994), and Roe v. Wade, 410 U.S. 113, the rule holds.";
            // DataContractSerialize writes the AbstractDoc as XML with no declaration, and Text is
            // the only member marked for the contract.
            string request = CommonFunctions.DataContractSerialize(typeof(AbstractDoc), new AbstractDoc { Text = text });
            // A new ProgressFormViewModel and CancellationToken.None are passed, so nothing in
            // this program cancels the call. Each DocToolsCite that comes back is printed by its
            // Cite only.
            foreach (DocToolsCite cite in new CCFServiceClient().CallServer(request, new ProgressFormViewModel(), CancellationToken.None))
            {
                Console.WriteLine("Citation: " + cite.Cite);
            }

            // Upload a file to a new work folder, and list the folder items.
            WorkFolderServiceClient workFolders = new WorkFolderServiceClient();
            // The folder is created first because the FolderID in this reply names the upload's
            // target.
            WorkFolderResponse folder = workFolders.CreateWorkFolderItem(new WorkFolderRequest { FolderName = "Example matter" });
            bool uploaded;
            // The file's bytes are the UTF-8 encoding of the same text, and whether the upload
            // succeeded comes back through the out parameter.
            workFolders.UploadWorkFolderFile(folder.FolderID, "CLIENT-1", new WorkFoldersUpload { DocFullName = "Brief.docx", DocContent = Encoding.UTF8.GetBytes(text) }, out uploaded);
            Console.WriteLine("Uploaded to " + folder.FolderName + ": " + uploaded);
            Console.WriteLine("Folder items: " + workFolders.RetrieveFolderItemList());

            // Ask where the local search app is, and search it.
            Preferences.Current.LsaFappUrl = new VersionMgmtServiceClient().GetLsaFappDetails().LsaFappUrl;
            // The address printed here is the one just stored in Preferences.Current.
            Console.WriteLine("Local search app at " + Preferences.Current.LsaFappUrl + ": " + LocalLSAIntegrationMgr.GetLocalLsaState());
            LocalLSASearchDocumentResponse result = LocalLSAIntegrationMgr.GetLocalLSASearchResult("seasonal", 1, 10, "date", null);
            Console.WriteLine(result.props.resultcount + " documents for \"" + result.props.searchterms + "\":");
            foreach (Row row in result.collections.results.collections.rows)
            {
                Console.WriteLine("  " + row.props.date + "  " + row.props.title.titletext + " (" + row.props.type + ")");
            }
        }
    }
}
