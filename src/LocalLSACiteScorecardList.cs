/*
 * Holds a list of scorecard details in an ObservableCollection, which raises change notifications;
 * the property is null until set.
 */
using System.Collections.ObjectModel;

namespace Telbeno.Zalsatia.ClientProxy
{
    public class LocalLSACiteScorecardList
    {
        public ObservableCollection<LsaCiteScorecarddetails> CiteScoreList
        {
            get;
            set;
        }

    }
}
