using DiffAmpCalc.Models;
using Xunit;

namespace DiffAmpCalc.Tests
{
    public class ToleranceTests : LocatorTest
    {
        [Fact]
        public void ExactKeepsRgAsTypedWhileE96SnapsIt()
        {
            var physics = Design("AD8132");

            Locator.Physics.Tolerance = ToleranceType.Exact;
            physics.MidRG = 1234;
            Assert.Equal(1234, physics.MidRG);

            physics.Tolerance = ToleranceType.E96;
            physics.MidRG = 1234;
            Assert.Equal(1240, physics.MidRG);
        }
    }
}
