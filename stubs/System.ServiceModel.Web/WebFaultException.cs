// Stand-in for System.ServiceModel.Web.WebFaultException of the .NET Framework: Mono's
// System.ServiceModel.Web lacks it, so the library compiles this one in and does not reference
// that assembly. It is the exception class and no more.
using System;

namespace System.ServiceModel.Web
{
    /// <summary>
    /// A fault that a web service returned with an HTTP status.
    /// </summary>
    public class WebFaultException : Exception
    {
    }
}
