// Stand-in for the game's start-up: the core content, a mod folder's Defs and Keyed strings, and
// the construction of the mod's Mod subclasses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Verse
{
    public static class LoadedModManager
    {
        public static string SettingsFolder = "Config";

        /// <summary>
        /// Starts the game's content afresh with the mod in the folder: core content, the mod's
        /// defs, Keyed strings and DefOfs, then one instance of each Mod subclass of the assembly.
        /// </summary>
        public static List<Mod> LoadMod(string folder, Assembly assembly)
        {
            var content = new ModContentPack(folder);
            DefDatabase.all.Clear();
            Translator.keyed.Clear();
            CoreContent.Load();
            var types = typeof(Def).Assembly.GetTypes().Concat(assembly.GetTypes()).ToList();
            var elements = Directory.GetFiles(Path.Combine(folder, "Defs"), "*.xml", SearchOption.AllDirectories)
                .SelectMany(f => XElement.Load(f).Elements()).ToList();
            var defs = elements.Select(e =>
                (Def)Activator.CreateInstance(FindType(types, e.Attribute("Class")?.Value ?? e.Name.LocalName))).ToList();
            for (var i = 0; i < defs.Count; i++)
            {
                defs[i].defName = elements[i].Element("defName")?.Value;
                DefDatabase.all.Add(defs[i]);
            }

            for (var i = 0; i < defs.Count; i++) Fill(defs[i], elements[i], types);
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "Languages", "English", "Keyed"), "*.xml"))
                foreach (var entry in XElement.Load(file).Elements())
                    Translator.keyed[entry.Name.LocalName] = entry.Value;
            DefDatabase.BindDefOfs();
            return assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract)
                .Select(t => (Mod)Activator.CreateInstance(t, content)).ToList();
        }

        private static Type FindType(List<Type> types, string name) =>
            types.FirstOrDefault(t => t.FullName == name || t.Name == name) ??
            throw new InvalidOperationException("No type named " + name);

        private static void Fill(object target, XElement element, List<Type> types)
        {
            foreach (var child in element.Elements())
            {
                var field = target.GetType().GetField(child.Name.LocalName);
                if (field == null) Log.Error(target.GetType().Name + " has no field " + child.Name.LocalName);
                else field.SetValue(target, Parse(child, field.FieldType, types));
            }
        }

        /// <summary>
        /// Reads a value: text, a type by name, a def by defName, a list of li, or an object of
        /// the field's type (or of its Class attribute) filled from its child elements.
        /// </summary>
        private static object Parse(XElement element, Type type, List<Type> types)
        {
            var className = element.Attribute("Class")?.Value;
            if (className != null) type = FindType(types, className);
            if (type == typeof(string)) return element.Value;
            if (type == typeof(Type)) return FindType(types, element.Value);
            if (typeof(Def).IsAssignableFrom(type))
                return DefDatabase.all.First(d => type.IsInstanceOfType(d) && d.defName == element.Value);
            if (type.IsEnum) return Enum.Parse(type, element.Value);
            if (type.IsPrimitive) return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
            var made = Activator.CreateInstance(type);
            if (made is IList list)
                foreach (var li in element.Elements("li"))
                    list.Add(Parse(li, type.GetGenericArguments()[0], types));
            else Fill(made, element, types);
            return made;
        }
    }
}
