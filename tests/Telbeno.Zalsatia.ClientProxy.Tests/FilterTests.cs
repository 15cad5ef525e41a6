/*
 * One test of AndPostFilters.FilterDetails, which joins the FilterDetailDisplay values (not
 * FilterDetailValue) with " Or " and gives an empty string for an empty list.
 */
using System.Collections.Generic;
using Telbeno.Zalsatia.ClientProxy;
using Xunit;

namespace Telbeno.Zalsatia.ClientProxy.Tests
{
    public class FilterTests
    {
        // Job 27: a filter group shows its values joined with " Or ".
        [Fact]
        public void FilterDetailsJoinsTheDisplayValuesWithOr()
        {
            AndPostFilters filters = new AndPostFilters
            {
                FilterDetailList = new List<FilterDetail>
                {
                    new FilterDetail { FilterDetailDisplay = "Cases", FilterDetailValue = "cases" },
                    new FilterDetail { FilterDetailDisplay = "Statutes", FilterDetailValue = "statutes" }
                }
            };

            // Two details give "Cases Or Statutes": the separator goes only between values.
            Assert.Equal("Cases Or Statutes", filters.FilterDetails);
            Assert.Equal(string.Empty, new AndPostFilters { FilterDetailList = new List<FilterDetail>() }.FilterDetails);
        }
    }
}
