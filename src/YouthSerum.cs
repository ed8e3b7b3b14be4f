/*
 * A use effect that undoes ageing on the pawn using the item. It removes the RapidAgeing hediff,
 * removes bad hediffs that the race's birthday givers produce, and may set biological age back to
 * a random 18 to 36 years, posting a message for each cure. Old-age hediffs are collected first
 * and removed in a second loop, because removing them while iterating the pawn's hediff list would
 * change the list being walked.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;
namespace SometimesRaidsGoWrong
{
    class YouthSerum : CompUseEffect
    {
        private const string DeadlyYearsDiffBaseDef = "RapidAgeing";

        public override void DoEffect(Pawn usedBy)
        {
            base.DoEffect(usedBy);

            // Cure Rapid Ageing
            Hediff firstHediffOfDef = usedBy.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named(DeadlyYearsDiffBaseDef));
            if (firstHediffOfDef != null)
            {
                usedBy.health.RemoveHediff(firstHediffOfDef);
                Messages.Message("MessageHediffCuredByItem".Translate(firstHediffOfDef.LabelBase.CapitalizeFirst()), usedBy, MessageTypeDefOf.PositiveEvent, true);
            }

            // Cure Old Age Impairments
            List<Hediff> oldAgeHediffs = new List<Hediff>();
            // Injuries, added parts, addictions and non-bad hediffs are never treated as old-age
            // conditions.
            foreach (Hediff current in usedBy.health.hediffSet.hediffs)
            {
                if (current.def.injuryProps != null)
                {
                    continue;
                }
                if (current.def.addedPartProps != null)
                {
                    continue;
                }
                if (current.def.IsAddiction)
                {
                    continue;
                }
                if (!current.def.isBad)
                {
                    continue;
                }
                // A hediff is listed only if a birthday giver of the pawn's race gives its def.
                List<HediffGiverSetDef> hediffGiverSets = usedBy.RaceProps.hediffGiverSets;
                for (int i = 0; i < hediffGiverSets.Count; i++)
                {
                    List<HediffGiver> hediffGivers = hediffGiverSets[i].hediffGivers;
                    for (int j = 0; j < hediffGivers.Count; j++)
                    {
                        if (hediffGivers[j].hediff != current.def)
                        {
                            continue;
                        }
                        if (hediffGivers[j] is HediffGiver_Birthday)
                        {
                            if(SRGW_Loader.settings.debugMode)
                            {
                                Messages.Message("Debug: We found a treatable old age hediff named" + hediffGivers[j].hediff.defName + " on " + usedBy.Name, MessageTypeDefOf.SilentInput, true);
                            }
                            oldAgeHediffs.Add(current);
                        }
                    }
                }
            }
            foreach (Hediff oldAgeHediff in oldAgeHediffs)
            {
                usedBy.health.RemoveHediff(oldAgeHediff);
                Messages.Message("MessageBodyPartCuredByItem".Translate(oldAgeHediff.LabelCap), usedBy, MessageTypeDefOf.PositiveEvent, true);
            }

            // Adjust Age
            int adjAge = Rand.RangeInclusive(18, 36);
            if (usedBy.ageTracker.AgeBiologicalYears > adjAge)
            {
                usedBy.ageTracker.AgeBiologicalTicks = adjAge * 3600000;
            }
        }
    }
}
