/*
 * Plain property bags for the bodies of the document services' calls: a text sent to have its
 * entities and citations found, one document fetched by term, a page template, the configuration
 * version and the local search app's address. They hold no logic of their own. The example reads
 * LsaVcmResponse.LsaFappUrl and keeps it in Preferences.Current.
 */
namespace LN.LMO.Shared.Contracts.Data
{
    /// <summary>
    /// A document sent to find its entities and citations.
    /// </summary>
    public class ErrdDtRequest
    {
        public string AppId { get; set; }
        /// <summary>
        /// Comes empty from InstrumentationHelper.PrepareInstrumentationDataRequest, and the caller
        /// fills in ClientUsed.
        /// </summary>
        public InstrumentationData Instrumentationdata { get; set; }
        public string DocumentText { get; set; }
    }

    /// <summary>
    /// The entities found (LsaData) and the citations, as a serialized List of DocToolsCite.
    /// </summary>
    public class ErrdDtResponse
    {
        public string LsaData { get; set; }
        public string DtCite { get; set; }
    }

    public class CitationRequest
    {
        public InstrumentationData Instrumentationdata { get; set; }
        public string DocumentText { get; set; }
    }

    public class BackgroundRequest
    {
        public InstrumentationData Instrumentationdata { get; set; }
        public string DocumentText { get; set; }
    }

    public class DocumentRequest
    {
        public string LniTerm { get; set; }
    }

    public class DocumentResponse
    {
        public string FullDocContent { get; set; }
    }

    public class DUITemplateRequest
    {
        public string PageId { get; set; }
        public string ClientUsed { get; set; }
    }

    public class DUITemplateResponse
    {
        public string DUITemplate { get; set; }
    }

    public class VcmRequestData
    {
        public InstrumentationData Instrumentationdata { get; set; }
    }

    public class VcmResponse
    {
        public string ConfigurationVersion { get; set; }
    }

    public class LsaVcmRequest
    {
        public string CustomerId { get; set; }
        public InstrumentationData Instrumentationdata { get; set; }
    }

    /// <summary>
    /// Where the local search app answers.
    /// </summary>
    public class LsaVcmResponse
    {
        /// <summary>
        /// The example copies this into Preferences.Current.LsaFappUrl, where code that runs later
        /// in the process can read it.
        /// </summary>
        public string LsaFappUrl { get; set; }
    }
}
