// Stand-in for the game's API: hediffs, health, damage and age. One plain rule ties them: an
// injury lowers its part's health by its severity, and injuries add up to pain (a hundred make
// 1), which lowers moving and breathing, downs the pawn at 0.8 and kills it at 1.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public class Hediff
    {
        public HediffDef def;
        public Pawn pawn;
        public int ageTicks;
        public BodyPartRecord Part;

        public virtual float Severity { get; set; }

        public int CurStageIndex
        {
            get
            {
                for (var i = (def.stages?.Count ?? 0) - 1; i > 0; i--)
                    if (Severity >= def.stages[i].minSeverity)
                        return i;
                return 0;
            }
        }

        public HediffStage CurStage => def.stages?[CurStageIndex];

        public string LabelBase => def.label;

        public string LabelCap => LabelBase.CapitalizeFirst();

        public virtual bool ShouldRemove => Severity <= 0f;

        public virtual void Tick() => ageTicks++;
    }

    public class HediffWithComps : Hediff
    {
    }

    public class HediffSet
    {
        public readonly List<Hediff> hediffs = new List<Hediff>();
        public Pawn pawn;

        public float PainTotal => Injuries(null) / 100f;

        public bool HasHediff(HediffDef def) => GetFirstHediffOfDef(def) != null;

        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);

        public float GetPartHealth(BodyPartRecord part) => part.def.hitPoints - Injuries(part);

        /// <summary>
        /// Height, tag and parent are ignored, so only health and depth filter the parts; the game
        /// filters on all four.
        /// </summary>
        public IEnumerable<BodyPartRecord> GetNotMissingParts(BodyPartHeight height, BodyPartDepth depth,
            BodyPartTagDef tag, BodyPartRecord partParent) =>
            pawn.RaceProps.body.AllParts.Where(p =>
                GetPartHealth(p) > 0f && (depth == BodyPartDepth.Undefined || p.depth == depth));

        private float Injuries(BodyPartRecord part) =>
            hediffs.Where(h => h.def.injuryProps != null && (part == null || h.Part == part)).Sum(h => h.Severity);
    }

    /// <summary>
    /// A pawn's hediffs, immunities and capacities; the host calls HealthTick every tick.
    /// </summary>
    public class Pawn_HealthTracker
    {
        private readonly Pawn pawn;
        public readonly HediffSet hediffSet;
        public readonly ImmunityHandler immunity = new ImmunityHandler();
        public readonly PawnCapacitiesHandler capacities;
        public bool forceDowned;

        public Pawn_HealthTracker(Pawn pawn)
        {
            this.pawn = pawn;
            hediffSet = new HediffSet { pawn = pawn };
            capacities = new PawnCapacitiesHandler(pawn);
        }

        public bool Downed => forceDowned || hediffSet.PainTotal >= 0.8f;

        public Hediff AddHediff(HediffDef def, BodyPartRecord part = null, DamageInfo? dinfo = null, object result = null)
        {
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            hediff.Part = part;
            hediff.Severity = dinfo?.Amount ?? def.initialSeverity;
            hediffSet.hediffs.Add(hediff);
            if (!pawn.Dead && hediffSet.PainTotal >= 1f) pawn.Kill();
            return hediff;
        }

        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);

        public bool WouldDieAfterAddingHediff(HediffDef def, BodyPartRecord part, float severity) =>
            def.injuryProps != null && hediffSet.PainTotal + severity / 100f >= 1f;

        /// <summary>
        /// Only hediffs tick and expire here; the game's health tick also advances immunity and
        /// heals injuries.
        /// </summary>
        public void HealthTick()
        {
            foreach (var hediff in hediffSet.hediffs.ToList()) hediff.Tick();
            hediffSet.hediffs.RemoveAll(h => h.ShouldRemove);
        }
    }

    public class ImmunityHandler
    {
        public readonly Dictionary<HediffDef, float> immunities = new Dictionary<HediffDef, float>();

        public float GetImmunity(HediffDef def) => immunities.TryGetValue(def, out var immunity) ? immunity : 0f;
    }

    public class PawnCapacitiesHandler
    {
        private readonly Pawn pawn;

        public PawnCapacitiesHandler(Pawn pawn)
        {
            this.pawn = pawn;
        }

        /// <summary>
        /// Blood filtration is the kidneys' mean health; every other capacity falls with pain.
        /// </summary>
        public float GetLevel(PawnCapacityDef capacity)
        {
            var hediffSet = pawn.health.hediffSet;
            if (capacity != PawnCapacityDefOf.BloodFiltration) return Math.Max(0f, 1f - hediffSet.PainTotal);
            var kidneys = pawn.RaceProps.body.AllParts
                .Where(p => p.def.tags.Contains(BodyPartTagDefOf.BloodFiltrationKidney)).ToList();
            return kidneys.Count == 0 ? 1f : kidneys.Average(k => Math.Max(0f, hediffSet.GetPartHealth(k)) / k.def.hitPoints);
        }
    }

    public struct DamageInfo
    {
        public enum SourceCategory
        {
            ThingOrUnknown
        }

        /// <summary>
        /// Only def, amount and hit part are kept; armor penetration, angle, instigator, weapon,
        /// category and intended target are dropped, whereas the game's DamageInfo stores them.
        /// </summary>
        public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f,
            Thing instigator = null, BodyPartRecord hitPart = null, ThingDef weapon = null,
            SourceCategory category = SourceCategory.ThingOrUnknown, Thing intendedTarget = null)
        {
            Def = def;
            Amount = amount;
            HitPart = hitPart;
            AllowDamagePropagation = true;
        }

        public DamageDef Def { get; }

        public float Amount { get; }

        public BodyPartRecord HitPart { get; }

        // The stand-in's damage stays on the part it hits either way.
        public bool AllowDamagePropagation { get; private set; }

        public void SetAllowDamagePropagation(bool allow) => AllowDamagePropagation = allow;
    }

    public static class HealthUtility
    {
        public static void DamageUntilDead(Pawn p)
        {
            while (!p.Dead) p.TakeDamage(new DamageInfo(RandomViolenceDamageType(), 10f));
        }

        public static void DamageUntilDowned(Pawn p)
        {
            while (!p.Downed) p.TakeDamage(new DamageInfo(RandomViolenceDamageType(), 5f));
        }

        public static DamageDef RandomViolenceDamageType() =>
            new[] { DamageDefOf.Cut, DamageDefOf.Stab, DamageDefOf.Blunt }.RandomElement();

        /// <summary>
        /// Pawn and part are ignored; the game picks the damage's skin or solid-part hediff when
        /// the part calls for one.
        /// </summary>
        public static HediffDef GetHediffDefFromDamage(DamageDef dam, Pawn pawn, BodyPartRecord part) => dam.hediff;
    }

    public static class HediffUtility
    {
        public static bool FullyImmune(this Hediff hediff) => hediff.pawn.health.immunity.GetImmunity(hediff.def) >= 1f;
    }

    public class Pawn_AgeTracker
    {
        private readonly Pawn pawn;
        public long AgeBiologicalTicks;

        public Pawn_AgeTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public int AgeBiologicalYears => (int)(AgeBiologicalTicks / 3600000L);

        /// <summary>
        /// Holds a birthday without adding age: the race's birthday givers may give their hediffs.
        /// </summary>
        public void DebugForceBirthdayBiological()
        {
            foreach (var giver in pawn.RaceProps.hediffGiverSets.SelectMany(s => s.hediffGivers).OfType<HediffGiver_Birthday>())
                giver.TryApply(pawn);
        }
    }
}

namespace RimWorld
{
    using Verse;

    public class CompUseEffect : ThingComp
    {
        public virtual void DoEffect(Pawn usedBy)
        {
        }
    }
}
