using System;

namespace Telbeno.Zalsatia.ExceptionHandler
{
    /// <summary>
    /// The session is gone: the service refused it or could not be reached, and the user must sign
    /// in again.
    /// </summary>
    public class TelbenoAuthenticationException : Exception
    {
    }
}
