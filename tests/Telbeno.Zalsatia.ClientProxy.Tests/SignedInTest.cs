using System.Net;
using StandInService;
using Telbeno.Zalsatia.Common;
using Xunit;

// The tests share one stand-in service and one tokens.xml, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telbeno.Zalsatia.ClientProxy.Tests
{
    /// <summary>
    /// A test against the stand-in service, started in-process once, by a user who has just
    /// signed in as the add-in does.
    /// </summary>
    public abstract class SignedInTest
    {
        private static readonly StandIn Service = StartService();

        protected readonly string[] Tokens;

        protected SignedInTest()
        {
            Tokens = new AuthenticationServiceClient().RetrieveSessionToken("remember-me-cookie", "lna2-cookie");
        }

        protected static string ServiceUrl
        {
            get { return CommonFunctions.GetConfigValue("LMOLAServiceUrl"); }
        }

        /// <summary>
        /// The headers that the clients send, for the calls that a test makes itself.
        /// </summary>
        protected static WebHeaderCollection Headers()
        {
            return Client.Headers();
        }

        private static StandIn StartService()
        {
            StandIn service = new StandIn(ServiceUrl);
            service.Start();
            return service;
        }

        private class Client : BaseServiceClient
        {
            public static WebHeaderCollection Headers()
            {
                return RetrieveHeaders();
            }
        }
    }
}
