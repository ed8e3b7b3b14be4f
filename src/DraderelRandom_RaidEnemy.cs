/*
 * Turns a hostile raid into one where something goes wrong. It resolves the usual raid parameters
 * and pawns, then picks one mishap from the mod's filtered list. Mishaps that change how pawns
 * land run before arrival; the rest run after it. Arrival uses the normal arrival worker, or the
 * crash helpers when pods malfunction, which give each pawn or corpse its own pod. Then it makes
 * loot from the pre-adjustment points, sends the letter, and gives lords only to pawns still able
 * to fight. IncidentParms is the shared state: podOpenDelay feeds the crash pods, and the group
 * helper writes pawnGroups, which the letter reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RimWorld;
using Verse;

namespace SometimesRaidsGoWrong
{
    public class DraderelRandom_RaidEnemy : IncidentWorker_RaidEnemy
    {
        /// <summary>
        /// Open delay in ticks, written to parms.podOpenDelay only when the PodMalfunction mishap
        /// is chosen.
        /// </summary>
        private const int CrashPodOpenDelay = 180;

        /// <summary>
        /// The speed reset and the raid counter only happen when the whole raid went through; any
        /// false from the worker skips both.
        /// </summary>
        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            if (!TryRandomExecuteWorker(parms)) return false;
            Find.TickManager.slower.SignalForceNormalSpeedShort();
            Find.StoryWatcher.statsRecord.numRaidsEnemy++;
            return true;
        }

        /// <summary>
        /// Mirrors the standard raid setup and adds a mishap on top. It returns false before
        /// anything arrives when no faction or spawn center resolves, no pawns can be made, or no
        /// mishap fits this raid.
        /// </summary>
        private bool TryRandomExecuteWorker(IncidentParms parms)
        {
            GoWrong chosenEvent;
            ResolveRaidPoints(parms);
            if (!TryResolveRaidFaction(parms)) return false;
            // Combat drives both strategy resolution and the fallback pawn generation, so the two
            // agree on the group kind.
            var raidPawnGroupKind = PawnGroupKindDefOf.Combat;
            ResolveRaidStrategy(parms, raidPawnGroupKind);
            ResolveRaidArriveMode(parms);
            parms.raidStrategy.Worker.TryGenerateThreats(parms);
            if (!parms.raidArrivalMode.Worker.TryResolveRaidSpawnCenter(parms)) return false;
            // Saved before adjustment because the loot below is based on the unadjusted points,
            // while the letter shows the adjusted value.
            var oldRaidPoints = parms.points;
            parms.points = AdjustedRaidPoints(parms.points, parms.raidArrivalMode, parms.raidStrategy, parms.faction,
                raidPawnGroupKind);
            // A strategy may spawn its own threats; null means it did not, so pawns come from the
            // default combat group maker instead.
            var pawns = parms.raidStrategy.Worker.SpawnThreats(parms);
            if (pawns == null)
            {
                pawns = PawnGroupMakerUtility
                    .GeneratePawns(IncidentParmsUtility.GetDefaultPawnGroupMakerParms(raidPawnGroupKind, parms), true)
                    .ToList();
                if (pawns.Count == 0)
                {
                    Log.Error("Got no pawns spawning raid from parms " + parms);
                    return false;
                }
            }

            bool dropPodCrash = false;
            // The candidates depend on arrival mode, faction, days passed, points and the player's
            // toggles, so the list can be empty. For example, a walk-in mechanoid raid with
            // Meteorites disabled has no candidates.
            var everythingSusToday = SRGW_Loader.GetAvailableGoWrongs(SRGW_Loader.listGoWrongs, GenDate.DaysPassed, parms);
            if (everythingSusToday.Count == 0)
            {
                Log.Message("Sometimes Raids Go Wrong: Got zero possible things to go wrong.");
                return false;
            }

            chosenEvent = everythingSusToday.RandomElement();
            // Under a storyteller with the random main comp, a second candidate with a different
            // name is drawn. It replaces the first when Rand.Value exceeds 0.5; with only one
            // candidate the first pick stands.
            if (StorytellerIsRandom() && everythingSusToday.Count > 1)
            {
                var otherEventChoice = everythingSusToday.Where(alternates =>
                        alternates.InternalName != chosenEvent.InternalName)
                    .RandomElement();
                if (Rand.Value > 0.5) chosenEvent = otherEventChoice;
            }


            // These three mishaps change the pawns or the pod settings, so they must run before
            // ArriveTheFreshMeat.
            if (chosenEvent.InternalName == "RapidAgeing")
            {
                ThingsThatGoWrong.TheDeadlyYearsProgressiveInfection(ref pawns);
            }

            if (chosenEvent.InternalName == "PodMalfunction")
            {
                // The delay and the crash flag send arrival through the crash helpers instead of
                // the arrival worker.
                parms.podOpenDelay = CrashPodOpenDelay;
                dropPodCrash = true;
                ThingsThatGoWrong.InjureOrKillPodOccupants(ref pawns);
            }

            if (chosenEvent.InternalName == "DrunkDrop")
            {
                ThingsThatGoWrong.HammeredOrBlackout(ref pawns);
            }

            ArriveTheFreshMeat(pawns, parms, dropPodCrash);

            // The remaining mishaps are applied only after the arrival step has run.
            if (chosenEvent.InternalName == "Manhunters")
                ThingsThatGoWrong.MakeManhunters(parms, pawns);

            if (chosenEvent.InternalName == "Meteorites")
                ThingsThatGoWrong.MakeMeteors(pawns.Count, pawns);

            if (chosenEvent.InternalName == "BurningMen")
                ThingsThatGoWrong.DoBurningMenAndChasing(pawns, parms);

            if (chosenEvent.InternalName == "RunWild")
                ThingsThatGoWrong.RunWild(pawns);

            // The loot is based on oldRaidPoints, not on the adjusted parms.points.
            GenerateRaidLoot(parms, oldRaidPoints, pawns);
            MakeLetter(pawns, parms);

            // Lords are made last, so the filter sees each pawn's state after every mishap has
            // run.
            LordIfNotDeadWildOrDowned(pawns, parms);
            
            return true;
        }

        /// <summary>
        /// Without a crash, the raid's own arrival worker places the pawns. With a crash, the
        /// arrival mode's defName picks a helper. For any defName other than RandomDrop,
        /// CenterDrop, EdgeDrop or EdgeDropGroups, no helper runs and the pawns are not placed.
        /// </summary>
        private void ArriveTheFreshMeat(List<Pawn> list, IncidentParms parms, bool dropPodCrash = false)
        {
            if (dropPodCrash)
            {
                if (parms.raidArrivalMode.defName == "RandomDrop")
                    RandomCrashArrive(list, parms);
                if (parms.raidArrivalMode.defName == "CenterDrop" || parms.raidArrivalMode.defName == "EdgeDrop")
                    CrashArrive(list, parms);
                if (parms.raidArrivalMode.defName == "EdgeDropGroups")
                    CrashArriveGroups(list, parms);
            }
            else
            {
                parms.raidArrivalMode.Worker.Arrive(list, parms);
            }
        }


        /// <summary>
        /// Drops every pawn near parms.spawnCenter, with one DropThingsNear call per pawn. A dead
        /// pawn goes in as its Corpse, since a dead pawn is on the map through its corpse.
        /// </summary>
        private void CrashArrive(List<Pawn> list, IncidentParms parms)
        {
            Map map = (Map) parms.target;
            for (var i = 0; i < list.Count; i++)
            {
                var spawnPosition = parms.spawnCenter;
                if (list[i].Dead)
                    DropPodUtility.DropThingsNear(spawnPosition, map, list[i].Corpse.YieldSingle(), 
                        parms.podOpenDelay, false, true, true);
                else
                    DropPodUtility.DropThingsNear(spawnPosition, map, list[i].YieldSingle(), 
                        parms.podOpenDelay, false, true, true);
            }
        }

        /// <summary>
        /// Works like CrashArrive, but each pawn gets its own random spot from DropCellFinder, so
        /// the pods scatter across the map.
        /// </summary>
        private void RandomCrashArrive(List<Pawn> list, IncidentParms parms)
        {
            Map map = (Map) parms.target;
            for (var i = 0; i < list.Count; i++)
            {
                var spawnPosition = DropCellFinder.RandomDropSpot(map);
                if (list[i].Dead)
                    DropPodUtility.DropThingsNear(spawnPosition, map, list[i].Corpse.YieldSingle(),
                        parms.podOpenDelay, false, true, true);
                else
                    DropPodUtility.DropThingsNear(spawnPosition, map, list[i].YieldSingle(), 
                        parms.podOpenDelay, false, true, true);
            }
        }

        /// <summary>
        /// Splits the pawns into random groups near the map edge, each with its own drop center. It
        /// records the grouping on parms so that MakeLetter can point at each group.
        /// </summary>
        private void CrashArriveGroups(List<Pawn> list, IncidentParms parms)
        {
            Map map = (Map) parms.target;
            List<Pair<List<Pawn>, IntVec3>>
                splitedRaidersAndDropCenters =
                    PawnsArrivalModeWorkerUtility.SplitIntoRandomGroupsNearMapEdge(list, map, true);
            PawnsArrivalModeWorkerUtility.SetPawnGroupsInfo(parms, splitedRaidersAndDropCenters);
            for (var i = 0; i < splitedRaidersAndDropCenters.Count; i++)
            {
                for (var j = 0; j < splitedRaidersAndDropCenters[i].First.Count ; j++)
                {
                      
                    if (splitedRaidersAndDropCenters[i].First[j].Dead)
                        DropPodUtility.DropThingsNear(splitedRaidersAndDropCenters[i].Second, map,
                            splitedRaidersAndDropCenters[i].First[j].Corpse.YieldSingle(), 
                            parms.podOpenDelay, false, true, true);
                    else
                        DropPodUtility.DropThingsNear(splitedRaidersAndDropCenters[i].Second, map,
                            splitedRaidersAndDropCenters[i].First[j].YieldSingle(), 
                            parms.podOpenDelay, false, true, true);
                }
            }
        }


        private void LordIfNotDeadWildOrDowned(List<Pawn> list, IncidentParms parms)
        {
            List<Pawn>
                inHostileFactionAndNotDeadWildOrDowned = new List<Pawn>();
            // Only pawns that are alive, not downed and not wild men get a lord; if none qualify,
            // no lord is made and no lesson is shown.
            inHostileFactionAndNotDeadWildOrDowned.AddRange(list.FindAll(q => !q.Dead && !q.Downed && !q.IsWildMan()));
            if (inHostileFactionAndNotDeadWildOrDowned.Count != 0)
            {
                parms.raidStrategy.Worker.MakeLords(parms, inHostileFactionAndNotDeadWildOrDowned);
                LessonAutoActivator.TeachOpportunity(ConceptDefOf.EquippingWeapons, OpportunityType.Critical);
                LessonAutoActivator.TeachOpportunity(ConceptDefOf.EquippingWeapons, OpportunityType.Critical);
                // The shield belt check covers the whole list, dead or downed pawns included, and
                // fires once, at the first pawn found wearing one.
                if (!PlayerKnowledgeDatabase.IsComplete(ConceptDefOf.ShieldBelts))
                    for (var i = 0; i < list.Count; i++)
                    {
                        Pawn pawn = list[i];
                        if (pawn.apparel == null ||
                            !pawn.apparel.WornApparel.Any(ap => ap.def == ThingDefOf.Apparel_ShieldBelt)) continue;
                        LessonAutoActivator.TeachOpportunity(ConceptDefOf.ShieldBelts, OpportunityType.Critical);
                        break;
                    }
            }
        }

        private void MakeLetter(List<Pawn> list, IncidentParms parms)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Points = " + parms.points.ToString("F0"));
            var seenPawns = new List<Pawn>();
            // Wild men are left out of seenPawns, so the letter text and the relation notices
            // cover only the other pawns.
            foreach (Pawn pawn in list)
                if (!pawn.IsWildMan())
                {
                    seenPawns.Add(pawn);
                    var weaponLabel = pawn.equipment == null || pawn.equipment.Primary == null
                        ? "unarmed"
                        : pawn.equipment.Primary.LabelCap;
                    stringBuilder.AppendLine(pawn.KindLabel + " - " + weaponLabel);
                }

            var lookTargets = new List<TargetInfo>();
            // With pawn groups, the first pawn of the largest group is the first look target, then
            // the first pawn of each other non-empty group. For example, groups of 3, 5 and 0
            // pawns give a target from the 5 group, then one from the 3 group. Without groups,
            // only list[0] is targeted, whether wild or not.
            if (parms.pawnGroups != null)
            {
                List<List<Pawn>> groups = IncidentParmsUtility.SplitIntoGroups(seenPawns, parms.pawnGroups);
                List<Pawn> largestGroup = groups.MaxBy(x => x.Count);
                if (largestGroup.Any()) lookTargets.Add(largestGroup[0]);
                for (var j = 0; j < groups.Count; j++)
                    if (groups[j] != largestGroup)
                        if (groups[j].Any())
                            lookTargets.Add(groups[j][0]);
            }
            else if (list.Any())
            {
                lookTargets.Add(list[0]);
            }

            TaggedString taggedString = GetLetterLabel(parms);
            TaggedString letterText = GetLetterText(parms, seenPawns);
            PawnRelationUtility.Notify_PawnsSeenByPlayer_Letter(seenPawns, ref taggedString, ref letterText,
                GetRelatedPawnsInfoLetterText(parms));
            SendStandardLetter(taggedString, letterText, GetLetterDef(), parms, lookTargets);
        }

        /// <summary>
        /// True when any comp of the current storyteller's def is the random main comp.
        /// </summary>
        private bool StorytellerIsRandom()
        {
            var comps = Find.Storyteller.def.comps;
            for (var i = 0; i < comps.Count; i++)
                if (comps[i] is StorytellerCompProperties_RandomMain)
                    return true;
            return false;
        }
    }
}
