using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using RimWorld;
using UnityEngine;
using Verse;

namespace Example
{
    /// <summary>
    /// Plays the game's part through the game's stand-in: loads the mod folder, draws the mod's
    /// settings window, fires the mod's raid, then runs the rapid ageing disease and the youth
    /// serum, printing what each did.
    /// Arguments: [arrival mode] [points] [faction] [seed] [label to click]...
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // From a build folder such as example/bin/Debug/<framework>/, going up four levels
            // reaches the folder that holds example; it gives the settings folder and is also
            // where the mod is loaded from.
            var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
            LoadedModManager.SettingsFolder = Path.Combine(root, "example", "settings");
            Find.NewGame(args.Length > 3 ? int.Parse(args[3]) : 1);
            // Single throws unless the assembly yields exactly one mod.
            var mod = LoadedModManager.LoadMod(root, Assembly.Load("SometimesRaidsGoWrong")).Single();

            Console.WriteLine("== Settings: " + mod.SettingsCategory());
            // Each argument from the fifth on is a widget label, queued as clicked before the
            // frames are drawn.
            foreach (var label in args.Skip(4)) Listing_Standard.clicked.Add(label);
            for (var frame = 1; frame <= 2; frame++)
            {
                mod.DoSettingsWindowContents(new Rect(0f, 0f, 900f, 700f));
                Console.WriteLine("-- frame " + frame);
                foreach (var widget in Listing_Standard.drawn) Console.WriteLine(widget);
            }
            mod.WriteSettings();

            var map = new Map(100, DefDatabase<BiomeDef>.GetNamed("TemperateForest"));
            var faction = DefDatabase<FactionDef>.GetNamed(args.Length > 2 ? args[2] : "Pirate");
            // Past the mechanoids' earliest raid day, so that every mishap can be picked.
            Find.TickManager.TicksGame = ((int)faction.earliestRaidDays + 60) * 60000;
            // With the mechanoids' earliest raid day of 45, the clock above stands at (45 + 60) ×
            // 60000 = 6,300,000 ticks, which is day 105; with the pirates' 0, it stands at day 60.
            var parms = new IncidentParms
            {
                target = map,
                faction = new Faction { def = faction },
                points = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 1000f,
                raidArrivalMode = DefDatabase<PawnsArrivalModeDef>.GetNamed(args.Length > 0 ? args[0] : "EdgeWalkIn")
            };
            // First throws if no loaded incident has a worker of this type name.
            var raid = DefDatabase<IncidentDef>.AllDefs.First(d => d.workerClass?.Name == "DraderelRandom_RaidEnemy");
            Console.WriteLine("== Raid " + parms + ": fired " + raid.Worker.TryExecute(parms));
            foreach (var letter in Find.LetterStack.letters) Console.WriteLine("Letter: " + letter.label + ": " + letter.text);
            // A dead pawn lies on the map as its corpse, so the corpse is unwrapped to describe
            // the pawn.
            foreach (var thing in map.things)
                if (thing is Pawn pawn) Console.WriteLine(Describe(pawn));
                else if (thing is Corpse corpse) Console.WriteLine(Describe(corpse.InnerPawn));
            foreach (var pod in map.pods)
                Console.WriteLine($"Pod at {pod.Position}, opens after {pod.openDelay}: {pod.contents.Single().LabelCap}");
            foreach (var skyfaller in map.skyfallers)
                Console.WriteLine($"{skyfaller.LabelCap} at {skyfaller.Position} with {skyfaller.contents.Count} chunks");
            foreach (var lord in map.lords)
                Console.WriteLine($"Lord of {lord.faction.Name} ({lord.LordJob.GetType().Name}): {lord.ownedPawns.Count} pawns");
            Console.WriteLine("Raids counted: " + Find.StoryWatcher.statsRecord.numRaidsEnemy);

            Console.WriteLine("== Rapid ageing for a day");
            var patient = PawnGenerator.GeneratePawn(PawnKindDef.Named("Raider_Brawler"), null);
            // This is sixty years at 3,600,000 ticks a year.
            patient.ageTracker.AgeBiologicalTicks = 60 * 3600000L;
            patient.health.AddHediff(HediffDef.Named("RapidAgeing")).Severity = 0.8f;
            // 60000 ticks make one day; each tick moves the clock on and runs this pawn's health
            // tick alone.
            for (var tick = 0; tick < 60000; tick++) Find.TickManager.DoSingleTick(patient);
            Console.WriteLine(Describe(patient));
            Console.WriteLine("== Youth serum");
            var serum = (ThingWithComps)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("SRGW_YouthSerum"));
            serum.GetComp<CompUseEffect>().DoEffect(patient);
            // Nothing in this method clears Messages.received after NewGame, so messages from the
            // raid show here too.
            foreach (var message in Messages.received) Console.WriteLine("Message: " + message);
            Console.WriteLine(Describe(patient));
        }

        private static string Describe(Pawn pawn)
        {
            // Position and Spawned come from the corpse when the pawn is dead, because the corpse
            // is what lies on the map.
            Thing body = pawn.Dead ? pawn.Corpse : pawn;
            var mentalState = pawn.mindState.mentalStateHandler.CurStateDef;
            // Age in years is ticks divided by 3,600,000; for example, 216,000,000 ticks print as
            // 60.00.
            return $"{pawn.LabelCap} ({pawn.KindLabel}, {pawn.Faction?.Name ?? "no faction"}, age {pawn.ageTracker.AgeBiologicalTicks / 3600000f:F2})" +
                (pawn.Dead ? " dead" : "") + (body.Spawned ? " at " + body.Position : "") + (pawn.Downed ? " downed" : "") +
                (pawn.IsBurning() ? " burning" : "") + (pawn.IsWildMan() ? " wild" : "") +
                (mentalState != null ? " " + mentalState : "") +
                ": " + string.Join(", ", pawn.health.hediffSet.hediffs.Select(h => $"{h.LabelBase} {h.Severity:F2}"));
        }
    }
}
