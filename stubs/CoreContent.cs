// Stand-in for the game's core content: the game's own defs and Keyed strings that the mod
// names, made plainly in code.
using RimWorld;

namespace Verse
{
    public static class CoreContent
    {
        public static void Load()
        {
            Add(new PawnGroupKindDef(), "Combat");
            Add(new ThoughtDef(), "Catharsis");
            Add(new TraitDef(), "DrugDesire");
            Add(new MentalStateDef(), "ManhunterPermanent");
            Add(new MessageTypeDef(), "PositiveEvent");
            Add(new MessageTypeDef(), "SilentInput");
            Add(new PawnCapacityDef(), "Moving");
            Add(new PawnCapacityDef(), "Breathing");
            Add(new PawnCapacityDef(), "BloodFiltration");
            Add(new ConceptDef(), "EquippingWeapons");
            Add(new ConceptDef(), "ShieldBelts");
            Add(new LetterDef(), "ThreatBig");
            Add(new IncidentCategoryDef(), "ThreatBig");
            Add(new JobDef(), "UseItem");
            Add(new RaidStrategyDef(), "ImmediateAttack");
            Add(new PawnsArrivalModeDef { walkIn = true }, "EdgeWalkIn");
            foreach (var mode in new[] { "EdgeDrop", "CenterDrop", "RandomDrop", "EdgeDropGroups" })
                Add(new PawnsArrivalModeDef(), mode);

            Add(new HediffDef { initialSeverity = 0.1f }, "Alzheimers", "alzheimer's");
            Add(new HediffDef(), "ChemicalDamageSevere", "chemical damage");
            Add(new HediffDef { isBad = false }, "AlcoholHigh", "drunk");
            Add(new HediffDef { isBad = false }, "AlcoholTolerance", "alcohol tolerance");
            foreach (var (damage, injury) in new[] { ("Cut", "Cut"), ("Stab", "Stab"), ("Blunt", "Bruise") })
                Add(new DamageDef { hediff = Add(new HediffDef { injuryProps = new InjuryProps() }, injury, injury.ToLower()) },
                    damage, damage.ToLower());
            var oldAge = Add(new HediffGiverSetDef(), "OrganicStandard");
            // The game's OrganicStandard set holds many more givers; in this stub a human gets
            // only these three.
            foreach (var (hediff, label, age) in new[] { ("BadBack", "bad back", 40), ("Cataract", "cataract", 50), ("Frail", "frail", 60) })
                oldAge.hediffGivers.Add(new HediffGiver_Birthday { hediff = Add(new HediffDef(), hediff, label), minAge = age });

            var torso = Part("Torso", 40f);
            var neck = Part("Neck", 25f);
            var head = Part("Head", 25f);
            var skull = Part("Skull", 25f, true);
            var brain = Part("Brain", 10f);
            var heart = Part("Heart", 15f);
            var lung = Part("Lung", 15f);
            var kidney = Part("Kidney", 15f);
            var arm = Part("Arm", 30f);
            var leg = Part("Leg", 30f);
            kidney.tags.Add(Add(new BodyPartTagDef(), "BloodFiltrationKidney"));
            kidney.spawnThingOnRemoved =
                Add(new ThingDef { thingCategories = { Add(new ThingCategoryDef(), "BodyPartsNatural") } }, "Kidney", "kidney");
            const BodyPartDepth inside = BodyPartDepth.Inside, outside = BodyPartDepth.Outside;
            var human = Body("Human", (torso, outside, 0.3f), (neck, outside, 0.08f), (head, outside, 0.08f),
                (skull, inside, 0.02f), (brain, inside, 0.02f), (heart, inside, 0.02f), (lung, inside, 0.02f),
                (lung, inside, 0.02f), (kidney, inside, 0.02f), (kidney, inside, 0.02f), (arm, outside, 0.08f),
                (arm, outside, 0.08f), (leg, outside, 0.12f), (leg, outside, 0.12f));
            var mechanoid = Body("Mechanoid", (torso, outside, 0.5f), (head, outside, 0.2f), (leg, outside, 0.15f),
                (leg, outside, 0.15f));
            var quadruped = Body("QuadrupedAnimal", (torso, outside, 0.5f), (head, outside, 0.1f), (brain, inside, 0.02f),
                (leg, outside, 0.1f), (leg, outside, 0.1f), (leg, outside, 0.1f), (leg, outside, 0.1f));

            var flesh = Add(new FleshTypeDef(), "Normal");
            var humanRace = Race("Human", "human", new RaceProperties { body = human, FleshType = flesh, humanlike = true });
            humanRace.race.hediffGiverSets.Add(oldAge);
            var mechanoidRace = Race("Mech_Body", "mechanoid",
                new RaceProperties { body = mechanoid, FleshType = Add(new FleshTypeDef(), "Mechanoid") });
            var wargRace = Race("Warg", "warg", new RaceProperties { body = quadruped, FleshType = flesh, predator = true });

            Add(new ThingDef(), "Apparel_ShieldBelt", "shield belt");
            Add(new ThingDef(), "MeteoriteIncoming", "meteorite");
            Add(new ThingSetMakerDef { root = new ThingSetMaker { thingDef = Add(new ThingDef(), "ChunkGranite", "granite chunk") } },
                "Meteorite");
            var rifle = Add(new ThingDef(), "Gun_Rifle", "rifle");
            var grenades = Add(new ThingDef { thingCategories = { Add(new ThingCategoryDef(), "Grenades") } },
                "Weapon_GrenadeFrag", "frag grenades");

            Add(new BiomeDef(), "TemperateForest", "temperate forest").AllWildAnimals.Add(Kind("Warg", "warg", wargRace, 85f));
            Kind("WildMan", "wild man", humanRace, 30f);
            Add(new FactionDef
            {
                pawnKinds =
                {
                    Kind("Raider_Gunner", "gunner", humanRace, 65f, rifle),
                    Kind("Raider_Grenadier", "grenadier", humanRace, 75f, grenades),
                    Kind("Raider_Brawler", "brawler", humanRace, 45f)
                }
            }, "Pirate", "pirates");
            Add(new FactionDef
            {
                earliestRaidDays = 45f,
                pawnKinds = { Kind("Mech_Scout", "scout mech", mechanoidRace, 150f), Kind("Mech_Heavy", "heavy mech", mechanoidRace, 250f) }
            }, "Mechanoid", "mechanoids");

            Translator.keyed["MessageHediffCuredByItem"] = "{0} has been cured.";
            Translator.keyed["MessageBodyPartCuredByItem"] = "{0} has been healed.";
        }

        private static T Add<T>(T def, string defName, string label = null) where T : Def
        {
            def.defName = defName;
            def.label = label ?? defName;
            DefDatabase.all.Add(def);
            return def;
        }

        private static BodyPartDef Part(string defName, float hitPoints, bool solid = false) =>
            Add(new BodyPartDef { hitPoints = hitPoints, solid = solid }, defName, defName.ToLower());

        private static BodyDef Body(string defName, params (BodyPartDef def, BodyPartDepth depth, float coverage)[] parts)
        {
            var body = Add(new BodyDef(), defName);
            foreach (var (def, depth, coverage) in parts)
                body.AllParts.Add(new BodyPartRecord { def = def, depth = depth, coverageAbs = coverage });
            return body;
        }

        private static ThingDef Race(string defName, string label, RaceProperties race) =>
            Add(new ThingDef { thingClass = typeof(Pawn), race = race }, defName, label);

        private static PawnKindDef Kind(string defName, string label, ThingDef race, float combatPower, ThingDef weapon = null) =>
            Add(new PawnKindDef { race = race, combatPower = combatPower, weapon = weapon }, defName, label);
    }
}
