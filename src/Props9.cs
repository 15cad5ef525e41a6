/*
 * Carries a search type, its search terms and a result count as three settable properties, with no
 * logic of its own.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telbeno.Zalsatia.ClientProxy
{
    public class Props9
    {
        public string type
        {
            get;
            set;
        }

        public string searchterms
        {
            get;
            set;
        }

        public int resultcount
        {
            get;
            set;
        }

    }
}
