// Stand-in for the game's API: incidents and the raid machinery, from the points to the lords.
using System.Collections.Generic;
using System.Linq;
using RimWorld.Planet;
using Verse;
using Verse.AI.Group;

namespace RimWorld
{
    public class IncidentParms
    {
        public float points = -1f;
        public Faction faction;
        public IIncidentTarget target;
        public RaidStrategyDef raidStrategy;
        public PawnsArrivalModeDef raidArrivalMode;
        public IntVec3 spawnCenter = IntVec3.Invalid;
        public int podOpenDelay = 140;
        public Dictionary<Pawn, int> pawnGroups;

        public override string ToString() => $"points={points}, faction={faction?.Name}, arrival={raidArrivalMode}";
    }

    public class IncidentWorker
    {
        public IncidentDef def;

        public bool TryExecute(IncidentParms parms) => TryExecuteWorker(parms);

        protected virtual bool TryExecuteWorker(IncidentParms parms) => false;

        protected void SendStandardLetter(TaggedString baseLetterLabel, TaggedString baseLetterText,
            LetterDef baseLetterDef, IncidentParms parms, List<TargetInfo> lookTargets) =>
            Find.LetterStack.letters.Add(new Letter
            {
                label = baseLetterLabel, text = baseLetterText, def = baseLetterDef, lookTargets = lookTargets
            });
    }

    /// <summary>
    /// The parts of a raid that subclasses call: the host sets the faction, points and arrival
    /// mode; what it leaves out falls back to an immediate attack walking in.
    /// </summary>
    public class IncidentWorker_RaidEnemy : IncidentWorker
    {
        protected void ResolveRaidPoints(IncidentParms parms)
        {
            // Points at or below zero become a fixed 100 here; the game instead derives them from
            // the target's current threat points.
            if (parms.points <= 0f) parms.points = 100f;
        }

        /// <summary>
        /// Only reports whether the host set a faction; the game's version picks a hostile faction
        /// itself when none is set, so here a raid without one fails.
        /// </summary>
        protected bool TryResolveRaidFaction(IncidentParms parms) => parms.faction != null;

        protected void ResolveRaidStrategy(IncidentParms parms, PawnGroupKindDef groupKind) =>
            parms.raidStrategy = parms.raidStrategy ?? RaidStrategyDefOf.ImmediateAttack;

        protected void ResolveRaidArriveMode(IncidentParms parms) =>
            parms.raidArrivalMode = parms.raidArrivalMode ?? PawnsArrivalModeDefOf.EdgeWalkIn;

        /// <summary>
        /// Returns the points unchanged, whereas the game scales them by the arrival mode's and the
        /// strategy's point factors.
        /// </summary>
        protected float AdjustedRaidPoints(float points, PawnsArrivalModeDef raidArrivalMode,
            RaidStrategyDef raidStrategy, Faction faction, PawnGroupKindDef groupKind) => points;

        // The stand-in's factions carry no loot.
        protected void GenerateRaidLoot(IncidentParms parms, float raidLootPoints, List<Pawn> pawns)
        {
        }

        protected string GetLetterLabel(IncidentParms parms) => def.letterLabel;

        protected string GetLetterText(IncidentParms parms, List<Pawn> pawns) =>
            string.Format(def.letterText, parms.faction.Name, pawns.Count);

        protected string GetRelatedPawnsInfoLetterText(IncidentParms parms) => "";

        protected LetterDef GetLetterDef() => def.letterDef;
    }

    public class RaidStrategyWorker
    {
        // An immediate attack brings no threats beside the raiders.
        public void TryGenerateThreats(IncidentParms parms)
        {
        }

        public List<Pawn> SpawnThreats(IncidentParms parms) => null;

        /// <summary>
        /// Puts every pawn under one assault lord and ignores parms.pawnGroups, whereas the game
        /// splits the pawns by their groups and makes a lord for each.
        /// </summary>
        public void MakeLords(IncidentParms parms, List<Pawn> pawns) =>
            LordMaker.MakeNewLord(parms.faction, new LordJob_AssaultColony(parms.faction), (Map)parms.target, pawns);
    }

    /// <summary>
    /// Arrival: walking in near the spawn centre, or drop pods near it, at random drop spots
    /// (RandomDrop) or in groups near the map edge (EdgeDropGroups).
    /// </summary>
    public class PawnsArrivalModeWorker
    {
        public PawnsArrivalModeDef def;

        public bool TryResolveRaidSpawnCenter(IncidentParms parms)
        {
            var map = (Map)parms.target;
            // Picks the centre by defName here, a drop spot for CenterDrop and an edge cell
            // otherwise; in the game each arrival mode's worker decides this itself.
            if (!parms.spawnCenter.IsValid)
                parms.spawnCenter = def.defName == "CenterDrop" ? DropCellFinder.RandomDropSpot(map) : CellFinder.RandomEdgeCell(map);
            return true;
        }

        public void Arrive(List<Pawn> pawns, IncidentParms parms)
        {
            var map = (Map)parms.target;
            if (def.walkIn)
                foreach (var pawn in pawns)
                    GenSpawn.Spawn(pawn, CellFinder.RandomClosewalkCellNear(parms.spawnCenter, map, 8), map);
            else if (def.defName == "RandomDrop")
                foreach (var pawn in pawns)
                    DropPodUtility.DropThingsNear(DropCellFinder.RandomDropSpot(map), map, pawn.YieldSingle(), parms.podOpenDelay, false, true, true);
            else if (def.defName == "EdgeDropGroups")
            {
                var groups = PawnsArrivalModeWorkerUtility.SplitIntoRandomGroupsNearMapEdge(pawns, map, true);
                PawnsArrivalModeWorkerUtility.SetPawnGroupsInfo(parms, groups);
                foreach (var group in groups)
                    DropPodUtility.DropThingsNear(group.Second, map, group.First, parms.podOpenDelay, false, true, true);
            }
            else
                DropPodUtility.DropThingsNear(parms.spawnCenter, map, pawns, parms.podOpenDelay, false, true, true);
        }
    }

    public static class PawnsArrivalModeWorkerUtility
    {
        /// <summary>
        /// Deals the pawns out to two or three groups, each at its own cell on the map edge.
        /// </summary>
        public static List<Pair<List<Pawn>, IntVec3>> SplitIntoRandomGroupsNearMapEdge(List<Pawn> pawns, Map map,
            bool arriveInPods)
        {
            var groups = Enumerable.Range(0, System.Math.Min(pawns.Count, Rand.RangeInclusive(2, 3)))
                .Select(_ => new Pair<List<Pawn>, IntVec3>(new List<Pawn>(), CellFinder.RandomEdgeCell(map))).ToList();
            for (var i = 0; i < pawns.Count; i++) groups[i % groups.Count].First.Add(pawns[i]);
            return groups;
        }

        public static void SetPawnGroupsInfo(IncidentParms parms, List<Pair<List<Pawn>, IntVec3>> groups)
        {
            parms.pawnGroups = new Dictionary<Pawn, int>();
            for (var i = 0; i < groups.Count; i++)
                foreach (var pawn in groups[i].First)
                    parms.pawnGroups.Add(pawn, i);
        }
    }

    public class PawnGroupMakerParms
    {
        public PawnGroupKindDef groupKind;
        public Faction faction;
        public float points;

        public override string ToString() => $"groupKind={groupKind}, faction={faction?.Name}, points={points}";
    }

    public static class IncidentParmsUtility
    {
        public static PawnGroupMakerParms GetDefaultPawnGroupMakerParms(PawnGroupKindDef groupKind,
            IncidentParms parms, bool ensureCanGenerateAtLeastOnePawn = false) => new PawnGroupMakerParms
        {
            groupKind = groupKind, faction = parms.faction, points = parms.points
        };

        public static List<List<Pawn>> SplitIntoGroups(List<Pawn> pawns, Dictionary<Pawn, int> groups) =>
            pawns.GroupBy(p => groups.TryGetValue(p, out var group) ? group : -1).Select(g => g.ToList()).ToList();
    }

    public static class PawnGroupMakerUtility
    {
        /// <summary>
        /// Pawns of the faction's kinds, picked at random among those the points left still pay for.
        /// </summary>
        public static IEnumerable<Pawn> GeneratePawns(PawnGroupMakerParms parms, bool warnOnZeroResults = true)
        {
            var points = parms.points;
            PawnKindDef kind;
            while ((kind = parms.faction.def.pawnKinds.Where(k => k.combatPower <= points).RandomElement()) != null)
            {
                points -= kind.combatPower;
                yield return PawnGenerator.GeneratePawn(kind, parms.faction);
            }
        }
    }

    public static class PawnRelationUtility
    {
        // The stand-in's pawns have no relatives, so the letter gains nothing.
        public static void Notify_PawnsSeenByPlayer_Letter(IEnumerable<Pawn> seenPawns, ref TaggedString letterLabel,
            ref TaggedString letterText, string relationsInfoHeader)
        {
        }
    }

    public static class ManhunterPackIncidentUtility
    {
        public static int GetAnimalsCount(PawnKindDef animalKind, float points) => (int)(points / animalKind.combatPower);
    }
}
