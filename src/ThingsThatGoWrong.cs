/*
 * Static outcomes that each take a raider list and change those pawns or the map around them. Up
 * to half the raiders can turn into unaffiliated wild men, or the raiders can all get drunk. Some
 * can be set alight with a damaged mechanoid assault sent after them, or meteorites can drop near
 * one of them. A manhunting predator pack can spawn beside them, humans can be infected with
 * RapidAgeing, and drop pod occupants can be injured or killed. Burning, chasing and pod crashes
 * share DamageButDontDown, which lands up to three hits while the pawn stays mobile and not
 * downed, and debug logging is gated on SRGW_Loader.settings.debugMode throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using Verse;
using Verse.AI.Group;
using UnityEngine;
using System.Linq.Expressions;
using Verse.AI;

namespace SometimesRaidsGoWrong
{
    internal static class ThingsThatGoWrong
    {
        /// <summary>
        /// Range in ticks, drawn per animal, after which a spawned manhunter is set to leave the
        /// map.
        /// </summary>
        private const int ManHunterGiveUpMinTime = 15000;
        private const int ManHunterGiveUpMaxTime = 45000;

        private const string DefaultManHunterDef = "Warg";

        private const float ManHunterSizeThresh = 1f;

        private const int ManHunterMaxNum = 50;

        private const string DeadlyYearsDiffBaseDef = "RapidAgeing";

        /// <summary>
        /// Crash luck bands on a single Rand.Value draw: below 0.1 killed, below 0.5 downed, up to
        /// 0.9 hurt but standing, above 0.9 untouched.
        /// </summary>
        private const float CrashLuckDownThresh = 0.5f;

        private const float CrashLuckNoInjuryThresh = 0.9f;

        private const float CrashLuckDeadThresh = 0.1f;

        /// <summary>
        /// Limits at which PawnHealthIsOkay stops further hits: moving at or below 0.65, breathing
        /// at or below 0.5, pain at or above 0.75.
        /// </summary>
        private const float CrashInjuryMoveThresh = 0.65f;
        private const float CrashInjuryBreatheThresh = 0.5f;

        private const float CrashInjuryPainThresh = 0.75f;

        /// <summary>
        /// Radius range for scattering manhunters around the chosen raider.
        /// </summary>
        private const int NearbyCellDistMin = 3;
        private const int NearbyCellDistMax = 6;

        /// <summary>
        /// Severity range given to the alcohol high.
        /// </summary>
        private const float MinDrunkness = 0.79f;

        private const float MaxDrunkness = 0.99f;

        private const string AlcoholToleranceDef = "AlcoholTolerance";

        /// <summary>
        /// Severity range given to alcohol tolerance, whether the hediff already existed or was
        /// just added.
        /// </summary>
        private const float MinTolerance = 0.59f;

        private const float MaxTolerance = 0.99f;

        /// <summary>
        /// Walks the list in order and stops once conversions reach list.Count / 2 in integer
        /// division, so five raiders yield at most two and a single raider none. Non-flesh pawns,
        /// TankChassis bodies and grenade wielders are skipped, and each remaining pawn converts on
        /// a coin flip. A converted pawn becomes the WildMan kind with no faction and gains the
        /// Catharsis memory. If it is spawned and not downed, its current job is also force-ended.
        /// </summary>
        public static void RunWild(List<Pawn> list)
        {
            int count = 0;
            for (int i = 0; i < list.Count && count < list.Count / 2; i++)
            {
                if (!list[i].RaceProps.IsFlesh)
                {
                    continue;
                }
                if (list[i].def.race.body.defName == "TankChassis")
                {
                    continue;
                }
                if (list[i].equipment?.Primary != null && list[i].equipment.Primary.def.IsWithinCategory(ThingCategoryDef.Named("Grenades")))
                {
                    continue;
                }
                if (Rand.Value > 0.5)
                {
                    continue;
                }
                list[i].ChangeKind(PawnKindDefOf.WildMan);
                if (list[i].Faction != null)
                {
                    list[i].SetFaction(null);
                }
                list[i].needs.mood.thoughts.memories.TryGainMemory(ThoughtDefOf.Catharsis);
                if (list[i].Spawned && !list[i].Downed)
                {
                    list[i].jobs.EndCurrentJob(JobCondition.InterruptForced);
                }
                count++;
            }
        }

        /// <summary>
        /// Skips null and dead pawns, pawns whose DrugDesire trait degree is -1, mechanoid flesh
        /// and TankChassis bodies. Every other pawn ends with an alcohol high of severity 0.79–0.99
        /// and an alcohol tolerance of 0.59–0.99. Each hediff is added first if missing, then
        /// looked up again so its severity can be set.
        /// </summary>
        public static void HammeredOrBlackout(ref List<Pawn> list)
        {
            if (list == null) return;
            for (int i = 0; i < list.Count; i++)
            {
                Pawn p = list[i];
                if (p == null || p.Dead)
                {
                    continue;
                }
                if (SRGW_Loader.settings.debugMode)
                { 
                    Log.Message("HammeredOrBlackout attempting to make " + p.Name + " drunk.");
                }
                if (p.story?.traits != null && p.story.traits.DegreeOfTrait(TraitDefOf.DrugDesire) == -1)
                {
                    continue;
                }
                if (p.RaceProps.FleshType == FleshTypeDefOf.Mechanoid)
                {
                    continue;
                }
                if (p.def.race.body.defName == "TankChassis")
                {
                    continue;
                }
                if (SRGW_Loader.settings.debugMode)
                { 
                    Log.Message("HammeredOrBlackout checking for Drunk Hediff on " + p.Name + ".");
                }
                if (p.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.AlcoholHigh) == null)
                {
                    if (SRGW_Loader.settings.debugMode)
                    { 
                        Log.Message("HammeredOrBlackout adding Drunk Hediff to " + p.Name + ".");
                    }
                    p.health.AddHediff(HediffDefOf.AlcoholHigh, null, null);
                }
                if (SRGW_Loader.settings.debugMode)
                {
                    Log.Message("HammeredOrBlackout getting Drunk Hediff for " + p.Name + " to increase severity.");
                }
                // Fetched again because the branch above may only just have added it.
                Hediff h = p.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.AlcoholHigh);
                if (SRGW_Loader.settings.debugMode)
                {
                    Log.Message("HammeredOrBlackout changing severity of Drunk Hediff for " + p.Name + ".");
                }
                h.Severity = Rand.Range(MinDrunkness, MaxDrunkness);
                if (SRGW_Loader.settings.debugMode)
                {
                    Log.Message("HammeredOrBlackout checking for Alcohol Tolerance Hediff on " + p.Name + ".");
                }
                Hediff tolerance = p.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named(AlcoholToleranceDef));
                if (tolerance != null)
                {
                    if (SRGW_Loader.settings.debugMode)
                    {
                        Log.Message("HammeredOrBlackout changing severity of Alcohol Tolerance Hediff for " + p.Name + ".");
                    }
                    tolerance.Severity = Rand.Range(MinTolerance, MaxTolerance);
                }
                else
                { 
                    if (SRGW_Loader.settings.debugMode)
                    {
                        Log.Message("HammeredOrBlackout adding Alcohol Tolerance Hediff for " + p.Name + ".");
                    }
                    p.health.AddHediff(HediffDef.Named(AlcoholToleranceDef), null, null);
                    if (SRGW_Loader.settings.debugMode)
                    {
                        Log.Message("HammeredOrBlackout getting Alcohol Tolerance for " + p.Name + " to increase severity.");
                    }
                    tolerance = p.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named(AlcoholToleranceDef));
                    if (SRGW_Loader.settings.debugMode)
                    {
                        Log.Message("HammeredOrBlackout changing severity of Alcohol Tolerance Hediff for " + p.Name + ".");
                    }
                    tolerance.Severity = Rand.Range(MinTolerance, MaxTolerance);
                }

            }
        }

        /// <summary>
        /// Sets between one and list.Count/3 (at least one) random raiders on fire; seven raiders
        /// give a roll of 1 or 2, and the same raider may be picked more than once. Every raider
        /// then takes non-downing damage. A mechanoid combat group is generated from the raid's
        /// points and damaged the same way. It walks in from the map edge near a random raider and
        /// is put under an assault-colony lord.
        /// </summary>
        public static void DoBurningMenAndChasing(List<Pawn> list, IncidentParms parms)
        {
            Map targetMap = (Map)parms.target;
            int count = Mathf.Max(1, list.Count / 3);
            int randomCount = Rand.RangeInclusive(1, count);
            for (int i = 1; i <= randomCount; i++)
            {
                FireUtility.TryAttachFire(list.RandomElement(), 1f);
            }
            foreach (Pawn current in list)
            {
                ThingsThatGoWrong.DamageButDontDown(current);
            }
            IncidentParms incidentParms = new IncidentParms
            {
                points = parms.points,
                faction = Faction.OfMechanoids,
                raidStrategy = RaidStrategyDefOf.ImmediateAttack,
                target = parms.target,
                raidArrivalMode = PawnsArrivalModeDefOf.EdgeWalkIn
            };
            // The mechanoid group's size comes from the original raid points carried in
            // incidentParms.
            PawnGroupMakerParms defaultPawnGroupMakerParms = IncidentParmsUtility.GetDefaultPawnGroupMakerParms(PawnGroupKindDefOf.Combat, incidentParms, false);
            if (SRGW_Loader.settings.debugMode)
            {
                Log.Message("Sometimes Raids Go Wrong: Debug output: makerParms: " + defaultPawnGroupMakerParms.ToString());
            }
            List<Pawn> mechsChasing = PawnGroupMakerUtility.GeneratePawns(defaultPawnGroupMakerParms, true).ToList();
            if (SRGW_Loader.settings.debugMode)
            {
                Log.Message("Sometimes Raids Go Wrong: Debug output: mechsChasing count: " + mechsChasing.Count);
            }
            foreach (Pawn mech in mechsChasing)
            {
                if (SRGW_Loader.settings.debugMode)
                {
                    Log.Message("Sometimes Raids Go Wrong: Debug output: attempting to damage mech");
                }
                ThingsThatGoWrong.DamageButDontDown(mech);
            }
            // Spawn center: a walkable cell within 15 cells of a random raider that also lies
            // within one cell of the map edge. It is set before Arrive, which receives these
            // incidentParms.
            incidentParms.spawnCenter= CellFinder.RandomClosewalkCellNear(list.RandomElement().Position, targetMap, 15, (IntVec3 x) => x.CloseToEdge(targetMap, 1));
            if (SRGW_Loader.settings.debugMode)
            {
                Log.Message("Sometimes Raids Go Wrong: Debug output: finding mech spawn point");
            }
            incidentParms.raidArrivalMode.Worker.Arrive(mechsChasing, incidentParms);
            if (SRGW_Loader.settings.debugMode)
            {
                Log.Message("Sometimes Raids Go Wrong: Debug output: done spawning mechs");
            }
            LordJob_AssaultColony lordJob = new LordJob_AssaultColony(incidentParms.faction, false, false, false, false, false, false, false);
            // The lord is made after Arrive, so it is given the mechs already placed on the map.
            LordMaker.MakeNewLord(incidentParms.faction, lordJob, targetMap, mechsChasing);
            if (SRGW_Loader.settings.debugMode)
            {
                Log.Message("Sometimes Raids Go Wrong: Debug output: done creating Lord for mechs");
            }
            if (SRGW_Loader.settings.debugMode)
            {
                Log.Message("Sometimes Raids Go Wrong: Debug output: Reached and of DoBurningMenAndChasing");
            }
        }

        /// <summary>
        /// True when any rect in the list contains the cell; an empty list gives false.
        /// </summary>
        private static bool IsInListOfCellRects(List<CellRect> listCellRects, IntVec3 c)
        {
            foreach (CellRect item in listCellRects)
            {
                if (item.Contains(c))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts a cell at least 10 cells from the map edge whose 5×5 square has at least 9 of
        /// its 25 cells in bounds, standable and outside every blocked rect. On success the square
        /// is returned as blockingRect, so its cells stop counting for later sites. On failure
        /// blockingRect is empty.
        /// </summary>
        private static bool CanBeSkyFallTarget(TargetInfo target, List<CellRect> blockedRects, out CellRect blockingRect)
        {
            if (target.Cell.CloseToEdge(target.Map, 10))
            {
                blockingRect = CellRect.Empty;
                return false;
            }
            int minStandableCells = 9;
            int rectSize = 5;
            CellRect CheckRect = CellRect.CenteredOn(target.Cell, rectSize, rectSize);
            int StandableCells = 0;
            foreach (IntVec3 c in CheckRect)
            {
                if (!c.InBounds(target.Map) || !c.Standable(target.Map) || ThingsThatGoWrong.IsInListOfCellRects(blockedRects, c))
                {
                    continue;
                }
                StandableCells++;
            }
            if (StandableCells < minStandableCells)
            {
                blockingRect = CellRect.Empty;
                return false;
            }
            else
            {
                blockingRect = CheckRect;
                return true;
            }
        }

        /// <summary>
        /// The site count is raiderCount clamped to 2–12, then a random 2 up to that value:
        /// raiderCount 1 gives exactly 2, raiderCount 20 gives a roll from 2 to 12. The first site
        /// is a random raider's own cell if it qualifies. Further sites come from at most 12
        /// skyfaller cell searches near that cell, counted whether or not each succeeds.
        /// </summary>
        public static void MakeMeteors(int raiderCount, List<Pawn> list)
        {
            
            int count = Mathf.Max(raiderCount, 2);
            count = Mathf.Min(12, count);
            int randomCount = Rand.RangeInclusive(2, count);
            List<CellRect> blockedCellRects = new List<CellRect>();
            List<IntVec3> centers = new List<IntVec3>();
            CellRect blockingRect = CellRect.Empty;
            Pawn p = list.RandomElement();
            TargetInfo target = new TargetInfo(p);
            if (target.Cell.IsValid && ThingsThatGoWrong.CanBeSkyFallTarget(target, blockedCellRects, out blockingRect))
            {
                centers.Add(target.Cell);
                blockedCellRects.Add(blockingRect);
            }

            int randomCountCalcLimit = 0;
            while (centers.Count < randomCount && randomCountCalcLimit < 12)
            {
                IntVec3 c;
                // The validator writes the captured blockingRect through its out parameter, and
                // that value is what gets stored alongside the found cell.
                bool success = CellFinderLoose.TryFindSkyfallerCell(ThingDefOf.MeteoriteIncoming, target.Map, out c, 8, target.Cell, 12, true, false, false, false, false, false, (x) => CanBeSkyFallTarget(new TargetInfo(x, target.Map, false), blockedCellRects, out blockingRect));
                if (success == true)
                {
                    centers.Add(c);
                    blockedCellRects.Add(blockingRect);
                }
                randomCountCalcLimit++;
            }
            
            foreach (IntVec3 c in centers)
            {
                // Each site gets a fresh meteorite thing set, trimmed to its first 4 to 8 things
                // because integer Rand.Range excludes the upper bound.
                List<Thing> generatedList = ThingSetMakerDefOf.Meteorite.root.Generate();
                List<Thing> newGenList = new List<Thing>();
                int MeteorPartsToCreate = Rand.Range(4, 9);
                for (int i = 0; i < MeteorPartsToCreate; i++)
                {
                    newGenList.Add(generatedList[i]);
                }
                SkyfallerMaker.SpawnSkyfaller(ThingDefOf.MeteoriteIncoming, newGenList, c, p.Map);
            }

        }

        /// <summary>
        /// Chooses a random predator from the biome's wild animals whose combat power is below the
        /// raid points but more than 1/50 of them, falling back to the Warg def if the pick is
        /// null. At 500 points, a kind with combat power 5 fails (500/5 = 100), while one with 80
        /// qualifies. Pack size is the manhunter-pack count for 1.5× the points, capped at 50, and
        /// nothing spawns if it is below 1.
        /// </summary>
        public static void MakeManhunters(IncidentParms parms, List<Pawn> list)
        {
            Map map = (Map)parms.target;
            PawnKindDef pawnKind = map.Biome.AllWildAnimals.Where((PawnKindDef mh) => mh.RaceProps.predator && parms.points / mh.combatPower < 50f && mh.combatPower < parms.points).RandomElement();
            if (pawnKind == null)
            {
                pawnKind = PawnKindDef.Named(DefaultManHunterDef);
            }
            int animalsCount = ManhunterPackIncidentUtility.GetAnimalsCount(pawnKind, parms.points * 1.5f);
            if (animalsCount < 1) return;
            if (animalsCount > ManHunterMaxNum) animalsCount = ManHunterMaxNum;
            List<Pawn> manhunters = new List<Pawn>();
            for (int i = 0; i < animalsCount; i++)
            {
                Pawn manhunter = PawnGenerator.GeneratePawn(pawnKind, null);
                manhunters.Add(manhunter);
            }
            // All animals gather around one raider, each within a radius of 3–6 cells. Each is
            // permanently manhunting and due to leave the map 15000–45000 ticks from now.
            IntVec3 c = list.RandomElement().Position;
            foreach (Pawn manhunter in manhunters)
            {
                int numOffsetSpace = Rand.RangeInclusive(NearbyCellDistMin, NearbyCellDistMax);
                IntVec3 spawnCell = CellFinder.RandomClosewalkCellNear(c, map, numOffsetSpace);
                GenSpawn.Spawn(manhunter, spawnCell, map, WipeMode.Vanish);
                manhunter.mindState.mentalStateHandler.TryStartMentalState(MentalStateDefOf.ManhunterPermanent, null, false, false, null, false);
                manhunter.mindState.exitMapAfterTick = Find.TickManager.TicksGame + Rand.Range(ManHunterGiveUpMinTime, ManHunterGiveUpMaxTime);
            }
        }

        /// <summary>
        /// Only pawns with the Human body def are considered. Any immunity above 0 protects a pawn,
        /// and a pawn already carrying RapidAgeing isn't given a second instance.
        /// </summary>
        public static void TheDeadlyYearsProgressiveInfection(ref List<Pawn> list)
        {
            HediffDef diseaseDef = HediffDef.Named(DeadlyYearsDiffBaseDef);
            for (int i = 0; i < list.Count; i++)
            {
                Pawn p = list[i];
                if (p.def.race.body.defName != "Human")
                {
                    continue;
                }

                float immunity = p.health.immunity.GetImmunity(diseaseDef);
                if (immunity > 0f)
                {
                    continue;
                }
                HediffSet hediffSet = p.health.hediffSet;
                if (!hediffSet.HasHediff(diseaseDef))
                {
                    p.health.AddHediff(diseaseDef);
                }


            }
        }

        /// <summary>
        /// Each occupant gets an independent luck draw: 0.3 falls in the downed band, while 0.95
        /// leaves the pawn unhurt.
        /// </summary>
        public static void InjureOrKillPodOccupants(ref List<Pawn> crashers)
        {
            int i = 0;
            while (i < crashers.Count)
            {
                float luck = Rand.Value;

                if (luck < CrashLuckDeadThresh)
                {
                    HealthUtility.DamageUntilDead(crashers[i]);

                }
                else if (luck < CrashLuckDownThresh)
                {
                    HealthUtility.DamageUntilDowned(crashers[i]);
                }
                else if (luck <= CrashLuckNoInjuryThresh)
                {
                    DamageButDontDown(crashers[i]);
                }
                i++;
            }
        }

        /// <summary>
        /// Non-missing parts that are either on the outside, or inside and solid for this body's
        /// hediffs.
        /// </summary>
        private static IEnumerable<BodyPartRecord> HittablePartsViolence(HediffSet bodyModel)
        {
            return from x in bodyModel.GetNotMissingParts(BodyPartHeight.Undefined, BodyPartDepth.Undefined, null, null)
                   where x.depth == BodyPartDepth.Outside || (x.depth == BodyPartDepth.Inside && x.def.IsSolid(x, bodyModel.hediffs))
                   select x;
        }

        /// <summary>
        /// Gate for DamageButDontDown: false when burning, downed or moving at or below 0.65. For
        /// flesh pawns only, it is also false at pain 0.75 or above or breathing 0.5 or below.
        /// </summary>
        private static bool PawnHealthIsOkay(Pawn p)
        {
            if (p.IsBurning()) return false;
            if (p.RaceProps.IsFlesh && p.health.hediffSet.PainTotal >= ThingsThatGoWrong.CrashInjuryPainThresh)
            {
                return false;
            }
            if (p.Downed) return false;
            if (p.health.capacities.GetLevel(PawnCapacityDefOf.Moving) <= ThingsThatGoWrong.CrashInjuryMoveThresh)
            {
                return false;
            }
            if (p.RaceProps.IsFlesh && p.health.capacities.GetLevel(PawnCapacityDefOf.Breathing) <= ThingsThatGoWrong.CrashInjuryBreatheThresh)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Downed pawns are left alone. Others take up to three hits on parts with no hediff
        /// carrying a negative part efficiency offset, chosen by absolute coverage. Hits stop early
        /// once PawnHealthIsOkay fails or no such part remains.
        /// </summary>
        private static void DamageButDontDown(Pawn p)
        {
            if (p.health.Downed)
            {
            }
            else
            {
                HediffSet hediffSet = p.health.hediffSet;
                p.health.forceDowned = false;
                // The query is deferred, so each Any and each pick re-reads the hediffs, and a
                // part that has just gained such a hediff drops out of later picks.
                IEnumerable<BodyPartRecord> undamagedParts = 
                    from x in HittablePartsViolence(hediffSet)
                    where !p.health.hediffSet.hediffs.Any((Hediff y) => y.Part == x && y.CurStage != null && y.CurStage.partEfficiencyOffset < 0f)
                    select x;
                int hitCount = 0;
                while (hitCount < 3 && PawnHealthIsOkay(p) && undamagedParts.Any())
                {
                    hitCount = hitCount + 1;
                    BodyPartRecord hitPart = undamagedParts.RandomElementByWeight((BodyPartRecord x) => x.coverageAbs);
                    // Part health minus 3 sets the damage, and below 8 the hit is spent without
                    // damage. For example, health 30 gives 27, so damage is 7 to 14 (a quarter to
                    // a half, rounded).
                    int partHealth = Mathf.RoundToInt(hediffSet.GetPartHealth(hitPart)) - 3;
                    if (partHealth >= 8)
                    {
                        DamageDef damageDef;
                        if (hitPart.depth == BodyPartDepth.Outside)
                        {
                            damageDef = HealthUtility.RandomViolenceDamageType();
                        }
                        else
                        {
                            damageDef = DamageDefOf.Blunt;
                        }
                        int damageAmount = Rand.RangeInclusive(Mathf.RoundToInt(partHealth * 0.25f), Mathf.RoundToInt(partHealth * 0.5f));
                        HediffDef hediffDefFromDamage = HealthUtility.GetHediffDefFromDamage(damageDef, p, hitPart);
                        // A hit that would kill is skipped, and propagation is off so the damage
                        // stays on the chosen part.
                        if (!p.health.WouldDieAfterAddingHediff(hediffDefFromDamage, hitPart, damageAmount))
                        {
                            DamageInfo damageInfo = new DamageInfo(damageDef, damageAmount, -1f, 0f, null, hitPart, null, DamageInfo.SourceCategory.ThingOrUnknown, null);
                            damageInfo.SetAllowDamagePropagation(false);
                            p.TakeDamage(damageInfo);
                        }
                    }
                }
                p.health.forceDowned = false;

            }
        }
    }
}
