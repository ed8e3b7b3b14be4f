/*
 * Fires the mod's raid incident on day 60 through Host.Raid with one mishap enabled, then inspects
 * what landed on the map. That includes the raiders Host.Raiders gathers, the lords, drop pods,
 * skyfallers and the single letter. The last test calls SRGW_Loader.GetAvailableGoWrongs directly
 * to pin down which mishaps each arrival mode, faction, day and point total allows.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI.Group;
using Xunit;

namespace SometimesRaidsGoWrong.Tests
{
    public class RaidTests
    {
        [Fact]
        public void RapidAgeingInfectsHumanRaiders()
        {
            var (fired, map, parms) = Host.Raid("RapidAgeing", "EdgeWalkIn");
            Assert.True(fired);
            var raiders = Host.Raiders(map, parms);
            Assert.All(raiders, p => Assert.True(p.health.hediffSet.HasHediff(HediffDef.Named("RapidAgeing"))));
            // The raid's lord must own every raider, so the infection leaves none outside it.
            Assert.Equal(raiders.Count, map.lords.Single().ownedPawns.Count);
        }

        [Theory]
        [InlineData("RandomDrop")]
        [InlineData("CenterDrop")]
        [InlineData("EdgeDropGroups")]
        public void PodMalfunctionCrashesEveryPod(string arrivalMode)
        {
            var (fired, map, parms) = Host.Raid("PodMalfunction", arrivalMode);
            Assert.True(fired);
            var raiders = Host.Raiders(map, parms);
            // There is one pod per raider, and each pod has a 180-tick open delay.
            Assert.Equal(raiders.Count, map.pods.Count);
            Assert.All(map.pods, pod => Assert.Equal(180, pod.openDelay));
            // Dead raiders must lie as corpses inside a pod, which is why Raiders also looks
            // through corpses.
            Assert.All(raiders.Where(p => p.Dead), p => Assert.Contains(map.pods, pod => pod.contents.Single() == p.Corpse));
            Assert.Contains(raiders, p => p.Dead);
            Assert.Contains(raiders, p => !p.Dead && p.Downed);
            Assert.Contains(raiders, p => !p.Downed && p.health.hediffSet.PainTotal > 0f);
            // Only raiders still standing join the lord; dead and downed ones are left out.
            Assert.Equal(raiders.Count(p => !p.Dead && !p.Downed), map.lords.Single().ownedPawns.Count);
            Assert.Equal(arrivalMode == "EdgeDropGroups", parms.pawnGroups != null);
            // A pod counts as central when it is within 2 cells of the centre on both axes, e.g.
            // (52,48) against a centre of (50,50). Every pod must be central for CenterDrop, and
            // at least one must not be for the other modes.
            var allAtSpawnCenter = map.pods.All(pod => System.Math.Abs(pod.Position.x - parms.spawnCenter.x) <= 2 &&
                System.Math.Abs(pod.Position.z - parms.spawnCenter.z) <= 2);
            Assert.Equal(arrivalMode == "CenterDrop", allAtSpawnCenter);
        }

        [Fact]
        public void DrunkDropMakesRaidersDrunkButNotTeetotallers()
        {
            var (fired, map, parms) = Host.Raid("DrunkDrop", "EdgeDrop");
            Assert.True(fired);
            var raiders = Host.Raiders(map, parms);
            // Teetotallers have a DrugDesire degree of -1 and must come out with no hediffs at
            // all, while every other raider must be both drunk and tolerant.
            var teetotal = raiders.Where(p => p.story.traits.DegreeOfTrait(TraitDefOf.DrugDesire) == -1).ToList();
            Assert.NotEmpty(teetotal);
            Assert.All(teetotal, p => Assert.Empty(p.health.hediffSet.hediffs));
            Assert.All(raiders.Except(teetotal), p =>
            {
                Assert.InRange(p.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.AlcoholHigh).Severity, 0.79f, 0.99f);
                Assert.InRange(p.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named("AlcoholTolerance")).Severity, 0.59f, 0.99f);
            });
        }

        [Fact]
        public void ManhuntersLandAroundTheRaiders()
        {
            var (fired, map, parms) = Host.Raid("Manhunters", "EdgeWalkIn");
            Assert.True(fired);
            Host.Raiders(map, parms);
            var pack = map.things.OfType<Pawn>().Where(p => p.RaceProps.predator).ToList();
            Assert.NotEmpty(pack);
            Assert.All(pack, p =>
            {
                Assert.Equal(MentalStateDefOf.ManhunterPermanent, p.mindState.mentalStateHandler.CurStateDef);
                // The pack should leave 15,000 to 45,000 ticks from now, which is a quarter to
                // three quarters of a day.
                Assert.InRange(p.mindState.exitMapAfterTick, Find.TickManager.TicksGame + 15000, Find.TickManager.TicksGame + 45000);
            });
        }

        [Fact]
        public void MeteoritesFallNearTheRaid()
        {
            var (fired, map, parms) = Host.Raid("Meteorites", "EdgeWalkIn");
            Assert.True(fired);
            var raiders = Host.Raiders(map, parms);
            // The count scales with the raid but is capped: 5 raiders allow 2 to 5 meteorites, and
            // 20 raiders allow 2 to 12.
            Assert.InRange(map.skyfallers.Count, 2, System.Math.Min(raiders.Count, 12));
            Assert.All(map.skyfallers, s =>
            {
                Assert.Equal(ThingDefOf.MeteoriteIncoming, s.def);
                Assert.InRange(s.contents.Count, 4, 8);
            });
        }

        [Fact]
        public void BurningMenArriveHurtAndChasedByMechanoids()
        {
            var (fired, map, parms) = Host.Raid("BurningMen", "EdgeWalkIn");
            Assert.True(fired);
            var raiders = Host.Raiders(map, parms);
            Assert.Contains(raiders, p => p.IsBurning());
            Assert.All(raiders, p => Assert.False(p.Downed));
            Assert.Contains(raiders, p => p.health.hediffSet.PainTotal > 0f);
            // Single fails unless exactly one lord belongs to the mechanoid faction, separate from
            // the raiders' own lord.
            var mechLord = map.lords.Single(l => l.faction.def == FactionDefOf.Mechanoid);
            Assert.IsType<LordJob_AssaultColony>(mechLord.LordJob);
            Assert.NotEmpty(mechLord.ownedPawns);
            Assert.All(mechLord.ownedPawns, m => Assert.True(m.Spawned && m.RaceProps.IsMechanoid));
        }

        [Fact]
        public void RunWildTurnsAtMostHalfIntoFactionlessWildMen()
        {
            var (fired, map, parms) = Host.Raid("RunWild", "EdgeWalkIn");
            Assert.True(fired);
            var raiders = Host.Raiders(map, parms);
            var wild = raiders.Where(p => p.IsWildMan()).ToList();
            // Integer division caps the wild men, so 5 raiders allow 1 or 2.
            Assert.InRange(wild.Count, 1, raiders.Count / 2);
            Assert.All(wild, p => Assert.Null(p.Faction));
            Assert.All(wild, p => Assert.Contains(ThoughtDefOf.Catharsis, p.needs.mood.thoughts.memories.Memories));
            // Wild men must be absent from both the raid's lord and the letter's look targets.
            Assert.Empty(map.lords.Single().ownedPawns.Intersect(wild));
            Assert.DoesNotContain(Find.LetterStack.letters.Single().lookTargets, t => wild.Contains(t.Thing));
        }

        [Fact]
        public void NoAvailableMishapFailsTheRaidUncounted()
        {
            // DrunkDrop is not offered for walk-in raids, so with every other mishap off, nothing
            // is available.
            var (fired, map, _) = Host.Raid("DrunkDrop", "EdgeWalkIn");
            Assert.False(fired);
            Assert.Equal(0, Find.StoryWatcher.statsRecord.numRaidsEnemy);
            Assert.Empty(Find.LetterStack.letters);
            // A failed raid must spawn nothing, count no raid and send no letter.
            Assert.Empty(map.things);
        }

        [Fact]
        public void AvailableMishapsFollowArrivalFactionTimingPointsAndToggles()
        {
            Host.Load();
            // GetAvailableGoWrongs reads the toggles, so this test relies on Load enabling every
            // mishap in a new settings folder.
            string[] Available(IncidentParms parms, int day = 60) => SRGW_Loader
                .GetAvailableGoWrongs(SRGW_Loader.listGoWrongs, day, parms).Select(g => g.InternalName).ToArray();

            // Assert.Equal on arrays also checks order, so the mishaps must come back in exactly
            // this sequence.
            Assert.Equal(new[] { "RapidAgeing", "Manhunters", "Meteorites", "BurningMen", "RunWild" }, Available(Host.Parms("EdgeWalkIn")));
            Assert.Equal(new[] { "RapidAgeing", "PodMalfunction", "DrunkDrop", "RunWild" }, Available(Host.Parms("CenterDrop")));
            // A mechanoid raid narrows the list to one mishap per arrival type.
            Assert.Equal(new[] { "Meteorites" }, Available(Host.Parms("EdgeWalkIn", "Mechanoid")));
            Assert.Equal(new[] { "PodMalfunction" }, Available(Host.Parms("RandomDrop", "Mechanoid")));
            // Day 44 and 149 points each fall outside what BurningMen needs, while day 60 and 1000
            // points passed above.
            Assert.DoesNotContain("BurningMen", Available(Host.Parms("EdgeWalkIn"), 44));
            Assert.DoesNotContain("BurningMen", Available(Host.Parms("EdgeWalkIn", points: 149f)));
            // Turning off a toggle removes the mishap even when everything else allows it.
            SRGW_Loader.settings.savedToggles["RunWild"] = false;
            Assert.DoesNotContain("RunWild", Available(Host.Parms("EdgeWalkIn")));
        }
    }
}
