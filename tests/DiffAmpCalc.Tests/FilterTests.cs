/*
 * Drives the filter view model and reads the results back from the shared Physics. It checks that
 * a frequency that does not parse leaves Physics unchanged and that the session data round-trips.
 * It then measures how much enabling the filter lowers the second-harmonic figure.
 */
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
            // "not a number" fails TryParse, so Physics keeps the signal frequency it already had,
            // which is expected to be 1.
            Assert.Equal(1, physics.FilterSignalFrequency);
            Assert.Equal(20, double.Parse(filter.FormatData(physics.Filter3dBFrequency)));

            var saved = filter.GetSessionData();
            Assert.Equal(new[] { "FilterEnabled", "FilterPoles", "Filter3dBFrequency", "FilterSignalFrequency" }, saved.Keys);

            // A missing key would keep the current values, so getting back false and one pole
            // shows that a new Session's list carries both entries with those values.
            filter.PopulateFromSession(new Session().SessionList);
            Assert.False(physics.FilterEnabled);
            Assert.Equal(1, physics.FilterPoles);

            filter.PopulateFromSession(saved);
            Assert.True(physics.FilterEnabled);
            Assert.Equal(3, physics.FilterPoles);
            Assert.Equal(20, physics.Filter3dBFrequency);

            // At 18 Hz the three poles take 30 * log10(1 + (36 / 20)^2) = 18.8 dB off the second
            // harmonic.
            physics.FilterSignalFrequency = 18;
            // The text before '/' in HD2_HD3 is read as the second-harmonic figure, as a whole
            // number.
            var filtered = int.Parse(physics.HD2_HD3.Split('/')[0]);
            physics.FilterEnabled = false;
            physics.FilterSignalFrequency = 18;
            // The allowed range of 18 to 20 brackets the 18.8 dB traced above and leaves room for
            // both figures being whole numbers.
            Assert.InRange(filtered - int.Parse(physics.HD2_HD3.Split('/')[0]), 18, 20);
        }
    }
}
