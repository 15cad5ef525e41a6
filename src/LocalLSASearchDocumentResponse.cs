/*
 * Classes that mirror the JSON tree returned by the local search endpoint and are filled by
 * DataContractJsonSerializer, which matches the JSON keys to these property names, so renaming a
 * property stops it from being filled. The tree runs from the response through collections to
 * postfilters, which hold pods of selectable items, and to results, which hold pagination, column
 * headers, page-size choices and rows of document properties. The numbered class names tell apart
 * the different shapes of props, data and collections found at different levels. The selection and
 * OR-filter flags are state for the display.
 */
using System.Collections.Generic;
using Telbeno.Zalsatia.Helper;

namespace Telbeno.Zalsatia.ClientProxy
{
    public class LocalLSASearchDocumentResponse
    {
        public string id { get; set; }
        public Data data { get; set; }
        public Collections collections { get; set; }
        public Props9 props { get; set; }
    }

    public class Data
    {
        public string queryparser { get; set; }
        public string nativesearch { get; set; }
    }

    public class Data2
    {
        public bool isexpanded { get; set; }
    }

    public class Props
    {
        /// <summary>
        /// The number of matching documents for this filter item, shown beside its display text.
        /// </summary>
        public int count { get; set; }
        /// <summary>
        /// The value that GetLSASearchXMLContent sends back as FilterDetailValue once the item is
        /// chosen.
        /// </summary>
        public string value { get; set; }
        public string display { get; set; }
    }

    public class Poditem
    {
        private bool _isSelected;

        public string id { get; set; }
        public Props props { get; set; }

        /// <summary>
        /// Selection state for the display. It starts false unless the JSON holds a matching key.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }
    }

	public class Collections3
    {
        public List<Poditem> poditems { get; set; }
    }

    public class Props2
    {
        public string value { get; set; }
        public int number { get; set; }
        public string title { get; set; }
        public int numfilteritems { get; set; }
    }

    public class Pod
    {
        bool _isOrFilter;

        public string id { get; set; }
        public Data2 data { get; set; }
        public Collections3 collections { get; set; }
        public Props2 props { get; set; }
        
        /// <summary>
        /// Returns true whenever the OR-filter preference is on, and stores that true value, so it
        /// stays true after the preference is cleared until the setter assigns false.
        /// </summary>
        public bool IsOrFilterEngine
        {
            get
            {
                if (Preferences.Current.LsaORfilterEnabled)
                {
                    _isOrFilter = true;
                }
                return _isOrFilter;
            }
            set 
            { 
                _isOrFilter = value;
            }
        }


    }

    public class Collections2
    {
        public List<Pod> pods { get; set; }
    }

    public class Props3
    {
        public string labeltext { get; set; }
    }

    public class Postfilters
    {
        public string id { get; set; }
        public Collections2 collections { get; set; }
        public Props3 props { get; set; }
    }

    public class Props4
    {
        public bool prevenabled { get; set; }
        public bool nextenabled { get; set; }
        public string display { get; set; }
        public int currentpage { get; set; }
        /// <summary>
        /// The page numbers offered for navigation, with currentpage marking the active one.
        /// </summary>
        public List<int> pages { get; set; }
    }

    public class Pagination
    {
        public string id { get; set; }
        public Props4 props { get; set; }
    }

    /// <summary>
    /// Has no members, so the data object of a header is read but none of its content is kept.
    /// </summary>
    public class Data3
    {
    }

    public class Props5
    {
        public string display { get; set; }
        /// <summary>
        /// Nullable, so a header with no sortable key can be told apart from one marked false.
        /// </summary>
        public bool? sortable { get; set; }
    }

    public class Header
    {
        public Data3 data { get; set; }
        public string id { get; set; }
        public Props5 props { get; set; }
    }

    public class Props6
    {
        /// <summary>
        /// Nullable for the same reason: a missing isselected stays null rather than false.
        /// </summary>
        public bool? isselected { get; set; }
    }

    public class Itemsperpage
    {
        public int id { get; set; }
        public Props6 props { get; set; }
    }

    public class Title
    {
        public string titletext { get; set; }
        /// <summary>
        /// The document id of a result row, alongside the URLs for its HTML view and linked icon.
        /// </summary>
        public string docid { get; set; }
        public string htmlurl { get; set; }
        public string vinaurl { get; set; }
        public string vinaicon { get; set; }
    }

    public class Props7
    {
        public string authorQuery { get; set; }
        public string matterQuery { get; set; }
        public string author { get; set; }
        public int num { get; set; }
        public Title title { get; set; }
        public string clientQuery { get; set; }
        public string client { get; set; }
        public string matter { get; set; }
        public string typeQuery { get; set; }
        public string teaser { get; set; }
        public string type { get; set; }
        public string date { get; set; }
    }

    public class Row
    {
        public string id { get; set; }
        public Props7 props { get; set; }
    }

    public class Collections4
    {
        public List<Pagination> pagination { get; set; }
        public List<Header> headers { get; set; }
        public List<Itemsperpage> itemsperpage { get; set; }
        public List<Row> rows { get; set; }
    }

    public class Props8
    {
        public string context { get; set; }
    }

    public class Results
    {
        public string id { get; set; }
        public Collections4 collections { get; set; }
        public Props8 props { get; set; }
    }

    /// <summary>
    /// Root of the reply's payload, splitting it into the filter panel (postfilters) and the result
    /// list (results).
    /// </summary>
    public class Collections
    {
        public Postfilters postfilters { get; set; }
        public Results results { get; set; }
    }
}
