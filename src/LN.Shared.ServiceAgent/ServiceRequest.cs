using System.Net;

namespace LN.Shared.ServiceAgent
{
    /// <summary>
    /// One HTTP call to a service: where, how, what, and for how long (in milliseconds).
    /// </summary>
    public class ServiceRequest
    {
        public string Url { get; set; }
        public string MethodType { get; set; }
        public string DataFormat { get; set; }
        public string Data { get; set; }
        public int Timeout { get; set; }
        public WebHeaderCollection Header { get; set; }
    }
}
