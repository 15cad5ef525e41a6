// Stand-in for the citation services (ERRD and Dakota), the dynamic UI service and version
// management: server jobs that find citations, quotations and entities in the text sent, and the
// direct citation, document and configuration calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Dakota.AbstractDocLibrary;
using Dakota.Common;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.Common;

namespace StandInService
{
    public partial class StandIn
    {
        private readonly Dictionary<string, Job> _jobs = new Dictionary<string, Job>();

        private class Job
        {
            public string Text;
            public bool Signal;
            public bool ParentTree;
            public int Polls;
            public JobStatusEnum Status = JobStatusEnum.InProgress;
        }

        private void AddJobRoutes()
        {
            Route("POST", "/ERRDService/Process/(CCF|CCF/ParentTree|DocumentQuotations|Entities|Background)", call => Submit(call, call[1]));
            Route("POST", "/ERRDService/Process/DocumentCitations/([^/]+)", call => Submit(call, call[1]));
            Route("GET", "/ERRDService/Job/([^/]+)/Status", call => WithJob(call, job =>
            {
                // A job is in progress at its first poll, and done at the next.
                if (job.Status == JobStatusEnum.InProgress && ++job.Polls > 1)
                {
                    job.Status = string.IsNullOrWhiteSpace(job.Text) ? JobStatusEnum.Failed : JobStatusEnum.Completed;
                }
                return Reply.Xml(new JobStatusResponse { Status = job.Status.ToString(), ResponseCode = (int)job.Status });
            }));
            Route("PUT", "/ERRDService/Job/([^/]+)/Status/(Cancelled)", call => WithJob(call, job =>
            {
                job.Status = JobStatusEnum.Cancelled;
                return Reply.Text(string.Empty);
            }));
            Route("DELETE", "/ERRDService/Job/([^/]+)", call => WithJob(call, job =>
            {
                _jobs.Remove(call[1]);
                return Reply.Text(string.Empty);
            }));
            Route("GET", "/ERRDService/DocumentCitations/([^/]+)", call => WithResult(call, job => StringElement(Cites(job.Text, job.Signal, job.ParentTree))));
            Route("GET", "/ERRDService/DocumentQuotations/([^/]+)", call => WithResult(call, job =>
                StringElement(Library.Quotations(job.Text).Select(q => new Quotation { Text = q }).ToList())));
            Route("GET", "/ERRDService/Entities/([^/]+)", call => WithResult(call, job => Reply.Xml(new ErrdDtResponse
            {
                LsaData = Authorities(job.Text).ToString(SaveOptions.DisableFormatting),
                DtCite = CommonFunctions.DataContractSerialize(typeof(List<DocToolsCite>), Cites(job.Text, false, false))
            })));
            Route("GET", "/ERRDService/Background/([^/]+)", call => WithResult(call, job => Reply.Text(new XElement("Analysis",
                Library.CaseCites(job.Text).Select(c => new XElement("Citation", new XAttribute("Signal", Library.Signal(c)), c)),
                Library.Quotations(job.Text).Select(q => new XElement("Quotation", q))).ToString(SaveOptions.DisableFormatting))));

            Route("POST", "/ERRDService/GetCitation", call => Reply.Text(new XElement("Citations",
                Library.CaseCites(Library.DocumentText(call.Body)).Distinct().Select(cite =>
                {
                    Document document = Library.ByCite(cite);
                    return new XElement("Citation", new XAttribute("Cite", cite), new XAttribute("DocumentId", document == null ? string.Empty : document.Id),
                        new XAttribute("Title", document == null ? string.Empty : document.Title));
                })).ToString(SaveOptions.DisableFormatting)));
            Route("POST", "/ERRDService/GetShepardsSignalList", call => Reply.Text(new XElement("Signals",
                Library.CaseCites(Library.DocumentText(call.Body)).Distinct().Select(cite =>
                    new XElement("Signal", new XAttribute("Cite", cite), new XAttribute("Value", Library.Signal(cite))))).ToString(SaveOptions.DisableFormatting)));
            Route("POST", "/ERRDService/Background/Citation", call => Reply.Text(new XElement("LniTerms",
                Library.CaseCites(Library.DocumentText(call.Body)).Select(Library.ByCite).Where(d => d != null).Distinct()
                    .Select(d => new XElement("LniTerm", new XAttribute("Cite", d.Cite), d.Id))).ToString(SaveOptions.DisableFormatting)));
            Route("POST", "/ERRDService/Process/RetrieveFullDocument", call =>
            {
                Document document = Library.ById(call.DataContract<DocumentRequest>().LniTerm);
                return document == null ? Reply.Status(404) : Reply.Xml(new DocumentResponse { FullDocContent = document.Text });
            });
            Route("GET", "/ERRDService/citationcontext", call => Reply.Xml(new ServiceResponse { ResponseCode = 200, Output = CitationContext(call.Request.QueryString["documentid"]) }));
            Route("POST", "/DakotaService/ProcessDoc", call =>
            {
                // The document comes back with each citation marked.
                return Reply.DataContract(Library.MarkCitations(call.DataContract<string>()));
            });

            Route("GET", "/DynamicUIService/GetDUITemplate", call =>
            {
                string pageId = call.Request.QueryString["pageId"];
                return string.IsNullOrEmpty(pageId)
                    ? Reply.Status(400)
                    : Reply.Xml(new DUITemplateResponse { DUITemplate = new XElement("Page", new XAttribute("Id", pageId), new XElement("Title", "Page " + pageId)).ToString(SaveOptions.DisableFormatting) });
            });
            Route("POST", "/VersionMgmtService/configurationversion", call => Reply.Xml(new VcmResponse { ConfigurationVersion = call.Request.Headers["LmoVersion"] }));
            Route("POST", "/VersionMgmtService/lsafromconfig", call => string.IsNullOrEmpty(call.DataContract<LsaVcmRequest>().CustomerId)
                ? Reply.Status(400)
                : Reply.Xml(new LsaVcmResponse { LsaFappUrl = call.Request.Url.GetLeftPart(UriPartial.Authority) + "/lsa" }));
        }

        private Reply Submit(Call call, string operation)
        {
            string id = Guid.NewGuid().ToString("N");
            _jobs[id] = new Job
            {
                Text = Library.DocumentText(call.Body),
                Signal = operation.EndsWith("_Signal", StringComparison.OrdinalIgnoreCase),
                ParentTree = operation.EndsWith("ParentTree", StringComparison.OrdinalIgnoreCase)
            };
            return Reply.Xml(new JobResponse { JobId = id });
        }

        private Reply WithJob(Call call, Func<Job, Reply> answer)
        {
            Job job;
            return _jobs.TryGetValue(call[1], out job) ? answer(job) : Reply.Status(404);
        }

        private Reply WithResult(Call call, Func<Job, Reply> answer)
        {
            return WithJob(call, job => job.Status == JobStatusEnum.Completed ? answer(job) : Reply.Status(409));
        }

        /// <summary>
        /// A result as a WCF service writes a string: the serialized value inside a string element.
        /// </summary>
        private static Reply StringElement(object result)
        {
            return Reply.DataContract(CommonFunctions.DataContractSerialize(result.GetType(), result));
        }

        /// <summary>
        /// The citations of a text; for a parent tree, each cited authority once, without pin cites.
        /// </summary>
        private static List<DocToolsCite> Cites(string text, bool signal, bool parentTree)
        {
            IEnumerable<string> cites = Library.CaseCites(text);
            if (parentTree)
            {
                cites = cites.Select(Library.ParentCite).Distinct();
            }
            return cites.Select(c => new DocToolsCite { Cite = c, Signal = signal ? Library.Signal(c) : null }).ToList();
        }

        /// <summary>
        /// The table of authorities of a text: each case and statute, and how often it is cited.
        /// </summary>
        private static XElement Authorities(string text)
        {
            return new XElement("Authorities",
                Library.CaseCites(text).GroupBy(Library.ParentCite).Select(g => Authority("Case", g.Key, g.Count()))
                .Concat(Library.Statutes(text).GroupBy(s => s).Select(g => Authority("Statute", g.Key, g.Count()))));
        }

        private static XElement Authority(string type, string cite, int count)
        {
            return new XElement("Authority", new XAttribute("Type", type), new XAttribute("Cite", cite), new XAttribute("Count", count));
        }

        /// <summary>
        /// An Atom feed with one entry for each document that cites the document, and the
        /// sentence that cites it.
        /// </summary>
        private static string CitationContext(string documentId)
        {
            XNamespace atom = "http://www.w3.org/2005/Atom";
            Document cited = Library.ById(documentId);
            return new XElement(atom + "feed",
                new XElement(atom + "title", "Citation context of " + documentId),
                cited == null ? null : Library.CitingReferences(cited).Select(r => new XElement(atom + "entry",
                    new XElement(atom + "id", r.Item1.Id),
                    new XElement(atom + "title", r.Item1.Title),
                    new XElement(atom + "summary", r.Item2)))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
