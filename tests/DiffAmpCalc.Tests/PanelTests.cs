/*
 * Checks that the noise and analysis panels show formatted figures for a chosen part and update
 * them when the shared physics object changes temperature, gain or the AltN flag, whether the
 * change comes through a panel or through the object Design returns.
 */
using Xunit;

namespace DiffAmpCalc.Tests
{
    /// <summary>The noise and analysis panels.</summary>
    public class PanelTests : LocatorTest
    {
        [Fact]
        public void NoisePanelShowsTheFiguresAndFollowsTheTemperature()
        {
            // The panel is fetched before Design is called, yet the asserts below see the chosen
            // part's figures, so it must follow later changes to shared state.
            var noise = Locator.Noise;
            var physics = Design("AD8132");
            Assert.Equal("16.0", noise.VoltageNoise);
            Assert.Equal("0.6", noise.CurrentNoiseMinus);
            Assert.Equal("3.4", noise.GainResistorsNoise);
            Assert.Equal("0.0", noise.VocmNoise);

            // The text is parsed and pushed into physics, and the resistor noise rises from 3.4 to
            // 3.9.
            noise.AmbientTemperature = "125";
            Assert.Equal(125, physics.AmbientTemperature);
            Assert.Equal("3.9", noise.GainResistorsNoise);
            Assert.False(noise.WarningBorderTemp);

            // Text that does not parse stays in the box; Physics keeps its temperature.
            noise.AmbientTemperature = "hot";
            Assert.Equal("hot", noise.AmbientTemperature);
            Assert.Equal(125, physics.AmbientTemperature);
            // 150 raises the warning where 125 did not.
            noise.AmbientTemperature = "150";
            Assert.True(noise.WarningBorderTemp);
        }

        [Fact]
        public void AnalysisPanelShowsFiguresHidesDistortionAtHighGainUnlessAltN()
        {
            var analysis = Locator.Analysis;
            var physics = Design("AD8132");
            Assert.Equal("180", analysis.Max3dBBandwidth);
            Assert.Equal("5.000", analysis.DifferentialOutputSwing);
            Assert.Equal("76", analysis.SNR);
            Assert.Equal("93/99", analysis.HD2_HD3);
            Assert.Equal("12.3", analysis.ENOB);

            // Gain 5 cuts bandwidth from 180 to 60.0 and hides every distortion figure.
            physics.TargetGain = 5;
            Assert.Equal("60.0", analysis.Max3dBBandwidth);
            Assert.Equal("N/A", analysis.HD2_HD3);
            Assert.Equal("N/A", analysis.THD_SNDR);
            Assert.Equal("N/A", analysis.SFDR);
            Assert.Equal("N/A", analysis.ENOB);

            // With AltN set, distortion figures return at the same gain of 5.
            physics.DoAltNCommand = true;
            Assert.Equal("93/99", analysis.HD2_HD3);
            Assert.Equal("112", analysis.SFDR);

            // A part without distortion figures shows "N/A" whatever the gain.
            physics.DoAltNCommand = false;
            Select("AD8476");
            physics.TargetGain = 1;
            Assert.Equal("N/A", analysis.HD2_HD3);
            Assert.Equal("1.59", analysis.Max3dBBandwidth);
        }
    }
}
