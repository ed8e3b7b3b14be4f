using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

// The game's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SometimesRaidsGoWrong.Tests
{
    /// <summary>
    /// Plays the host's part for the tests: loads the repository's mod folder as the game does,
    /// starts a game and fires the mod's raid on a fresh map.
    /// </summary>
    internal static class Host
    {
        private static readonly string ModFolder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

        public static Mod Load(string settingsFolder = null)
        {
            LoadedModManager.SettingsFolder = settingsFolder ?? Directory.CreateTempSubdirectory().FullName;
            Find.NewGame(7);
            return LoadedModManager.LoadMod(ModFolder, typeof(SRGW_Loader).Assembly).Single();
        }

        public static IncidentParms Parms(string arrivalMode, string faction = "Pirate", float points = 1000f) =>
            new IncidentParms
            {
                target = new Map(100, DefDatabase<BiomeDef>.GetNamed("TemperateForest")),
                faction = new Faction { def = DefDatabase<FactionDef>.GetNamed(faction) },
                points = points,
                raidArrivalMode = DefDatabase<PawnsArrivalModeDef>.GetNamed(arrivalMode)
            };

        /// <summary>
        /// Fires the raid on day 60 with only the named mishap enabled.
        /// </summary>
        public static (bool fired, Map map, IncidentParms parms) Raid(string onlyMishap, string arrivalMode,
            string faction = "Pirate")
        {
            Load();
            foreach (var name in SRGW_Loader.settings.savedToggles.Keys.ToList())
                SRGW_Loader.settings.savedToggles[name] = name == onlyMishap;
            Find.TickManager.TicksGame = 60 * 60000;
            var parms = Parms(arrivalMode, faction);
            var fired = DefDatabase<IncidentDef>.GetNamed("SRGW_RaidGoneWrong").Worker.TryExecute(parms);
            return (fired, (Map)parms.target, parms);
        }

        /// <summary>
        /// The raiders, standing, downed, wild or dead, after a raid that fired and was counted.
        /// </summary>
        public static List<Pawn> Raiders(Map map, IncidentParms parms)
        {
            Assert.Equal(1, Find.StoryWatcher.statsRecord.numRaidsEnemy);
            Assert.Equal("Raid gone wrong", Find.LetterStack.letters.Single().label);
            var raiders = map.things.Select(t => (t as Corpse)?.InnerPawn ?? t as Pawn)
                .Where(p => p != null && (p.Faction == parms.faction || p.IsWildMan())).ToList();
            Assert.NotEmpty(raiders);
            return raiders;
        }
    }
}
