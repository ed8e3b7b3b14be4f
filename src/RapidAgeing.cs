/*
 * A hediff that ages its pawn in bursts. Every 3600 ticks it runs a progress step, and on three
 * steps in four that step does one of two things. At early stages it may put severe chemical
 * damage on a kidney; from stage 5 on it pushes biological age forward by an amount set by
 * severity and divided by blood filtration. Past age 70 the step also adds or worsens Alzheimer's
 * on the brain. The hediff leaves once immunity to its own def reaches 1, through ShouldRemove and
 * also by removing itself inside the step, and mechanoid pawns are never aged.
 */
using System;
using System.Collections.Generic;
using Verse;
using RimWorld;
using UnityEngine;

namespace SometimesRaidsGoWrong
{
    public class RapidAgeing : HediffWithComps
    {
        /// <summary>
        /// Ticks between progress steps; IsHashIntervalTick offsets the firing tick by the pawn's
        /// hash, so each pawn steps on its own schedule.
        /// </summary>
        private const int AgeUpInterval = 3600;

        /// <summary>
        /// Age gain in years at severity 0 and at severity 1, with severity lerping between them.
        /// </summary>
        private const float DeadlyYearsLowAgeIncrement = 0.05f;

        private const float DeadlyYearsHighAgeIncrement = 1.8f;

        private const string DeadlyYearsDementiaDiffDef = "Alzheimers";

        private const string DeadlyYearsChemDamageDiffDef = "ChemicalDamageSevere";

        public override void Tick()
        {
            this.ageTicks++;
            if (pawn.IsHashIntervalTick(AgeUpInterval))
            {
                this.TheDeadlyYearsProgress(ref pawn);
            }
        }

        public override bool ShouldRemove
        {
            get
            {
                // Immunity to this hediff's own def at 1 or above removes it; below that the base
                // rules decide.
                if (this.pawn.health.immunity.GetImmunity(this.def) >= 1f)
                {
                    return true;
                }
                return base.ShouldRemove;
            }
        }

        private void TheDeadlyYearsProgress(ref Pawn pawn)
        {
            if (pawn.def.race.IsMechanoid)
            {
                return;
            }
            if (!HediffUtility.FullyImmune(this))
            {
                float ageToYearConvert = 0f;
                // A quarter of the steps do nothing at all, not even the kidney check.
                if (Rand.Value < 0.25f) return;
                float bloodFiltration = pawn.health.capacities.GetLevel(PawnCapacityDefOf.BloodFiltration);
                if (CurStageIndex < 5)
                {
                    // Stages 0 to 4 risk kidney damage with a chance of stage/40: stage 0 never,
                    // stage 4 one time in ten.
                    float chemicalDamageChance = this.CurStageIndex / 40f;
                    if (Rand.Value < chemicalDamageChance)
                    {
                        this.AddChemicalDamage(ref pawn);

                    }

                }
                else
                {
                    // Example: severity 0.5 gives 0.925 years, and blood filtration at 0.5 doubles
                    // that to 1.85, so one birthday is forced and 1.85 × 3,600,000 = 6,660,000
                    // ticks are added below.
                    ageToYearConvert = Mathf.Lerp(DeadlyYearsLowAgeIncrement, DeadlyYearsHighAgeIncrement, this.Severity);
                    ageToYearConvert /= bloodFiltration;

                    // Each whole year forces a biological birthday; the fraction is dropped here,
                    // but the full value still drives the tick increase.
                    int numYearsToAdd = (int)ageToYearConvert;
                    for (int yearIncrementCounter = 1; yearIncrementCounter <= numYearsToAdd; yearIncrementCounter++)
                    {
                        pawn.ageTracker.DebugForceBirthdayBiological();
                    }
                    pawn.ageTracker.AgeBiologicalTicks += (long)(3600000f * ageToYearConvert);
                    int age = pawn.ageTracker.AgeBiologicalYears;
                    if (age > 70)
                    {
                        this.AddOrProgressAlzheimers(ref pawn, Severity);
                    }
                }
            }
            else
            {
                pawn.health.RemoveHediff(this);
            }
        }

        /// <summary>
        /// Takes at most the first two parts, in body order, that are tagged for kidney blood
        /// filtration, drop a natural body part when removed, and have part health above 0.85. It
        /// then puts severe chemical damage on one of them at random, and does nothing when none
        /// qualifies.
        /// </summary>
        private void AddChemicalDamage(ref Pawn p)
        {
            HediffSet hediffSet = p.health.hediffSet;
            HediffDef ageDamageDiseaseDef = HediffDef.Named(DeadlyYearsChemDamageDiffDef);
            List<BodyPartRecord> allParts = p.def.race.body.AllParts;
            List<BodyPartRecord> canDamageParts = new List<BodyPartRecord>();
            for (int i = 0; i < allParts.Count && canDamageParts.Count < 2; i++)
            {
                if (allParts[i].def.tags.Contains(BodyPartTagDefOf.BloodFiltrationKidney) && allParts[i].def.spawnThingOnRemoved != null && allParts[i].def.spawnThingOnRemoved.thingCategories.Contains(ThingCategoryDef.Named("BodyPartsNatural")) && hediffSet.GetPartHealth(allParts[i]) > 0.85f)
                {
                    canDamageParts.Add(allParts[i]);
                }
            }
            if (canDamageParts.Count != 0)
            {
                p.health.AddHediff(ageDamageDiseaseDef, canDamageParts.RandomElement(), null, null);
            }
        }

        /// <summary>
        /// If the pawn lacks the dementia hediff, it is added on the first body part whose def is
        /// Brain. If the pawn has it, its severity grows by a random 0.0001 to 0.02 × this hediff's
        /// severity, so at most 0.01 at severity 0.5.
        /// </summary>
        private void AddOrProgressAlzheimers(ref Pawn p, float causingHediffSeverity)
        {
            HediffSet hediffSet = p.health.hediffSet;
            HediffDef ageDementiaDiseaseDef = HediffDef.Named(DeadlyYearsDementiaDiffDef);
            if (!hediffSet.HasHediff(ageDementiaDiseaseDef))
            {
                List<BodyPartRecord> allParts = p.def.race.body.AllParts;
                BodyPartRecord brainPart = new BodyPartRecord();
                for (int i = 0; i < allParts.Count; i++)
                {
                    if (allParts[i].def == BodyPartDefOf.Brain)
                    {
                        brainPart = allParts[i];
                        break;
                    }
                }
                if (brainPart != null)
                {
                    p.health.AddHediff(ageDementiaDiseaseDef, brainPart);
                }
            }
            else
            {
                float randomIncreaseAmount = Rand.Range(0.0001f, 0.02f * causingHediffSeverity);
                this.IncreaseSeverity(ref p, ageDementiaDiseaseDef, randomIncreaseAmount);
            }
        }

        /// <summary>
        /// Adds the amount to every hediff of the given def and clamps each one at 1.
        /// </summary>
        private void IncreaseSeverity(ref Pawn p, HediffDef hediffDef, float randomIncreaseAmount)
        {
            for (int i = 0; i < p.health.hediffSet.hediffs.Count; i++)
            {
                if (p.health.hediffSet.hediffs[i].def == hediffDef)
                {
                    p.health.hediffSet.hediffs[i].Severity += randomIncreaseAmount;
                    if (p.health.hediffSet.hediffs[i].Severity > 1f)
                    {
                        p.health.hediffSet.hediffs[i].Severity = 1f;
                    }
                }
            }
        }
    }
}
