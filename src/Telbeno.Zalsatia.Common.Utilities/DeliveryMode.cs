using System;
using System.Diagnostics;
using System.IO;
using Telbeno.Zalsatia.Logger;

namespace Telbeno.Zalsatia.Common.Utilities
{
    /// <summary>
    /// Puts a delivered document where the user asked: on disk, or to the printer.
    /// </summary>
    public class DeliveryMode
    {
        public void Download(byte[] content, string path)
        {
            File.WriteAllBytes(path, content);
        }

        /// <summary>
        /// Hands the file to the system's print verb. A failure is traced, since this runs on the
        /// UI thread that it was posted to.
        /// </summary>
        public void PrintDocumentpdf(string path)
        {
            try
            {
                using (Process.Start(new ProcessStartInfo(path) { Verb = "print", UseShellExecute = true, CreateNoWindow = true }))
                {
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }
    }
}
