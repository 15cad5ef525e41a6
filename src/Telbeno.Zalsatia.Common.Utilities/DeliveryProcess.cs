using System.Net;

namespace Telbeno.Zalsatia.Common.Utilities
{
    /// <summary>
    /// What a delivery worker needs: the request, its headers, the mode and where to put the files.
    /// </summary>
    public class DeliveryProcess
    {
        public string RequestXml { get; set; }
        public WebHeaderCollection Headers { get; set; }
        public string Mode { get; set; }
        public string Path { get; set; }
        public bool OpenInWord { get; set; }
    }
}
