// Stand-in for the game's API: mods, their settings files and the settings window's listing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    /// <summary>
    /// A mod folder, known by the packageId in its About file.
    /// </summary>
    public class ModContentPack
    {
        public ModContentPack(string rootDir)
        {
            PackageId = XElement.Load(Path.Combine(rootDir, "About", "About.xml")).Element("packageId")?.Value;
        }

        public string PackageId { get; }
    }

    public abstract class Mod
    {
        private ModSettings modSettings;

        protected Mod(ModContentPack content)
        {
            Content = content;
        }

        public ModContentPack Content { get; }

        private string SettingsPath =>
            Path.Combine(LoadedModManager.SettingsFolder, "Mod_" + Content.PackageId + "_" + GetType().Name + ".xml");

        /// <summary>
        /// The settings, read from the settings file the first time (from an empty one if none
        /// was written yet).
        /// </summary>
        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T();
                Scribe.saving = false;
                Scribe.node = File.Exists(SettingsPath) ? XElement.Load(SettingsPath) : new XElement("SettingsBlock");
                modSettings.ExposeData();
            }
            return (T)modSettings;
        }

        public void WriteSettings()
        {
            Scribe.saving = true;
            Scribe.node = new XElement("SettingsBlock");
            modSettings.ExposeData();
            Scribe.saving = false;
            Directory.CreateDirectory(LoadedModManager.SettingsFolder);
            Scribe.node.Save(SettingsPath);
        }

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }
    }

    public abstract class ModSettings
    {
        // What the base class keeps: nothing in the stand-in.
        public virtual void ExposeData()
        {
        }
    }

    public enum LookMode
    {
        Value
    }

    /// <summary>
    /// The node being written or read, and which of the two.
    /// </summary>
    public static class Scribe
    {
        public static XElement node;
        public static bool saving;

        internal static T Read<T>(string text) => (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            if (Scribe.saving)
            {
                if (forceSave || !Equals(value, defaultValue)) Scribe.node.Add(new XElement(label, value));
            }
            else
            {
                var element = Scribe.node.Element(label);
                value = element == null ? defaultValue : Scribe.Read<T>(element.Value);
            }
        }
    }

    public static class Scribe_Collections
    {
        public static void Look<TKey, TValue>(ref Dictionary<TKey, TValue> dict, string label, LookMode keyLookMode,
            LookMode valueLookMode)
        {
            if (Scribe.saving)
            {
                if (dict != null)
                    Scribe.node.Add(new XElement(label, dict.Select(pair =>
                        new XElement("li", new XElement("key", pair.Key), new XElement("value", pair.Value)))));
            }
            else
            {
                dict = Scribe.node.Element(label)?.Elements("li").ToDictionary(
                    li => Scribe.Read<TKey>(li.Element("key").Value), li => Scribe.Read<TValue>(li.Element("value").Value));
            }
        }
    }

    /// <summary>
    /// Draws no pixels: it records each widget's text in order, and the labels the host put in
    /// clicked count as clicked until the listing ends.
    /// </summary>
    public class Listing_Standard
    {
        public static readonly List<string> drawn = new List<string>();
        public static readonly HashSet<string> clicked = new HashSet<string>();

        public float ColumnWidth { get; set; }

        public void Begin(Rect rect) => drawn.Clear();

        public void End() => clicked.Clear();

        public void Gap(float gapHeight = 12f) => drawn.Add("gap " + gapHeight);

        public void NewColumn() => drawn.Add("new column");

        public void Label(string label) => drawn.Add("label: " + label);

        public bool ButtonText(string label)
        {
            drawn.Add("button: " + label);
            return clicked.Contains(label);
        }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            if (clicked.Contains(label)) checkOn = !checkOn;
            drawn.Add("checkbox: " + label + " = " + checkOn);
        }
    }
}
