/*
 * Checks the shipped parts catalogue: the parts it loads and their order, one unity-gain design
 * for each kind of part, and reading under a culture whose decimal mark is a comma. Each test
 * builds on LocatorTest's fresh locator and Design defaults. The last test rewrites the catalogue
 * file beside the assembly and restores its saved bytes and the thread culture in a finally block,
 * so a failed assert does not leave later tests with the altered file.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DiffAmpCalc.Models;
using Xunit;

namespace DiffAmpCalc.Tests
{
    public class CatalogueTests : LocatorTest
    {
        [Fact]
        public void ShippedCatalogueLoadsEveryPartTheCodeNames()
        {
            // Assert.Equal on arrays compares element by element, so the catalogue must yield
            // exactly these fifteen ids in this order.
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
            // The expected text only has to begin the joined gains: "2|0" also passes for "2|0.5",
            // and "1" passes for any list whose first entry starts with 1.
            Assert.StartsWith(gains, string.Join("|", physics.InternalGains));
            Assert.Equal(1, physics.ActualGain, 2);
            // Precision 1 rounds both sides to one decimal, so 1384.6 accepts anything that rounds
            // to it.
            Assert.Equal(bandwidth, physics.Max3dBBandwidth, 1);
            Assert.True(physics.VoltageNoise > 0);
        }

        [Fact]
        public void CatalogueReadsTheSameNumbersInAnyCultureAndSkipsOnlyARowThatDoesNotLoad()
        {
            var csv = Path.Combine(Path.GetDirectoryName(typeof(PartsList).Assembly.Location), "DiffAmpCalc.csv");
            var shipped = File.ReadAllBytes(csv);
            var lines = File.ReadAllLines(csv);
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // The added row goes after the first two lines. The written file has one line more
                // than lines, so expecting lines.Length parts means exactly one line of it yields
                // no part.
                File.WriteAllLines(csv, lines.Take(2).Concat(new[] { "AD9999,11,2.7" }).Concat(lines.Skip(2)));

                var physics = Design("AD8132");
                Assert.Equal(lines.Length, Locator.PartsList.PartsItemList.Count);
                // Under de-DE the '.' is a group separator, so a parse that followed the current
                // culture would not give 2.7.
                Assert.Equal(2.7, physics.SelectedPart.SupplyVsMin);
                Assert.Equal(0.6, physics.CurrentNoiseMinus, 1);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.WriteAllBytes(csv, shipped);
            }
        }
    }
}
