// Stand-in for the local search app: its status, a search with filters over the documents
// shipped beside the stand-in, and cite scorecards, in the JSON shapes that the client reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Telbeno.Zalsatia.ClientProxy;
using Telbeno.Zalsatia.Common;

namespace StandInService
{
    public partial class StandIn
    {
        private static readonly string[] FilterNames = { "type", "author", "client" };

        private void AddLocalSearchRoutes()
        {
            TelbenoConfiguration settings = TelbenoConfiguration.TelbenoConfigurationInstance;
            Route("GET", "/lsa" + settings.GetSingleValue("LSAFAppAuthurl"), call =>
            {
                bool enabled = !string.IsNullOrEmpty(call.Request.QueryString["LNSessionId"]);
                return Json(new LSAStatusData
                {
                    props = new LSAStatusProps
                    {
                        enabled = enabled,
                        searchEngine = new LSASearchEngine { status = LSAState.Ready.ToString(), options = new LSASearchEngineOptions { OR_FILTERS = true } }
                    }
                });
            }, signedIn: false);
            Route("POST", "/lsa" + settings.GetSingleValue("LSAFAppSearchurl"), call => Json(Search(XElement.Parse(call.Body))), signedIn: false);
            Route("GET", "/lsa" + settings.GetSingleValue("LSAFAppCiteScoreurl"), call =>
            {
                Dictionary<string, object> scorecards = new Dictionary<string, object>();
                foreach (Document cited in (call.Request.QueryString.GetValues("id") ?? new string[0]).Select(Library.ById).Where(d => d != null))
                {
                    Dictionary<string, object> scorecard = new Dictionary<string, object>();
                    List<Tuple<Document, string>> references = Library.CitingReferences(cited).ToList();
                    scorecard["citations"] = references.Count;
                    foreach (IGrouping<string, Tuple<Document, string>> treatment in references.GroupBy(r => Library.Treatment(r.Item2)))
                    {
                        scorecard[treatment.Key] = new Dictionary<string, object>
                        {
                            { "count", treatment.Count() },
                            { "references", treatment.Select(r => new Dictionary<string, object>
                                {
                                    { "cite", string.IsNullOrEmpty(r.Item1.Cite) ? r.Item1.Title : r.Item1.Cite },
                                    { "docid", r.Item1.Id },
                                    { "name", r.Item1.Title }
                                }).ToArray() }
                        };
                    }
                    scorecards[cited.Id] = scorecard;
                }
                return new Reply { ContentType = "application/json", Body = new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "scorecards", scorecards } }) };
            }, signedIn: false);
        }

        /// <summary>
        /// Runs a search request: every word of the query in the document, and every filter group
        /// met (a group is met by any one of its filters).
        /// </summary>
        private static LocalLSASearchDocumentResponse Search(XElement request)
        {
            string query = (string)request.Descendants("q").FirstOrDefault() ?? string.Empty;
            int start = Math.Max(1, (int?)request.Descendants("start").FirstOrDefault() ?? 1);
            int perPage = Math.Max(1, (int?)request.Descendants("num").FirstOrDefault() ?? 10);
            string orderBy = (string)request.Descendants("orderby").FirstOrDefault();

            List<List<XElement>> groups = request.Descendants("andfilter").Elements()
                .Select(e => e.Name == "orfilter" ? e.Elements("filter").ToList() : new List<XElement> { e }).ToList();
            string[] words = query.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            List<Document> found = Library.Documents
                .Where(d => words.All(w => (d.Title + " " + d.Text).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                .Where(d => groups.All(g => g.Any(f => string.Equals(Field(d, (string)f.Attribute("name")), (string)f.Attribute("value"), StringComparison.OrdinalIgnoreCase))))
                .ToList();
            found = orderBy == "date" ? found.OrderByDescending(d => d.Date).ToList()
                : orderBy == "title" ? found.OrderBy(d => d.Title).ToList()
                : found;

            int pages = (found.Count + perPage - 1) / perPage;
            int page = (start - 1) / perPage + 1;
            return new LocalLSASearchDocumentResponse
            {
                id = "search",
                data = new Data { queryparser = "Boolean", nativesearch = query },
                props = new Props9 { type = "search", searchterms = query, resultcount = found.Count },
                collections = new Collections
                {
                    postfilters = new Postfilters
                    {
                        id = "postfilters",
                        props = new Props3 { labeltext = "Narrow by" },
                        collections = new Collections2
                        {
                            pods = FilterNames.Select((name, number) =>
                            {
                                List<Poditem> items = found.GroupBy(d => Field(d, name)).Where(g => !string.IsNullOrEmpty(g.Key))
                                    .Select(g => new Poditem { id = g.Key, props = new Props { count = g.Count(), value = g.Key, display = g.Key } }).ToList();
                                return new Pod
                                {
                                    id = name,
                                    data = new Data2 { isexpanded = true },
                                    props = new Props2 { value = name, number = number, title = char.ToUpperInvariant(name[0]) + name.Substring(1), numfilteritems = items.Count },
                                    collections = new Collections3 { poditems = items }
                                };
                            }).ToList()
                        }
                    },
                    results = new Results
                    {
                        id = "results",
                        props = new Props8 { context = query },
                        collections = new Collections4
                        {
                            rows = found.Skip(start - 1).Take(perPage).Select((d, i) => new Row
                            {
                                id = d.Id,
                                props = new Props7
                                {
                                    num = start + i,
                                    title = new Title { titletext = d.Title, docid = d.Id },
                                    teaser = d.Text.Length > 120 ? d.Text.Substring(0, 120) + "..." : d.Text,
                                    type = d.Type,
                                    date = d.Date,
                                    author = d.Author,
                                    client = d.Client,
                                    matter = d.Matter
                                }
                            }).ToList(),
                            pagination = new List<Pagination>
                            {
                                new Pagination
                                {
                                    id = "pagination",
                                    props = new Props4
                                    {
                                        currentpage = page,
                                        pages = Enumerable.Range(1, pages).ToList(),
                                        prevenabled = page > 1,
                                        nextenabled = page < pages,
                                        display = "Page " + page + " of " + pages
                                    }
                                }
                            }
                        }
                    }
                }
            };
        }

        private static string Field(Document document, string name)
        {
            switch (name)
            {
                case "type": return document.Type;
                case "author": return document.Author;
                case "client": return document.Client;
                case "matter": return document.Matter;
                default: return null;
            }
        }

        private static Reply Json(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                return new Reply { ContentType = "application/json", Body = Encoding.UTF8.GetString(stream.ToArray()) };
            }
        }
    }
}
