/*
 * Groups scorecards under one DocId in an ObservableCollection; CitationTotalCount is a separate
 * settable value, not derived from CitationsList.
 */
using System.Collections.ObjectModel;

namespace Telbeno.Zalsatia.ClientProxy
{
    public class LsaCiteScorecarddetails
    {
        public string DocId
        {
            get;
            set;
        }

        public int CitationTotalCount
        {
            get;
            set;
        }

        public ObservableCollection<LsaCiteScorecard> CitationsList
        {
            get; set;
        }
    }
}
