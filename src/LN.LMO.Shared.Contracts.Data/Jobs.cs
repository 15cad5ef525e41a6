namespace LN.LMO.Shared.Contracts.Data
{
    /// <summary>
    /// Asks for the status of a server job.
    /// </summary>
    public class JobRequest
    {
        public string JobId { get; set; }
    }

    /// <summary>
    /// The id of a job that the server accepted.
    /// </summary>
    public class JobResponse
    {
        public string JobId { get; set; }
    }

    /// <summary>
    /// The status of a job: its name, and its JobStatusEnum value as a number.
    /// </summary>
    public class JobStatusResponse
    {
        public string Status { get; set; }
        public int ResponseCode { get; set; }
    }

    /// <summary>
    /// The states of a server job. The names travel in URLs and status replies.
    /// </summary>
    public enum JobStatusEnum
    {
        InProgress = 1,
        Completed = 2,
        Failed = 3,
        Cancelled = 4
    }

    /// <summary>
    /// Job codes that are not states of the job itself.
    /// </summary>
    public static class ClientResponse
    {
        public const int JobSubmitLimitExceeded = 429;
    }

    /// <summary>
    /// HTTP status codes of the service's operations.
    /// </summary>
    public enum OperationStatusCode
    {
        Success = 200,
        NotFound = 404
    }
}
