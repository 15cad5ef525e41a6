namespace LN.LMO.Shared.Contracts.Data
{
    /// <summary>
    /// The raw reply of a service call: its body, its HTTP status and the tokens of its headers.
    /// </summary>
    public class ServiceResponse
    {
        public string Output { get; set; }
        public int ResponseCode { get; set; }
        public string ApplicationToken { get; set; }
        public string SessionToken { get; set; }
    }
}
