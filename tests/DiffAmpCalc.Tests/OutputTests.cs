/*
 * Checks the figures that Physics and the power view model derive from a design: power and its
 * warning, the signal sets behind the graphs and their clipped colour, supply-range warnings and
 * guidance, and the input tracking, auto offset and auto align modes. Each test starts from
 * Design's values on a fresh locator and then changes single inputs. The last test listens on the
 * messenger and waits up to 30 seconds for AutoAlign's "AlignDone" notice before it reads the
 * result.
 */
using System.Drawing;
using System.Linq;
using System.Threading;
using DiffAmpCalc.Models;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace DiffAmpCalc.Tests
{
    /// <summary>Power, waveforms, warnings and guidance, tracking, offset and align.</summary>
    public class OutputTests : LocatorTest
    {
        [Fact]
        public void OutputLoadGivesPowerFiguresAndAHighPowerWarning()
        {
            var power = Locator.Power;
            var physics = Design("AD8132");
            // With no output load the total is 163. Adding a differential load raises it to 660
            // mW, which shows the power view model follows the same Physics.
            Assert.Equal(163, power.PowerTotal);

            physics.OutputLoad = OutputLoadType.Differential;
            Assert.Equal(660, power.PowerTotal);
            Assert.Equal("mW", power.PowerUnits);
            Assert.Equal(97.1, power.CurrentPlus);
            Assert.Equal("mA", power.CurrentUnits);
            Assert.False(power.WarningBorderPower);

            // 2 ohms across the outputs heats the junction past 150 degrees.
            physics.OutputRDiff = 2;
            Assert.Equal(7626, physics.PowerTotal);
            // The flag is what WarningBorderConverter turns into a red border.
            Assert.True(power.WarningBorderPower);
            Assert.Contains(WarningType.Power, physics.WarningArray);
        }

        [Fact]
        public void SignalSetsCarryTheWaveformsAndTheClippedColour()
        {
            var physics = Design("AD8132");
            physics.TargetGain = 2;
            var input = physics.InputSignalProperties;
            var output = physics.OutputSignalProperties;
            Assert.Equal(2.5, input.PlusChannel.VAC.Max(), 1);
            // The differential peak is expected to be exactly twice the plus output's peak, to six
            // decimals.
            Assert.Equal(2 * output.PlusChannel.VAC.Max(), output.DifferentialChannel.VAC.Max(), 6);
            Assert.Equal(KnownColor.Black, output.ChangeBGColor);

            // The graph keeps a copy to see what changed: it equals the set until the engine
            // fills the waveforms anew, or a supply that the source graph draws changes.
            var snapshot = new SignalPropertySet(output);
            Assert.True(output.Equals(snapshot));
            physics.PositiveVSPP = 5.2;
            Assert.False(output.Equals(snapshot));

            // A 12 V peak-to-peak source at a gain of 2 exceeds the ±5 V rails that Design sets,
            // so the output clips.
            physics.PositiveVSPP = 12;
            Assert.True(physics.IsOutputClipped);
            // Maroon marks a clipped output set, while the source set stays Black.
            Assert.Equal(KnownColor.Maroon, output.ChangeBGColor);
            Assert.Equal(KnownColor.Black, physics.SourceSignalProperties.ChangeBGColor);
            snapshot = new SignalPropertySet(output);
            // Cutting the plus waveform to its first three points makes Equals fail, so Equals
            // looks at the waveform data and not only at the colour.
            snapshot.PlusChannel.VAC = output.PlusChannel.VAC.Take(3).ToArray();
            Assert.False(output.Equals(snapshot));
            var source = new SignalPropertySet(physics.SourceSignalProperties);
            physics.OutputVCC = 6;
            Assert.False(physics.SourceSignalProperties.Equals(source));

            // A type "2" part, AC coupled, rides on VOCM: only the positive input clips (at 3.4 V),
            // so the output difference is that input less VOCM, times the gain.
            Select("ADA4960");
            physics.OutputVCC = 5;
            physics.OutputVOCM = 1;
            physics.Topology = new TopologyInfo(TopologyType.SingleEnded, CouplingType.AC, false);
            // The positive input clips at 3.4 V and VOCM is 1 V, which gives the 2.4. The gain
            // used is whatever TargetGain the ADA4960 selection left.
            Assert.Equal(1 + 2.4 * physics.TargetGain, output.DifferentialChannel.VAC.Max(), 2);
        }

        [Fact]
        public void SupplyOutsideThePartsRangeWarnsAndALowFeedbackGivesGuidance()
        {
            var physics = Design("AD8132");
            // Design's AD8132 values raise no warnings.
            Assert.Empty(physics.WarningArray);

            physics.OutputVCC = 7;
            Assert.Contains(WarningType.VsMax, physics.WarningArray);
            // The text is total supply, part and part maximum: OutputVCC 7 less OutputVEE −5 gives
            // 12.00, above the listed 11.00.
            Assert.Equal("12.00|AD8132|11.00", physics.WarningInfoVsMax);
            physics.OutputVCC = 1;
            // The supply is now 1 − 0 = 1 V, below the part's minimum.
            physics.OutputVEE = 0;
            Assert.Contains(WarningType.VsMin, physics.WarningArray);

            Select("AD8137");
            // At Design's 348 ohm Rg, AD8137 gets its own guidance, and an Rg of 2000 clears it.
            Assert.Equal(GuidanceType.AD8137, physics.Guidance);
            physics.MidRG = 2000;
            Assert.Equal(GuidanceType.None, physics.Guidance);
        }

        [Fact]
        public void InputTrackingAutoOffsetAndAutoAlign()
        {
            var physics = Design("AD8132");
            physics.Topology = new TopologyInfo(TopologyType.Differential, CouplingType.Direct, false);
            physics.NegativeVSPP = 2;

            physics.InputTracking = true;
            physics.PositiveVSDC = 1;
            // While tracking, the negative input takes the positive input's 5 V peak-to-peak and
            // its new 1 V DC.
            Assert.Equal(5, physics.NegativeVSPP);
            Assert.Equal(1, physics.NegativeVSDC);
            physics.InputTracking = false;
            // Turning tracking off brings back the negative input's own 2 V.
            Assert.Equal(2, physics.NegativeVSPP);

            physics.AutoOffset = true;
            Assert.Equal(-1.9, physics.PositiveVSDC, 1);
            physics.PositiveVSDC = 4;
            // While auto offset is on, PositiveVSDC is set to about −1.9 and held there, so the
            // typed 4 does not stay.
            Assert.Equal(-1.9, physics.PositiveVSDC, 1);
            physics.AutoOffset = false;

            physics.PositiveVSPP = 12;
            Assert.True(physics.IsOutputClipped);
            var done = new ManualResetEventSlim();
            Messenger.Default.Register<NotificationMessage<Physics>>(this, m => { if (m.Notification == "AlignDone") done.Set(); });
            physics.AutoAlign();
            Assert.True(done.Wait(30000));
            Assert.False(physics.IsOutputClipped);
            Assert.False(physics.IsInputClipped);
            // Alignment removed both clips by changing the source amplitude away from the 12 V set
            // above.
            Assert.NotEqual(12, physics.PositiveVSPP);
        }
    }
}
