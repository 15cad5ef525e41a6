/*
 * Models one group of post-filters for the local search: a group title, the value sent as the
 * filter name, and a list of choices, each with a text to display and a value to send.
 */
namespace Telbeno.Zalsatia.ClientProxy
{
    using System;
    using System.Collections.Generic;

    public class AndPostFilters
    {
        public string FilterTitle { get; set; }
        public string FilterTitleValue { get; set; }

        string _filterDetail = string.Empty;
        public string FilterDetails
        {
            get
            {
                if (FilterDetailList.Count > 0)
                {
                    _filterDetail = string.Empty;
                    foreach (FilterDetail filterDtl in FilterDetailList)
                    {
                        _filterDetail += filterDtl.FilterDetailDisplay + "|";
                    }
                    _filterDetail = _filterDetail.TrimEnd('|');

                    // The display texts are joined with "|", and each "|" is then turned into " Or
                    // ", so choices "A" and "B" give "A Or B". An empty list gives an empty
                    // string.
                    return _filterDetail.Replace("|", " Or ");
                }
                else
                    return string.Empty;
            }

            set
            {
                _filterDetail = value;
            }
        }

        public List<FilterDetail> FilterDetailList { get; set; }
    }

    public class FilterDetail
    {
        public string FilterDetailDisplay { get; set; }
        public string FilterDetailValue { get; set; }
    }
}
