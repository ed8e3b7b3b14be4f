// Stand-in for the game's API: things, pawns and their trackers, factions and lords.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;
using Verse.AI.Group;

namespace Verse
{
    /// <summary>
    /// Anything that can be on a map.
    /// </summary>
    public class Thing
    {
        public ThingDef def;
        public IntVec3 Position = IntVec3.Invalid;
        public Map Map;
        public bool burning;

        public bool Spawned => Map != null;

        public virtual string LabelCap => def.label.CapitalizeFirst();

        public bool IsBurning() => burning;

        /// <summary>
        /// Tests only the game tick, so every thing passes on the same ticks; the game adds a
        /// per-thing offset so things spread out over the interval.
        /// </summary>
        public bool IsHashIntervalTick(int interval) => Find.TickManager.TicksGame % interval == 0;
    }

    public class ThingWithComps : Thing
    {
        public readonly List<ThingComp> comps = new List<ThingComp>();

        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;
    }

    public static class ThingMaker
    {
        /// <summary>
        /// Makes a thing of the def's class with a comp of each comp properties' class.
        /// </summary>
        public static Thing MakeThing(ThingDef def)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            if (thing is ThingWithComps withComps)
                foreach (var props in def.comps)
                {
                    var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                    comp.parent = withComps;
                    comp.props = props;
                    withComps.comps.Add(comp);
                }
            return thing;
        }
    }

    public class Corpse : ThingWithComps
    {
        public Pawn InnerPawn;

        public override string LabelCap => "Corpse of " + InnerPawn.LabelCap;
    }

    public class Apparel : ThingWithComps
    {
    }

    /// <summary>
    /// A person, animal or mechanoid with its trackers.
    /// </summary>
    public class Pawn : ThingWithComps
    {
        public PawnKindDef kindDef;
        public string Name;
        public Faction Faction;
        public Corpse Corpse;
        public Pawn_HealthTracker health;
        public Pawn_AgeTracker ageTracker;
        public Pawn_StoryTracker story;
        public Pawn_EquipmentTracker equipment = new Pawn_EquipmentTracker();
        public Pawn_ApparelTracker apparel = new Pawn_ApparelTracker();
        public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
        public Pawn_MindState mindState = new Pawn_MindState();
        public Pawn_JobTracker jobs = new Pawn_JobTracker();

        public bool Dead => Corpse != null;

        public bool Downed => health.Downed;

        public RaceProperties RaceProps => def.race;

        public string KindLabel => kindDef.label;

        public override string LabelCap => Name ?? KindLabel.CapitalizeFirst();

        public void SetFaction(Faction newFaction) => Faction = newFaction;

        public void ChangeKind(PawnKindDef newKindDef) => kindDef = newKindDef;

        public bool IsWildMan() => kindDef == PawnKindDefOf.WildMan;

        public void TakeDamage(DamageInfo dinfo)
        {
            var part = dinfo.HitPart ?? health.hediffSet
                .GetNotMissingParts(BodyPartHeight.Undefined, BodyPartDepth.Outside, null, null).RandomElement();
            // The damage goes straight into one hediff, with no armour, damage worker or death
            // check, unlike the game's TakeDamage.
            health.AddHediff(HealthUtility.GetHediffDefFromDamage(dinfo.Def, this, part), part, dinfo);
        }

        /// <summary>
        /// Only attaches a corpse, which is all Dead tests; the pawn stays spawned and no corpse
        /// appears on the map, unlike the game's Kill.
        /// </summary>
        public void Kill() => Corpse = new Corpse { InnerPawn = this };
    }

    public static class PawnGenerator
    {
        private static int pawnsMade;

        /// <summary>
        /// Makes a pawn of the kind aged 18 to 60; a humanlike one gets a name, a story in which
        /// one in five is teetotal, and the kind's weapon.
        /// </summary>
        public static Pawn GeneratePawn(PawnKindDef kindDef, Faction faction)
        {
            var pawn = new Pawn { def = kindDef.race, kindDef = kindDef, Faction = faction };
            pawn.health = new Pawn_HealthTracker(pawn);
            pawn.ageTracker = new Pawn_AgeTracker(pawn) { AgeBiologicalTicks = Rand.Range(18, 60) * 3600000L };
            if (kindDef.weapon != null) pawn.equipment.Primary = (ThingWithComps)ThingMaker.MakeThing(kindDef.weapon);
            if (!kindDef.RaceProps.humanlike) return pawn;
            pawn.Name = kindDef.label.CapitalizeFirst() + " " + ++pawnsMade;
            pawn.story = new Pawn_StoryTracker();
            if (Rand.Value < 0.2f) pawn.story.traits.degrees[TraitDefOf.DrugDesire] = -1;
            return pawn;
        }
    }

    public class Pawn_StoryTracker
    {
        public TraitSet traits = new TraitSet();
    }

    public class TraitSet
    {
        public readonly Dictionary<TraitDef, int> degrees = new Dictionary<TraitDef, int>();

        public int DegreeOfTrait(TraitDef traitDef) => degrees.TryGetValue(traitDef, out var degree) ? degree : 0;
    }

    public class Pawn_EquipmentTracker
    {
        public ThingWithComps Primary;
    }

    public class Pawn_ApparelTracker
    {
        public readonly List<Apparel> WornApparel = new List<Apparel>();
    }

    public class Pawn_NeedsTracker
    {
        public Need_Mood mood = new Need_Mood();
    }

    public class Need_Mood
    {
        public ThoughtHandler thoughts = new ThoughtHandler();
    }

    public class ThoughtHandler
    {
        public MemoryThoughtHandler memories = new MemoryThoughtHandler();
    }

    public class MemoryThoughtHandler
    {
        public readonly List<ThoughtDef> Memories = new List<ThoughtDef>();

        public void TryGainMemory(ThoughtDef def) => Memories.Add(def);
    }
}

namespace Verse.AI
{
    public enum JobCondition
    {
        InterruptForced
    }

    public class Pawn_JobTracker
    {
        public JobCondition? lastEndCondition;

        public void EndCurrentJob(JobCondition condition) => lastEndCondition = condition;
    }

    public class Pawn_MindState
    {
        public MentalStateHandler mentalStateHandler = new MentalStateHandler();
        public int exitMapAfterTick = -1;
    }

    public class MentalStateHandler
    {
        public MentalStateDef CurStateDef;

        public bool TryStartMentalState(MentalStateDef stateDef, string reason, bool forceWake, bool causedByMood,
            Pawn otherPawn, bool transitionSilently)
        {
            // Always takes the new state and reports success, whereas the game can refuse to start
            // a mental state.
            CurStateDef = stateDef;
            return true;
        }
    }
}

namespace Verse.AI.Group
{
    public class LordJob
    {
    }

    public class Lord
    {
        public Faction faction;
        public LordJob LordJob;
        public List<Pawn> ownedPawns;
    }

    public static class LordMaker
    {
        public static Lord MakeNewLord(Faction faction, LordJob lordJob, Map map, IEnumerable<Pawn> startingPawns)
        {
            var lord = new Lord { faction = faction, LordJob = lordJob, ownedPawns = startingPawns.ToList() };
            map.lords.Add(lord);
            return lord;
        }
    }
}

namespace RimWorld
{
    using Verse;
    using Verse.AI.Group;

    public class Faction
    {
        public FactionDef def;

        /// <summary>
        /// Makes a new faction on every read, so two reads are never the same object; the game
        /// returns the world's single mechanoid faction.
        /// </summary>
        public static Faction OfMechanoids => new Faction { def = FactionDefOf.Mechanoid };

        public string Name => def.label;
    }

    public class LordJob_AssaultColony : LordJob
    {
        public Faction assaulterFaction;
        public bool[] options;

        public LordJob_AssaultColony(Faction assaulterFaction, params bool[] options)
        {
            this.assaulterFaction = assaulterFaction;
            this.options = options;
        }
    }
}
