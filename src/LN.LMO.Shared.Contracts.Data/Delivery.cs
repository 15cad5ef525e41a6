/*
 * Delivery contracts: a request names a job and a location, the job detail lists its documents,
 * and a delivery reply carries one document's name and bytes.
 */
using System.Collections.Generic;

namespace LN.LMO.Shared.Contracts.Data
{
    public class DeliveryRequest
    {
        public string JobId { get; set; }
        public string ClientUsed { get; set; }
        public string Location { get; set; }
        public bool Iszip { get; set; }
    }

    /// <summary>
    /// The documents of a finished delivery job: location to document name.
    /// </summary>
    public class JobDetailResponse
    {
        public Dictionary<string, string> Detail { get; set; }
        /// <summary>
        /// Held as a string here, unlike the bool Iszip of DeliveryRequest.
        /// </summary>
        public string IsZip { get; set; }
        public string FileType { get; set; }
    }

    public class DeliveryResponse
    {
        public string DocumentName { get; set; }
        public byte[] ResponseBytes { get; set; }
    }
}
