// Stand-in for the game's API: defs, the def database and the DefOf classes bound to it.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    /// <summary>
    /// A named piece of content, loaded from a mod's Defs or made as the game's core content.
    /// </summary>
    public class Def
    {
        public string defName;
        public string label;
        public string description;

        public override string ToString() => defName;
    }

    public static class DefDatabase
    {
        public static readonly List<Def> all = new List<Def>();

        /// <summary>
        /// Points every static field of the DefOf classes at the def of the field's name.
        /// </summary>
        public static void BindDefOfs()
        {
            foreach (var type in typeof(Def).Assembly.GetTypes().Where(t => t.Name.EndsWith("DefOf")))
                foreach (var field in type.GetFields())
                    field.SetValue(null, all.FirstOrDefault(d => field.FieldType.IsInstanceOfType(d) && d.defName == field.Name));
        }
    }

    public static class DefDatabase<T> where T : Def
    {
        public static IEnumerable<T> AllDefs => DefDatabase.all.OfType<T>();

        /// <summary>
        /// A missing name gives null silently here; the game's GetNamed logs an error before
        /// returning null.
        /// </summary>
        public static T GetNamed(string defName) => AllDefs.FirstOrDefault(d => d.defName == defName);
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public RaceProperties race;
        public List<ThingCategoryDef> thingCategories = new List<ThingCategoryDef>();
        public List<CompProperties> comps = new List<CompProperties>();
        public GraphicData graphicData;
        public int stackLimit = 1;

        /// <summary>
        /// Only the thing's own categories count here; the game also accepts a category that lies
        /// above one of them.
        /// </summary>
        public bool IsWithinCategory(ThingCategoryDef category) => thingCategories.Contains(category);
    }

    public class ThingCategoryDef : Def
    {
        public static ThingCategoryDef Named(string defName) => DefDatabase<ThingCategoryDef>.GetNamed(defName);
    }

    public class GraphicData
    {
        public string texPath;
        public Type graphicClass;
    }

    public class Graphic_Single
    {
    }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
        public List<HediffStage> stages;
        public List<HediffCompProperties> comps;
        public bool isBad = true;
        public float initialSeverity = 0.5f;
        public InjuryProps injuryProps;
        public AddedBodyPartProps addedPartProps;

        // The stand-in has no drugs that addict.
        public bool IsAddiction => false;

        public static HediffDef Named(string defName) => DefDatabase<HediffDef>.GetNamed(defName);
    }

    public class HediffStage
    {
        public string label;
        public float minSeverity;
        public float partEfficiencyOffset;
    }

    public class HediffCompProperties
    {
    }

    public class InjuryProps
    {
    }

    public class AddedBodyPartProps
    {
    }

    public class HediffGiverSetDef : Def
    {
        public List<HediffGiver> hediffGivers = new List<HediffGiver>();
    }

    public class HediffGiver
    {
        public HediffDef hediff;
    }

    public class RaceProperties
    {
        public BodyDef body;
        public FleshTypeDef FleshType;
        public bool humanlike;
        public bool predator;
        public List<HediffGiverSetDef> hediffGiverSets = new List<HediffGiverSetDef>();

        public bool IsMechanoid => FleshType == FleshTypeDefOf.Mechanoid;

        public bool IsFlesh => !IsMechanoid;
    }

    public class BodyDef : Def
    {
        public List<BodyPartRecord> AllParts = new List<BodyPartRecord>();
    }

    public class BodyPartRecord
    {
        public BodyPartDef def;
        public BodyPartDepth depth;
        public float coverageAbs;
    }

    public class BodyPartDef : Def
    {
        public float hitPoints = 10f;
        public bool solid;
        public List<BodyPartTagDef> tags = new List<BodyPartTagDef>();
        public ThingDef spawnThingOnRemoved;

        /// <summary>
        /// Both arguments are ignored here; in the game, an added part on this part or on a parent
        /// can decide solidity.
        /// </summary>
        public bool IsSolid(BodyPartRecord part, List<Hediff> hediffs) => solid;
    }

    public enum BodyPartDepth
    {
        Undefined,
        Inside,
        Outside
    }

    // The stand-in's body parts have no heights.
    public enum BodyPartHeight
    {
        Undefined
    }

    public class PawnKindDef : Def
    {
        public ThingDef race;
        public float combatPower;
        public ThingDef weapon;

        public RaceProperties RaceProps => race.race;

        public static PawnKindDef Named(string defName) => DefDatabase<PawnKindDef>.GetNamed(defName);
    }

    public class DamageDef : Def
    {
        public HediffDef hediff;
    }

    public class BodyPartTagDef : Def
    {
    }

    public class FleshTypeDef : Def
    {
    }

    public class PawnCapacityDef : Def
    {
    }

    public class MentalStateDef : Def
    {
    }

    public class MessageTypeDef : Def
    {
    }

    public class LetterDef : Def
    {
    }

    public class JobDef : Def
    {
    }
}

namespace RimWorld
{
    using Verse;

    public class FactionDef : Def
    {
        public float earliestRaidDays;
        public List<PawnKindDef> pawnKinds = new List<PawnKindDef>();

        /// <summary>
        /// The group kind is ignored and the cheapest kind's combat power is taken, e.g. 45 for the
        /// pirates' brawler; the game asks the faction's group makers of that kind instead.
        /// </summary>
        public float MinPointsToGeneratePawnGroup(PawnGroupKindDef groupKind) => pawnKinds.Min(k => k.combatPower);
    }

    public class BiomeDef : Def
    {
        public List<PawnKindDef> AllWildAnimals { get; } = new List<PawnKindDef>();
    }

    public class IncidentDef : Def
    {
        public Type workerClass;
        public IncidentCategoryDef category;
        public string letterLabel;
        public string letterText;
        public LetterDef letterDef;
        private IncidentWorker worker;

        public IncidentWorker Worker
        {
            get
            {
                if (worker == null)
                {
                    worker = (IncidentWorker)Activator.CreateInstance(workerClass);
                    worker.def = this;
                }
                return worker;
            }
        }
    }

    public class IncidentCategoryDef : Def
    {
    }

    public class RaidStrategyDef : Def
    {
        /// <summary>
        /// Each strategy gets a plain RaidStrategyWorker with no def set; the game builds the def's
        /// own worker class and points it at the def.
        /// </summary>
        public RaidStrategyWorker Worker { get; } = new RaidStrategyWorker();
    }

    public class PawnsArrivalModeDef : Def
    {
        public bool walkIn;
        private PawnsArrivalModeWorker worker;

        /// <summary>
        /// Every mode shares the base worker type here; the game makes an instance of the def's own
        /// worker class.
        /// </summary>
        public PawnsArrivalModeWorker Worker => worker ??= new PawnsArrivalModeWorker { def = this };
    }

    public class StorytellerDef : Def
    {
        public List<StorytellerCompProperties> comps = new List<StorytellerCompProperties>();
    }

    public class StorytellerCompProperties
    {
    }

    public class StorytellerCompProperties_RandomMain : StorytellerCompProperties
    {
    }

    public class ThingSetMakerDef : Def
    {
        public ThingSetMaker root;
    }

    /// <summary>
    /// Makes a set of things: between 8 and 12 of its thing def.
    /// </summary>
    public class ThingSetMaker
    {
        public ThingDef thingDef;

        public List<Thing> Generate() =>
            Enumerable.Range(0, Rand.RangeInclusive(8, 12)).Select(_ => ThingMaker.MakeThing(thingDef)).ToList();
    }

    public class HediffCompProperties_Immunizable : HediffCompProperties
    {
        public float immunityPerDaySick;
        public float severityPerDayNotImmune;
        public float severityPerDayImmune;
    }

    /// <summary>
    /// Gives its hediff at a birthday once the pawn has reached the giver's age.
    /// </summary>
    public class HediffGiver_Birthday : HediffGiver
    {
        public int minAge;

        public void TryApply(Pawn pawn)
        {
            if (pawn.ageTracker.AgeBiologicalYears >= minAge && !pawn.health.hediffSet.HasHediff(hediff))
                pawn.health.AddHediff(hediff);
        }
    }

    public class CompProperties_UseEffect : CompProperties
    {
    }

    public class CompProperties_Usable : CompProperties
    {
        public JobDef useJob;
        public string useLabel;
    }

    public class PawnGroupKindDef : Def
    {
    }

    public class ThoughtDef : Def
    {
    }

    public class TraitDef : Def
    {
    }

    public class ConceptDef : Def
    {
    }

    public static class FactionDefOf
    {
        public static FactionDef Mechanoid;
    }

    public static class PawnGroupKindDefOf
    {
        public static PawnGroupKindDef Combat;
    }

    public static class PawnKindDefOf
    {
        public static PawnKindDef WildMan;
    }

    public static class ThoughtDefOf
    {
        public static ThoughtDef Catharsis;
    }

    public static class TraitDefOf
    {
        public static TraitDef DrugDesire;
    }

    public static class FleshTypeDefOf
    {
        public static FleshTypeDef Mechanoid;
    }

    public static class HediffDefOf
    {
        public static HediffDef AlcoholHigh;
    }

    public static class RaidStrategyDefOf
    {
        public static RaidStrategyDef ImmediateAttack;
    }

    public static class PawnsArrivalModeDefOf
    {
        public static PawnsArrivalModeDef EdgeWalkIn;
    }

    public static class ThingDefOf
    {
        public static ThingDef Apparel_ShieldBelt;
        public static ThingDef MeteoriteIncoming;
    }

    public static class ThingSetMakerDefOf
    {
        public static ThingSetMakerDef Meteorite;
    }

    public static class MentalStateDefOf
    {
        public static MentalStateDef ManhunterPermanent;
    }

    public static class PawnCapacityDefOf
    {
        public static PawnCapacityDef Moving;
        public static PawnCapacityDef Breathing;
        public static PawnCapacityDef BloodFiltration;
    }

    public static class BodyPartTagDefOf
    {
        public static BodyPartTagDef BloodFiltrationKidney;
    }

    public static class BodyPartDefOf
    {
        public static BodyPartDef Brain;
    }

    public static class DamageDefOf
    {
        public static DamageDef Blunt;
        public static DamageDef Cut;
        public static DamageDef Stab;
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef PositiveEvent;
        public static MessageTypeDef SilentInput;
    }

    public static class ConceptDefOf
    {
        public static ConceptDef EquippingWeapons;
        public static ConceptDef ShieldBelts;
    }
}
