using System;

namespace Telbeno.Zalsatia.ExceptionHandler
{
    /// <summary>
    /// A server job failed.
    /// </summary>
    public class JobSubmissionServerException : Exception
    {
    }
}
