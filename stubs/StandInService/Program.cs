// Stand-in for the remote service behind LMOLAServiceUrl and for the local search app: it serves
// both on the service URL of the client proxy's settings, until it is stopped (Ctrl+C).
using System;
using System.Threading;
using Telbeno.Zalsatia.Common;

namespace StandInService
{
    public static class Program
    {
        public static void Main()
        {
            string url = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("LMOLAServiceUrl");
            using (StandIn standIn = new StandIn(url))
            {
                standIn.Start();
                Console.WriteLine("Stand-in service listening on " + url + " (Ctrl+C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
