/*
 * Checks the rapid ageing disease and the youth serum on single generated pawns, with no raid
 * involved. Patient reloads the game and mod before making each pawn, so each test starts from
 * fresh static state. TickDays then drives the shared tick manager one tick at a time for that
 * pawn.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace SometimesRaidsGoWrong.Tests
{
    public class AgeingTests
    {
        private static Pawn Patient(int age)
        {
            Host.Load();
            var pawn = PawnGenerator.GeneratePawn(PawnKindDef.Named("Raider_Brawler"), null);
            // Ages are stored in ticks at 3,600,000 per year, so 60 becomes 216,000,000, and the L
            // suffix keeps the product in long.
            pawn.ageTracker.AgeBiologicalTicks = age * 3600000L;
            return pawn;
        }

        private static void TickDays(Pawn pawn, int days)
        {
            // A day is 60,000 ticks, so five days run 300,000 single ticks.
            for (var tick = 0; tick < days * 60000; tick++) Find.TickManager.DoSingleTick(pawn);
        }

        [Fact]
        public void LateRapidAgeingAddsYearsBirthdaysAndAlzheimers()
        {
            var pawn = Patient(60);
            pawn.health.AddHediff(HediffDef.Named("RapidAgeing")).Severity = 0.8f;
            TickDays(pawn, 1);
            // Starting at 60, this expects 11 to 30 years to be added within one day at severity
            // 0.8.
            Assert.InRange(pawn.ageTracker.AgeBiologicalYears, 71, 90);
            Assert.True(pawn.health.hediffSet.HasHediff(HediffDef.Named("Frail")));
            Assert.True(pawn.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named("Alzheimers")).Severity > 0.1f);
        }

        [Fact]
        public void EarlyRapidAgeingHurtsKidneysAndImmunityEndsIt()
        {
            var pawn = Patient(30);
            var disease = pawn.health.AddHediff(HediffDef.Named("RapidAgeing"));
            disease.Severity = 0.65f;
            TickDays(pawn, 5);
            // At severity 0.65, five days add no years, and the harm lands on a kidney instead.
            Assert.Equal(30, pawn.ageTracker.AgeBiologicalYears);
            var damage = pawn.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named("ChemicalDamageSevere"));
            Assert.Equal("Kidney", damage.Part.def.defName);

            // Full immunity for the disease's def is expected to remove the disease within a day.
            pawn.health.immunity.immunities[disease.def] = 1f;
            TickDays(pawn, 1);
            Assert.False(pawn.health.hediffSet.HasHediff(disease.def));
        }

        [Fact]
        public void YouthSerumCuresAgeingAndOldAgeAndMakesTheOldYoung()
        {
            var serumDef = DefDatabase<ThingDef>.GetNamed("SRGW_YouthSerum");
            var old = Patient(80);
            old.health.AddHediff(HediffDef.Named("RapidAgeing"));
            old.ageTracker.DebugForceBirthdayBiological();
            old.health.AddHediff(HediffDef.Named("ChemicalDamageSevere"));
            ((ThingWithComps)ThingMaker.MakeThing(serumDef)).GetComp<CompUseEffect>().DoEffect(old);
            // Single fails unless exactly one hediff is left, so the serum must clear the ageing
            // and the birthday's effects while the chemical damage stays.
            Assert.Equal("ChemicalDamageSevere", old.health.hediffSet.hediffs.Single().def.defName);
            Assert.Contains("Rapid ageing has been cured.", Messages.received);
            Assert.Contains("Bad back has been healed.", Messages.received);
            Assert.InRange(old.ageTracker.AgeBiologicalYears, 18, 36);

            var young = Patient(17);
            ((ThingWithComps)ThingMaker.MakeThing(serumDef)).GetComp<CompUseEffect>().DoEffect(young);
            // A 17-year-old keeps the same age, so the serum does not make young pawns younger.
            Assert.Equal(17, young.ageTracker.AgeBiologicalYears);
        }
    }
}
