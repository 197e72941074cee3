using System.Linq;
using Xunit;

namespace DiffAmpCalc.Tests
{
    public class CatalogueTests : LocatorTest
    {
        [Fact]
        public void ShippedCatalogueLoadsEveryPartTheCodeNames()
        {
            var ids = Locator.PartsList.PartsItemList.Select(p => p.PartId).ToArray();
            Assert.Equal(new[] { "AD8132", "AD8131", "AD8137", "AD8475", "AD8476", "ADA4927", "ADA4937", "ADA4938",
                "ADA4939", "ADA4950", "ADA4960", "LTC1992-1", "LTC1992-2", "LTC1992-5", "LTC1992-10" }, ids);
        }

        // One part of each kind: external Rf and Rg, internal resistors with gains, fixed input.
        [Theory]
        [InlineData("AD8132", "1", 180)]
        [InlineData("ADA4950", "1.0|2.0|3.0", 375)]
        [InlineData("ADA4960", "2|0", 1384.6)]
        public void EachKindOfPartComputes(string partId, string gains, double bandwidth)
        {
            var physics = Design(partId);

            Assert.Same(physics.SelectedPart, Locator.PartsList.PartsItemList.Single(p => p.PartId == partId));
            Assert.StartsWith(gains, string.Join("|", physics.InternalGains));
            Assert.Equal(1, physics.ActualGain, 2);
            Assert.Equal(bandwidth, physics.Max3dBBandwidth, 1);
            Assert.True(physics.VoltageNoise > 0);
        }
    }
}
