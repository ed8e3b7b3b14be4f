/*
 * Registers the mod, builds the fixed list of seven mishaps with their eligibility flags, and
 * loads the player's per-mishap toggles. The settings window shows and flips those toggles.
 * GetAvailableGoWrongs combines the flags, the raid's parameters and the toggles into the
 * candidates the raid worker draws from. Both rely on the static list and the static settings, and
 * the list must exist before the settings load, because loading fills missing toggles from it.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using static System.Environment;

namespace SometimesRaidsGoWrong
{
    internal class SRGW_Loader : Mod
    {
        /// <summary>
        /// Initialise runs first because ExposeData reads listGoWrongs when no toggles were saved.
        /// </summary>
        public SRGW_Loader(ModContentPack content) : base(content)
        {
            Initialise();
            settings = GetSettings<SRGW_Settings>();
        }

        /// <summary>
        /// These strings are translation keys passed to Translate, not display text.
        /// </summary>
        public const string ModName = "SRGW_ModName";
        private const string LabelChooseGoWrongs = "SRGW_Debug_Can_Choose";
        private const string LabelSettingDebug = "SRGW_Debug";
        private const string LabelDownloadFromOfficialSites = "SRGW_OfficialSites";
        private const string LabelEventsHeading = "SRGW_EventListingTitle";
        /// <summary>
        /// Joined to a mishap's InternalName to form its description key; for example, RunWild
        /// gives SRGW_Event_RunWild.
        /// </summary>
        private const string LabelEventDescription_Prefix = "SRGW_Event_";
        public static SRGW_Settings settings;

        public static List<GoWrong>
            listGoWrongs;

        /// <summary>
        /// Builds a predicate that matches a ToggledGoWrong by its exact InternalName.
        /// </summary>
        public static Predicate<ToggledGoWrong> WithMatchingInternalName(string thisName) =>
            t => t.InternalName == thisName;

        public override string SettingsCategory()
        {
            return ModName.Translate();
        }

        /// <summary>
        /// The left column, a third of the width, holds the checkboxes and, in choose mode, one
        /// toggle button per stored entry. The right column, two thirds wide, lists the
        /// descriptions of enabled entries.
        /// </summary>
        public override void DoSettingsWindowContents(Rect inRect)
        {
            string enabledDescriptions = "";
            var listing_Standard = new Listing_Standard {ColumnWidth = inRect.width / 3};
            listing_Standard.Begin(inRect);
            listing_Standard.CheckboxLabeled(LabelSettingDebug.Translate(), ref settings.debugMode);
            listing_Standard.Gap();

            listing_Standard.CheckboxLabeled(LabelChooseGoWrongs.Translate(), ref settings.chooseGoWrongsMode);
            listing_Standard.Gap();
            if (settings.chooseGoWrongsMode)
            {
                // Adds any mishap missing from the saved toggles as enabled, so new entries also
                // get a button.
                foreach (var gw in listGoWrongs)
                    if (!settings.savedToggles.ContainsKey(gw.InternalName))
                        settings.savedToggles.Add(gw.InternalName, true);

                // Clicks are collected and applied after the loop because changing savedToggles
                // while enumerating it would throw.
                var toBeToggled = new List<string>();

                foreach (var storedGW in settings.savedToggles)
                {
                    if (listing_Standard.ButtonText("Toggle " + storedGW.Key)) toBeToggled.Add(storedGW.Key);
                    listing_Standard.Gap(6f);
                }

                foreach (var entry in toBeToggled) settings.savedToggles[entry] = !settings.savedToggles[entry];
                toBeToggled.Clear();
                listing_Standard.Gap();
            }

            //Stage Right
            listing_Standard.NewColumn();
            listing_Standard.ColumnWidth = inRect.width * 2 / 3;
            listing_Standard.Label(LabelEventsHeading.Translate());

            listing_Standard.Gap();
            //For each possible event, get its name and description
            foreach (var gw in settings.savedToggles)
                if (gw.Value)
                {
                    enabledDescriptions += gw.Key + ": " + (LabelEventDescription_Prefix + gw.Key).Translate();
                    enabledDescriptions += NewLine;
                }

            listing_Standard.Label(enabledDescriptions);

            listing_Standard.Gap(24f);

            listing_Standard.Label(LabelDownloadFromOfficialSites.Translate());

            listing_Standard.Gap();
            listing_Standard.End();
        }

        /// <summary>
        /// Keeps a mishap only if it suits the arrival kind and the faction, and its toggle exists
        /// and is true. A mishap that summons mechanoids also needs enough days and points. A
        /// mishap with no saved toggle is never returned. For example, a drop-pod raid by a
        /// non-mechanoid faction yields RapidAgeing, PodMalfunction, DrunkDrop and RunWild, minus
        /// any that are disabled.
        /// </summary>
        public static List<GoWrong> GetAvailableGoWrongs(
            List<GoWrong>
                masterList, int daysPassed, IncidentParms parms)
        {
            var availableGoWrong =
                new List<GoWrong>();
            // True for any arrival mode that is not walk-in, so all drop modes count as pods.
            var arrivesByDrop = !parms.raidArrivalMode.walkIn;
            var isMechanoidRaid = parms.faction.def == FactionDefOf.Mechanoid;

            foreach (var gw in masterList)
            {
                // && binds tighter than ||, so this skips non-pod mishaps for drop raids and
                // non-walk-in mishaps for walk-in raids.
                if (arrivesByDrop && !gw.PodsCanUse || !arrivesByDrop && !gw.WalkinCanUse) continue;
                if (isMechanoidRaid && !gw.MechanoidsCanUse) continue;
                // A summoning mishap waits until mechanoids could raid at all and until the points
                // can pay for a mechanoid combat group.
                if (gw.SummonsMechanoids && daysPassed < FactionDefOf.Mechanoid.earliestRaidDays) continue;
                if (gw.SummonsMechanoids && parms.points <
                    FactionDefOf.Mechanoid.MinPointsToGeneratePawnGroup(PawnGroupKindDefOf.Combat))
                    continue;
                foreach (var toggledGW in settings.savedToggles)
                    if (toggledGW.Key == gw.InternalName && toggledGW.Value)
                    {
                        availableGoWrong.Add(gw);
                        break;
                    }
            }

            return availableGoWrong;
        }


        /// <summary>
        /// Rebuilds the master list from scratch on each call; its order is the order in which
        /// candidates are filtered.
        /// </summary>
        public void Initialise()
        {
            listGoWrongs = new List<GoWrong>();
            listGoWrongs.Add(new GoWrong
            {
                InternalName = "RapidAgeing", PodsCanUse = true, WalkinCanUse = true, MechanoidsCanUse = false,
                SummonsMechanoids = false
            });
            listGoWrongs.Add(new GoWrong
            {
                InternalName = "Manhunters", PodsCanUse = false, WalkinCanUse = true, MechanoidsCanUse = false,
                SummonsMechanoids = false
            });
            listGoWrongs.Add(new GoWrong
            {
                InternalName = "PodMalfunction", PodsCanUse = true, WalkinCanUse = false, MechanoidsCanUse = true,
                SummonsMechanoids = false
            });
            listGoWrongs.Add(new GoWrong
            {
                InternalName = "Meteorites", PodsCanUse = false, WalkinCanUse = true, MechanoidsCanUse = true,
                SummonsMechanoids = false
            });
            listGoWrongs.Add(new GoWrong
            {
                InternalName = "DrunkDrop", PodsCanUse = true, WalkinCanUse = false, MechanoidsCanUse = false,
                SummonsMechanoids = false
            });
            listGoWrongs.Add(new GoWrong
            {
                InternalName = "BurningMen", PodsCanUse = false, WalkinCanUse = true, MechanoidsCanUse = false,
                SummonsMechanoids = true
            });
            listGoWrongs.Add(new GoWrong
            {
                InternalName = "RunWild", PodsCanUse = true, WalkinCanUse = true, MechanoidsCanUse = false,
                SummonsMechanoids = false
            });
        }

        public class SRGW_Settings : ModSettings
        {
            public bool chooseGoWrongsMode;
            public bool debugMode;

            public Dictionary<string, bool>
                savedToggles = new Dictionary<string, bool>();


            public override void ExposeData()
            {
                base.ExposeData();
                // The fourth argument, true, forces these flags to be written even when they hold
                // their default of false.
                Scribe_Values.Look(ref chooseGoWrongsMode, "mode_ChooseGoWrongsMode", false, true);
                Scribe_Values.Look(ref debugMode, "mode_debug", false, true);

                Scribe_Collections.Look(ref savedToggles, "ChosenGoWrongs", LookMode.Value, LookMode.Value);
                // When loading finds no stored dictionary, every mishap starts enabled; this needs
                // listGoWrongs to be built already.
                if (savedToggles == null)
                {
                    savedToggles = new Dictionary<string, bool>();
                    foreach (var gw in listGoWrongs) savedToggles.Add(gw.InternalName, true);
                }
            }
        }
    }
}
