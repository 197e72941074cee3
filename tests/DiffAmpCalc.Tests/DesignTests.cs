using System.Linq;
using System.Threading.Tasks;
using DiffAmpCalc.Models;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace DiffAmpCalc.Tests
{
    /// <summary>Typed values, the gain network, the tolerance series and the source.</summary>
    public class DesignTests : LocatorTest
    {
        [Fact]
        public void PrefixedValuesReachPhysicsAndRecalculate()
        {
            var physics = Design("AD8132");

            Assert.True(Conversion.CheckValidPrefix("1k"));
            physics.MidRG = Conversion.ConvertValue("1k");
            Assert.Equal(1000, physics.MidRG);
            Assert.Equal(1000, physics.OutputRF);

            physics.OutputVCC = Conversion.ConvertValue("4500m");
            Assert.Equal(4.5, physics.OutputVCC);
            physics.PositiveSourceRes = Conversion.ConvertValue("1.2M");
            Assert.Equal(1.2e6, physics.PositiveSourceRes);
            Assert.Equal("1.2M", Conversion.AddPrefix(physics.PositiveSourceRes.ToString()));
            Assert.Equal("G", EngineeringScaling.getPrefix(9));

            // Text that is neither a number nor a prefixed number is not taken.
            Assert.False(Conversion.CheckValidPrefix("12x"));
            Assert.False(Conversion.CheckValidPrefix("1k2k"));
        }

        [Fact]
        public void GainNetworkForExternalAndInternalResistorParts()
        {
            var physics = Design("AD8132");
            physics.TargetGain = 2;
            Assert.Equal(698, physics.OutputRF);
            Assert.Equal(2, physics.ActualGain, 1);
            // A gain of zero is not a gain: the design stays as it was.
            physics.TargetGain = 0;
            Assert.Equal(698, physics.OutputRF);

            Select("ADA4950");
            physics.TargetGain = 1;
            Assert.Equal(new[] { "1.0", "2.0", "3.0" }, physics.InternalGains);
            // The gain selector sets the target gain to the chosen entry.
            physics.TargetGain = double.Parse(physics.InternalGains[1]);
            Assert.Equal(600, physics.MidRG);
            Assert.Equal(2, physics.ActualGain, 3);
            physics.TargetGain = double.Parse(physics.InternalGains[2]);
            Assert.Equal(400, physics.MidRG);
            Assert.Equal(3, physics.ActualGain, 3);

            // A type "2" part: Rg is solved from the gain and the differential load across 150 ohms.
            Select("ADA4960");
            physics.OutputRDiff = 200;
            physics.OutputLoad = OutputLoadType.Differential;
            physics.TargetGain = 2;
            Assert.Equal(64.9, physics.MidRG);
            // Driven differentially, an Rg of 20 ohms gives 4.7 * 150 / (20 + 35.5).
            physics.OutputLoad = OutputLoadType.None;
            physics.Topology = new TopologyInfo(TopologyType.Differential, CouplingType.Direct, false);
            physics.MidRG = 20;
            Assert.Equal(12.7, physics.TargetGain, 2);
        }

        [Fact]
        public void ToleranceSeriesSnapRgAndTheStepStaysOnTheNewSeries()
        {
            var physics = Design("AD8132");
            var typed = 1234;
            var expected = new[] { (ToleranceType.E24, 1200.0), (ToleranceType.E48, 1210.0), (ToleranceType.E96, 1240.0),
                (ToleranceType.E192, 1230.0), (ToleranceType.T2SF, 1150.0), (ToleranceType.Exact, 1234.0) };
            foreach (var (tolerance, snapped) in expected)
            {
                physics.Tolerance = tolerance;
                physics.MidRG = typed;
                Assert.Equal(snapped, physics.MidRG);
            }

            physics.Tolerance = ToleranceType.E96;
            physics.MidRG = 348;
            physics.Tolerance = ToleranceType.T2SF;
            Assert.Equal(365, physics.MidRG);
            // The Rg step buttons ask for the value one tag up or down.
            Assert.Equal(422, physics.GetScrollValue(physics.MidRG, physics.RgScrollTag + 1, false));
            Assert.Equal(316, physics.GetScrollValue(physics.MidRG, physics.RgScrollTag - 1, false));
        }

        [Fact]
        public void TerminationAndTheveninChangeTheSource()
        {
            var physics = Design("AD8132");
            Assert.True(physics.SourceRTP >= 1e11);
            Assert.Equal(464, physics.InputRes, 0);

            physics.Topology = new TopologyInfo(TopologyType.SingleEnded, CouplingType.Direct, true);
            Assert.Equal(54.9, physics.SourceRTP, 1);
            Assert.Equal(54.9, physics.SourceRTN, 1);
            Assert.Equal(50, physics.InputRes, 0);

            physics.AltTerm = true;
            Assert.Equal(26.2, physics.NegativeSourceRes, 1);
            Assert.True(physics.NegativeVSDC < physics.PositiveVSDC);
        }

        [Fact]
        public async Task TerminatedSourceResistanceIsLoweredToWhatTheInputCanMatch()
        {
            var physics = Design("AD8132");
            physics.Topology = new TopologyInfo(TopologyType.SingleEnded, CouplingType.Direct, true);

            // A 1 ohm Rg cannot match 50 ohms: the source resistance steps down toward 2 ohms.
            physics.MidRG = 1;
            Assert.InRange(physics.PositiveSourceRes, 1, 2);

            // Below 2 ohms nothing is lowered, and the design returns.
            physics.PositiveSourceRes = 1.5;
            Assert.Equal(1.5, physics.PositiveSourceRes);

            // A high source resistance is lowered within one recalculation.
            physics.MidRG = 348;
            var recalculations = 0;
            Messenger.Default.Register<NotificationMessage<Physics>>(this, m => { if (m.Notification.StartsWith("Recalculate")) recalculations++; });
            physics.PositiveSourceRes = 10000;
            Assert.Equal(696, physics.PositiveSourceRes);
            Assert.Equal(1, recalculations);

            // A type "2" part's input is 5k, so a 10k source comes down to 5k and the design returns.
            Select("ADA4960");
            var lowered = Task.Run(() => physics.PositiveSourceRes = 10000);
            Assert.Same(lowered, await Task.WhenAny(lowered, Task.Delay(10000)));
            Assert.Equal(5000, physics.PositiveSourceRes);
        }
    }
}
