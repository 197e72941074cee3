using DiffAmpCalc.Models;
using Xunit;

namespace DiffAmpCalc.Tests
{
    public class FilterTests : LocatorTest
    {
        [Fact]
        public void FilterChoicesReachPhysicsAndComeBackFromASession()
        {
            var physics = Design("AD8132");
            var filter = Locator.Filter;

            filter.FilterEnabled = true;
            filter.FilterPoles = 3;
            filter.Filter3dBFrequency = "20";
            filter.FilterSignalFrequency = "not a number";

            Assert.True(physics.FilterEnabled);
            Assert.Equal(3, physics.FilterPoles);
            Assert.Equal(20, physics.Filter3dBFrequency);
            Assert.Equal(1, physics.FilterSignalFrequency);
            Assert.Equal(20, double.Parse(filter.FormatData(physics.Filter3dBFrequency)));

            var saved = filter.GetSessionData();
            Assert.Equal(new[] { "FilterEnabled", "FilterPoles", "Filter3dBFrequency", "FilterSignalFrequency" }, saved.Keys);

            filter.PopulateFromSession(new Session().SessionList);
            Assert.False(physics.FilterEnabled);
            Assert.Equal(1, physics.FilterPoles);

            filter.PopulateFromSession(saved);
            Assert.True(physics.FilterEnabled);
            Assert.Equal(3, physics.FilterPoles);
            Assert.Equal(20, physics.Filter3dBFrequency);
        }
    }
}
