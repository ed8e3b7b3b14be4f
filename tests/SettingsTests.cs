/*
 * Checks that a first load enables all seven mishaps and that the settings window draws and reacts
 * to clicks. It drives the window through Listing_Standard, whose drawn list records each widget
 * and whose clicked list queues labels to press. It then checks that a toggle written to disk
 * survives a reload.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Verse;
using Xunit;

namespace SometimesRaidsGoWrong.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void FirstLoadEnablesEveryMishapAndWindowTogglesPersist()
        {
            // The same folder is passed again at the reload, so the second Load reads what
            // WriteSettings saved.
            var settingsFolder = Directory.CreateTempSubdirectory().FullName;
            var mod = Host.Load(settingsFolder);
            Assert.Equal(7, SRGW_Loader.settings.savedToggles.Count(t => t.Value));
            Assert.Equal("Sometimes Raids Go Wrong", mod.SettingsCategory());

            // Queuing this label before drawing turns on choose mode, which then shows one Toggle
            // button per mishap.
            Listing_Standard.clicked.Add("Choose which mishaps can happen");
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 900f, 600f));
            var drawn = Listing_Standard.drawn;
            Assert.Contains("checkbox: Debug mode: log what each mishap does = False", drawn);
            Assert.Contains("checkbox: Choose which mishaps can happen = True", drawn);
            Assert.Equal(7, drawn.Count(w => w.StartsWith("button: Toggle ")));
            Assert.Contains("label: Get this mod only from its official download sites.", drawn);
            Assert.Contains(drawn, w => w.Contains("Manhunters: A pack of manhunting predators"));

            Listing_Standard.clicked.Add("Toggle Manhunters");
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 900f, 600f));
            // Once toggled off, a mishap's description drops out of the list while the others
            // stay.
            Assert.DoesNotContain(Listing_Standard.drawn, w => w.Contains("Manhunters: "));
            Assert.Contains(Listing_Standard.drawn, w => w.Contains("RunWild: "));
            mod.WriteSettings();

            Host.Load(settingsFolder);
            Assert.True(SRGW_Loader.settings.chooseGoWrongsMode);
            Assert.False(SRGW_Loader.settings.savedToggles["Manhunters"]);
            // Day 60 and a walk-in raid would otherwise allow Manhunters, so its absence comes
            // from the saved toggle alone.
            var available = SRGW_Loader.GetAvailableGoWrongs(SRGW_Loader.listGoWrongs, 60, Host.Parms("EdgeWalkIn"));
            Assert.DoesNotContain(available, g => g.InternalName == "Manhunters");
        }
    }
}
