/*
 * Tests the citation, quotation, authority-table and research clients against the service, all
 * with the one sample Text. Most requests go as an AbstractDoc serialized with the
 * DataContractSerializer by Request; the ERRD calls take their own request types. Each expected
 * value traces from Text: three case cites, two of them pinpoints of 512 U.S. 901, one statute and
 * one quoted phrase. Two tests change shared state: one sets the Preferences.Current signal flag
 * and resets it in a finally, and another cancels a job on the server through a small
 * ERRDServiceClient subclass.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dakota.AbstractDocLibrary;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.Common;
using Telbeno.Zalsatia.Helper;
using Telbeno.Zalsatia.Helper.ViewModels;
using Xunit;

namespace Telbeno.Zalsatia.ClientProxy.Tests
{
    public class CitationTests : SignedInTest
    {
        /// <summary>
        /// Built so the counts differ per call. The pinpoints "512 U.S. 901, 905" and "512 U.S.
        /// 901, 910" share one parent, so the parent tree has two entries and the table of
        /// authorities counts 512 U.S. 901 twice. The statute 29 U.S.C. § 203 is left out of the
        /// three cites that the citation calls return, yet it shows up in the processed document
        /// and the authority data.
        /// </summary>
        private const string Text = "Harlow v. Pine Ridge Mills, 512 U.S. 901, 905, and later 512 U.S. 901, 910; see also 410 U.S. 113 and 29 U.S.C. § 203. "
            + "The court said \"seasonal hands are employees\" and moved on.";

        private static string Request(string text)
        {
            return CommonFunctions.DataContractSerialize(typeof(AbstractDoc), new AbstractDoc { Text = text });
        }

        // Job 8.
        [Fact]
        public void CCFFindsTheCitationsAndTheirParentTree()
        {
            CCFServiceClient client = new CCFServiceClient();

            // Both pinpoints come back as separate cites, in text order, and the statute is not
            // among them.
            Assert.Equal(new[] { "512 U.S. 901, 905", "512 U.S. 901, 910", "410 U.S. 113" },
                client.CallServer(Request(Text), new ProgressFormViewModel(), CancellationToken.None).Select(c => c.Cite));
            // The parent tree reduces the two pinpoints to one parent, so the result has two
            // entries: 512 U.S. 901 and 410 U.S. 113.
            Assert.Equal(new[] { "512 U.S. 901", "410 U.S. 113" },
                client.CallGetParentTreeCites(Request(Text), new ProgressFormViewModel(), CancellationToken.None).Select(c => c.Cite));
        }

        // Job 9.
        [Fact]
        public void CQFindsTheQuotations()
        {
            List<Dakota.Common.Quotation> quotations = new CQServiceClient().CallServer(Request(Text), new ProgressFormViewModel());

            // Assert.Single fails unless exactly one quotation is found.
            Assert.Equal("seasonal hands are employees", Assert.Single(quotations).Text);
        }

        // Job 10.
        [Fact]
        public void ExecuteProcessDocMarksTheCitations()
        {
            string processed = new DakotaServiceClient().ExecuteProcessDoc("<Doc>See 410 U.S. 113 and 29 U.S.C. § 203.</Doc>");

            // Each cite is wrapped in a cite element in place; the rest of the XML is unchanged.
            Assert.Equal("<Doc>See <cite>410 U.S. 113</cite> and <cite>29 U.S.C. § 203</cite>.</Doc>", processed);
        }

        // Job 11: with the signal preference, "onetouchccf" asks for the signals too.
        [Fact]
        public void ProcessCitationsFindsTheCitationsWithSignalsWhenAsked()
        {
            AbstractDoc document = new AbstractDoc { Text = Text };
            DakotaServiceClient client = new DakotaServiceClient();

            // The first call runs before the signal flag is set and passes null for the progress
            // view model.
            List<DocToolsCite> plain = client.ProcessCitations(document, "OneTouchCCF", null);
            Preferences.Current.IsCcfShepSignal = true;
            try
            {
                List<DocToolsCite> signalled = client.ProcessCitations(document, "OneTouchCCF", new ProgressFormViewModel());

                Assert.Equal(3, plain.Count);
                Assert.All(plain, c => Assert.Null(c.Signal));
                // One signal per cite, in text order: both pinpoints of 512 U.S. 901 get Warning
                // and 410 U.S. 113 gets NoInfo.
                Assert.Equal(new[] { "Warning", "Warning", "NoInfo" }, signalled.Select(c => c.Signal));
            }
            finally
            {
                // Preferences.Current is shared, so the flag is put back even when an assert
                // fails, or later tests would ask for signals too.
                Preferences.Current.IsCcfShepSignal = false;
            }
        }

        // Job 12.
        [Fact]
        public void FindEntitiesAndCitationsKeepsTheLsaData()
        {
            // This call takes the full endpoint URL, built from the base class's ServiceUrl,
            // instead of finding it itself.
            List<DocToolsCite> cites = new DakotaServiceClient().FindEntitiesAndCitations(ServiceUrl + "/ERRDService/Process/Entities",
                new ErrdDtRequest { DocumentText = Text }, new ProgressFormViewModel());

            Assert.Equal(3, cites.Count);
            // The statute is not among the three returned cites, yet it appears in the static
            // CitationsAndEntites text, which keeps the full response after the call.
            Assert.Contains("<Authority Type=\"Statute\" Cite=\"29 U.S.C. § 203\" Count=\"1\" />", DakotaServiceClient.CitationsAndEntites);
        }

        // Job 13.
        [Fact]
        public void TOAListsEachAuthorityWithItsCount()
        {
            string authorities = new TOAServiceClient().CallServer(Request(Text), new ProgressFormViewModel(), CancellationToken.None);

            // Count is 2 because both pinpoints fold into 512 U.S. 901.
            Assert.Contains("<Authority Type=\"Case\" Cite=\"512 U.S. 901\" Count=\"2\" />", authorities);
            Assert.Contains("<Authority Type=\"Case\" Cite=\"410 U.S. 113\" Count=\"1\" />", authorities);
        }

        // Job 16.
        [Fact]
        public void CitationDataAndSignalsOfADocument()
        {
            ERRDServiceClient client = new ERRDServiceClient();

            Assert.Contains("<Citation Cite=\"512 U.S. 901, 905\" DocumentId=\"doc-1001\" Title=\"Harlow v. Pine Ridge Mills\" />",
                client.GetCitationData(new CitationRequest { DocumentText = Text }));
            // The signal list uses its own text with two other cites, so each cite maps to exactly
            // one expected Value.
            string signals = client.GetShepardsSignalList(new CitationRequest { DocumentText = "See 530 U.S. 215 and 97 F.3d 442." });
            Assert.Equal("<Signals><Signal Cite=\"530 U.S. 215\" Value=\"Positive\" /><Signal Cite=\"97 F.3d 442\" Value=\"Neutral\" /></Signals>", signals);
        }

        // Job 17.
        [Fact]
        public void GetCitationsFindsTheDocumentsCited()
        {
            string terms = new ERRDServiceClient().GetCitations(new BackgroundRequest { DocumentText = Text });

            // Only 512 U.S. 901 maps to a document id, so the result holds a single LniTerm.
            Assert.Equal("<LniTerms><LniTerm Cite=\"512 U.S. 901\">doc-1001</LniTerm></LniTerms>", terms);
        }

        // Job 18.
        [Fact]
        public void GetCSRFullDocumentRetrievesTheDocument()
        {
            ERRDServiceClient client = new ERRDServiceClient();

            Assert.StartsWith("Quarry Workers Union v. Bell, 530 U.S. 215 (2000).", client.GetCSRFullDocument(new DocumentRequest { LniTerm = "doc-1002" }));
            // An unknown LniTerm gives this message string instead of an exception.
            Assert.Equal("Unable to retrieve document.", client.GetCSRFullDocument(new DocumentRequest { LniTerm = "doc-9999" }));
        }

        // Job 19.
        [Fact]
        public void GetCitationContextListsTheCitingDocuments()
        {
            string feed = new ERRDServiceClient().GetCitationContext("doc-1001");

            Assert.Contains("<entry><id>doc-1002</id><title>Quarry Workers Union v. Bell</title>", feed);
            Assert.Contains("<summary>The panel questioned the reach of 512 U.S. 901 for long-haul drivers who set their own routes.</summary>", feed);
        }

        // Job 20: the analysis runs as a job; a cancelled worker ends it with no result.
        [Fact]
        public void GetAnalyzeJobDataAnalyzesTheDocumentUnlessCancelled()
        {
            ERRDServiceClient client = new ERRDServiceClient();
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

            // With the worker not cancelled, the analysis carries both the cite signals and the
            // quotation.
            string analysis = client.GetAnalyzeJobData(Background(), CancellationToken.None, worker);
            Assert.Contains("<Citation Signal=\"Warning\">512 U.S. 901, 905</Citation>", analysis);
            Assert.Contains("<Quotation>seasonal hands are employees</Quotation>", analysis);

            worker.CancelAsync();
            // After CancelAsync the worker reports a pending cancellation, and the same call
            // returns null instead of a result.
            Assert.Null(client.GetAnalyzeJobData(Background(), CancellationToken.None, worker));

            // A job cancelled on the server, not by the worker, ends the polling too.
            string request = CommonFunctions.XmlSerialize(typeof(BackgroundRequest), Background());
            // The job is submitted through ServiceCall directly so that the test has its id to
            // cancel before any polling starts.
            string jobId = ((JobResponse)CommonFunctions.DeserializeObject(
                client.ServiceCall(ServiceUrl + "/ERRDService/Process/Background", "POST", "text/xml", request, Headers()).Output, typeof(JobResponse))).JobId;
            client.CancelErrdJob(jobId);
            Task<JobStatusResponse> polling = Task.Run(() => new AnalysisClient().Status(jobId));
            // Polling runs on a task with a 10000 ms limit, so a loop that never notices the
            // server-side cancel fails the test instead of hanging it.
            Assert.True(polling.Wait(10000));
            Assert.Equal((int)JobStatusEnum.Cancelled, polling.Result.ResponseCode);
        }

        /// <summary>
        /// Exposes GetJobStatus to the test and passes null as its second argument.
        /// </summary>
        private class AnalysisClient : ERRDServiceClient
        {
            public JobStatusResponse Status(string jobId)
            {
                return GetJobStatus(jobId, null);
            }
        }

        private static BackgroundRequest Background()
        {
            // Builds a new request for each call, with instrumentation data from
            // InstrumentationHelper.
            return new BackgroundRequest { DocumentText = Text, Instrumentationdata = InstrumentationHelper.PrepareInstrumentationDataRequest() };
        }
    }
}
