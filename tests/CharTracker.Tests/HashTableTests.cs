using CharTracker;
using Xunit;

namespace CharTracker.Tests
{
    // HashTable holds the layout's settings and a panel's custom string (key=value pairs).
    public class HashTableTests
    {
        [Fact]
        public void LookupFindsTheFirstPairAndNullForAMissingKey()
        {
            HashTable settings = new HashTable();
            settings.Add("ZoomLevel", "100");
            settings.Add("ShowPageNumbers", "True");
            settings.Add("ZoomLevel", "150");

            Assert.Equal("100", settings.Lookup("ZoomLevel"));
            Assert.Null(settings.Lookup("PersonalizedData"));
        }
    }
}
