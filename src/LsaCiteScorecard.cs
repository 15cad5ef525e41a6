/*
 * Plain data holder for one scorecard entry and its citations. CitationCount is set independently
 * of LsaCitationList and is not computed from it, so the two can disagree.
 */
using System.Collections.Generic;

namespace Telbeno.Zalsatia.ClientProxy
{
    public class LsaCiteScorecard
    {
        public string DocId
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string CitationImage
        {
            get;
            set;
        }

        public int CitationCount
        {
            get;
            set;
        }
        public List<LsaCitation> LsaCitationList
        {
            get;
            set;
        }
    }
}
