using System.Net;

namespace LN.LMO.Shared.Contracts
{
    /// <summary>
    /// The error body that a service sends with a failed call.
    /// </summary>
    public class Error
    {
        public HttpStatusCode ResponseErrorCode { get; set; }
    }
}
