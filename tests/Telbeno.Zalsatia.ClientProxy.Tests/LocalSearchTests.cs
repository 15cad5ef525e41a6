/*
 * Tests the local search integration against the service configured by the constructor. The state
 * check sets the OR-filter preference as a side effect, and the filtered search depends on that.
 * The search returns rows, a result count and post-filter pods. The citation scorecard groups a
 * document's citing documents by how they treat it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telbeno.Zalsatia.Helper;
using Xunit;

namespace Telbeno.Zalsatia.ClientProxy.Tests
{
    public class LocalSearchTests : SignedInTest
    {
        public LocalSearchTests()
        {
            // xUnit builds a new instance for each test, so both preferences are reset before
            // every test. The base constructor has already signed in, so Tokens is filled by this
            // point.
            Preferences.Current.LsaFappUrl = ServiceUrl + "/lsa";
            Preferences.Current.LNSessionId = Tokens[1];
        }

        /// <summary>
        /// Builds one filter group whose details use each string as both display and value. For
        /// example, Filter("client", "Ferris Freight") gives a single detail with both fields set
        /// to "Ferris Freight".
        /// </summary>
        private static AndPostFilters Filter(string name, params string[] values)
        {
            return new AndPostFilters
            {
                FilterTitleValue = name,
                FilterDetailList = values.Select(v => new FilterDetail { FilterDetailDisplay = v, FilterDetailValue = v }).ToList()
            };
        }

        // Job 21: ready, with OR filters; Disabled where the app can't be reached.
        [Fact]
        public void GetLocalLsaStateAsksTheAppWhetherItIsReady()
        {
            Assert.Equal("Ready", LocalLSAIntegrationMgr.GetLocalLsaState());
            Assert.True(Preferences.Current.LsaORfilterEnabled);

            // Points the app URL at an address the test expects to be unreachable, so the state
            // falls back to Disabled and the OR flag is cleared.
            Preferences.Current.LsaFappUrl = "http://localhost:1/lsa";
            Assert.Equal("Disabled", LocalLSAIntegrationMgr.GetLocalLsaState());
            Assert.False(Preferences.Current.LsaORfilterEnabled);
        }

        // Job 22: filter groups narrow the search; with OR filters, any value of a group will do.
        [Fact]
        public void GetLocalLSASearchResultAppliesTheFilters()
        {
            // Called only for its side effect: it sets LsaORfilterEnabled, which lets the two
            // values in the type group match either way.
            LocalLSAIntegrationMgr.GetLocalLsaState();
            ObservableCollection<AndPostFilters> filters = new ObservableCollection<AndPostFilters>
            {
                Filter("type", "Cases", "Analytical Materials"),
                Filter("client", "Ferris Freight")
            };

            LocalLSASearchDocumentResponse result = LocalLSAIntegrationMgr.GetLocalLSASearchResult("seasonal", 1, 10, "date", filters);

            // Two documents are in the result because each has one of the two type values and also
            // the client value.
            Assert.Equal(2, result.props.resultcount);
            Assert.Equal(new[] { "doc-1004", "doc-1003" }, result.collections.results.collections.rows.Select(r => r.id));
            Pod types = result.collections.postfilters.collections.pods.Single(p => p.id == "type");
            // Sorted before comparing, because the test doesn't fix the order of pod items.
            Assert.Equal(new[] { "Analytical Materials", "Cases" }, types.collections.poditems.Select(i => i.props.value).OrderBy(v => v));
            // A type value that no "seasonal" document has leaves nothing, so the count is 0.
            Assert.Equal(0, LocalLSAIntegrationMgr.GetLocalLSASearchResult("seasonal", 1, 10, "date",
                new ObservableCollection<AndPostFilters> { Filter("type", "Statutes and Regulations") }).props.resultcount);
            // With null filters, only the text narrows the search. The rows come back in "date"
            // order.
            Assert.Equal(new[] { "doc-1004", "doc-1001", "doc-1005" },
                LocalLSAIntegrationMgr.GetLocalLSASearchResult("§ 203", 1, 10, "date", null).collections.results.collections.rows.Select(r => r.id));
        }

        // Job 23: how the documents that cite a document treat it.
        [Fact]
        public void GetLocalLsaCitationScorecardGroupsTheCitingDocuments()
        {
            // The blank " " id gets no scorecard of its own; Assert.Single below depends on that.
            LocalLSACiteScorecardList scorecards = LocalLSAIntegrationMgr.GetLocalLsaCitationScorecard(new Collection<string> { "doc-1001", " " });

            LsaCiteScorecarddetails details = Assert.Single(scorecards.CiteScoreList);
            Assert.Equal(2, details.CitationTotalCount);
            LsaCiteScorecard negative = details.CitationsList.Single(c => c.Name == "Negative");
            Assert.Equal(1, negative.CitationCount);
            LsaCitation citing = Assert.Single(negative.LsaCitationList);
            Assert.Equal("97 F.3d 442", citing.Cite);
            Assert.Equal("Dalton v. Ferris Freight", citing.Name);
            Assert.Equal("doc-1002", details.CitationsList.Single(c => c.Name == "Positive").LsaCitationList.Single().DocumentId);

            // When every id is empty or blank, CiteScoreList is null rather than an empty list.
            Assert.Null(LocalLSAIntegrationMgr.GetLocalLsaCitationScorecard(new Collection<string> { "", " " }).CiteScoreList);
        }
    }
}
