using LN.LMO.Shared.Contracts.Data;

namespace Telbeno.Zalsatia.Helper
{
    public static class InstrumentationHelper
    {
        /// <summary>
        /// The instrumentation data that a request carries; callers set the client used.
        /// </summary>
        public static InstrumentationData PrepareInstrumentationDataRequest()
        {
            return new InstrumentationData();
        }
    }
}
