/*
 * Runs the session service through save, exist, list, load and delete on a uniquely named session,
 * and checks that feeding a default Session's list into the noise and filter panels resets the
 * shared physics values.
 */
using System;
using System.Configuration;
using System.IO;
using DiffAmpCalc.Models;
using Xunit;

namespace DiffAmpCalc.Tests
{
    public class SessionTests : LocatorTest
    {
        [Fact]
        public void SessionServiceSavesListsLoadsAndDeletesInTheSettingsFolder()
        {
            // The folder App creates at start, from the shipped settings.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                + ConfigurationManager.AppSettings["RALDARENDirectory"] + ConfigurationManager.AppSettings["SessionSaveDirectory"]);
            var service = Locator.SessionService;
            // The GUID suffix keeps the name apart from other saved sessions.
            var name = "test-" + Guid.NewGuid().ToString("N");

            Assert.False(service.Exists(name, ""));
            service.Save(new Session().SessionList, name, "");
            Assert.True(service.Exists(name, ""));
            Assert.Contains(name, service.Enumerate("AutoSave"));
            // Enumerate leaves out the name it is passed, so the new session appears under
            // AutoSave but not under its own name.
            Assert.DoesNotContain(name, service.Enumerate(name));
            Assert.Equal("AD8132", service.Load(name, "")["SelectedPartId"]);

            service.Delete(name, "");
            Assert.False(service.Exists(name, ""));
            Assert.DoesNotContain(name, service.Enumerate("AutoSave"));
        }

        [Fact]
        public void ResetToDefaultsFillsNoiseAndFilterWithTerminationNoiseOn()
        {
            var physics = Design("AD8132");
            var noise = Locator.Noise;
            var filter = Locator.Filter;
            // These changes move away from the defaults, giving the reset something to undo.
            noise.IncludeTerminationResistors = false;
            filter.FilterEnabled = true;
            filter.FilterPoles = 4;

            var defaults = new Session().SessionList;
            // Each panel is populated separately from the same defaults list.
            noise.PopulateFromSession(defaults);
            filter.PopulateFromSession(defaults);

            Assert.True(physics.IncludeTerminationResistors);
            Assert.True(noise.IncludeTerminationResistors);
            Assert.False(physics.FilterEnabled);
            Assert.Equal(1, physics.FilterPoles);
            Assert.Equal(100, physics.Filter3dBFrequency);
            Assert.Equal(1, physics.FilterSignalFrequency);
            Assert.Equal(25, physics.AmbientTemperature);
        }
    }
}
