using System.Collections.Generic;
using Talrelia.Modules.PersonRegistrationModule;
using Xunit;

namespace PersonRegistration.Tests
{
    public class SortingTests
    {
        // The comparison behind every register column sorter: numbers inside text sort by value.
        [Fact]
        public void ColumnValuesWithNumbersSortByNumberValue()
        {
            var values = new List<string> { "Room 10", "Table 2 Row 10", "Room 9", "", "Room 100", "Table 2 Row 9", "Room 10b", "Room 10a" };

            values.Sort(SortHelpers.AlphanumericCompare);

            Assert.Equal(new[] { "Room 9", "Room 10", "Room 10a", "Room 10b", "Room 100", "Table 2 Row 9", "Table 2 Row 10", "" }, values);
        }
    }
}
