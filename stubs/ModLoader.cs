// Stand-in for the game (RimWorld on Unity): loads a mod folder in the game's order. The mod's Mod
// classes are made first (they read their settings), then the game's defs (GameDefs.xml) and the
// mod's Defs/**/*.xml are loaded and resolved, then each [StaticConstructorOnStartup] class runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;

namespace Verse
{
    public static class ModLoader
    {
        /// <summary>Where mod settings files are written.</summary>
        public static string ConfigFolder = Path.Combine(Path.GetTempPath(), "GameStandIn", "Config");
        public static readonly List<Assembly> Assemblies = new List<Assembly> { typeof(ModLoader).Assembly };

        public static List<Mod> Load(string modFolder, Assembly modAssembly)
        {
            XElement about = XElement.Load(Path.Combine(modFolder, "About", "About.xml"));
            var content = new ModContentPack
            {
                RootDir = modFolder,
                PackageId = (string)about.Element("packageId"),
                Name = (string)about.Element("name"),
            };
            Assemblies.Add(modAssembly);
            List<Mod> mods = modAssembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract)
                .Select(t => (Mod)Activator.CreateInstance(t, content))
                .ToList();

            var files = new List<XElement> { XElement.Load(typeof(ModLoader).Assembly.GetManifestResourceStream("GameDefs.xml")) };
            foreach (string file in Directory.GetFiles(Path.Combine(modFolder, "Defs"), "*.xml", SearchOption.AllDirectories))
                files.Add(XElement.Load(file));
            LoadDefs(files.SelectMany(f => f.Elements()).ToList());

            foreach (Type type in modAssembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            return mods;
        }

        /// <summary>
        /// Makes each def and adds it to its database first, so that a reference by defName finds
        /// its def whatever the order; then fills the fields, resolves references and fills DefOfs.
        /// </summary>
        private static void LoadDefs(List<XElement> elements)
        {
            List<Type> types = Assemblies.SelectMany(a => a.GetTypes()).ToList();
            var defs = new List<(XElement, Def)>();
            foreach (XElement element in elements)
            {
                string name = element.Name.LocalName;
                // Abstract and ParentName inheritance between defs is not handled here, so every
                // element becomes a def of its own, unlike the game, which merges a def with its
                // parent and loads no abstract defs.
                Type type = types.FirstOrDefault(t => t.IsSubclassOf(typeof(Def)) && (t.FullName == name || t.Name == name));
                if (type == null)
                {
                    Log.Error($"No def class named {name}.");
                    continue;
                }
                var def = (Def)Activator.CreateInstance(type);
                def.defName = (string)element.Element("defName");
                Database(type).GetMethod("Add").Invoke(null, new object[] { def });
                defs.Add((element, def));
            }
            foreach ((XElement element, Def def) in defs)
                Fill(def, element);
            foreach ((XElement _, Def def) in defs)
                def.ResolveReferences();
            foreach (Type type in types.Where(t => t.IsDefined(typeof(DefOfAttribute))))
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    field.SetValue(null, GetDef(field.FieldType, field.Name));
        }

        private static Type Database(Type defType)
        {
            while (defType.BaseType != typeof(Def)) defType = defType.BaseType;
            return typeof(DefDatabase<>).MakeGenericType(defType);
        }

        private static Def GetDef(Type defType, string defName)
        {
            var def = (Def)Database(defType).GetMethod("GetNamedSilentFail").Invoke(null, new object[] { defName });
            if (def == null) Log.Error($"No {defType.Name} named {defName}.");
            return def;
        }

        /// <summary>Sets the public or non-public field of each child element's name.</summary>
        private static object Fill(object obj, XElement element)
        {
            foreach (XElement child in element.Elements())
            {
                FieldInfo field = null;
                for (Type t = obj.GetType(); t != null && field == null; t = t.BaseType)
                    field = t.GetField(child.Name.LocalName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field == null)
                    Log.Error($"{obj.GetType().Name} has no field {child.Name.LocalName}.");
                else
                    field.SetValue(obj, Read(child, field.FieldType));
            }
            return obj;
        }

        private static object Read(XElement element, Type type)
        {
            if (type.IsSubclassOf(typeof(Def)))
                return GetDef(type, element.Value.Trim());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (XElement li in element.Elements("li"))
                    list.Add(Read(li, type.GetGenericArguments()[0]));
                return list;
            }
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum)
                return Scribe.FromString(element.Value, type);
            // A Class attribute on the element is not read, so the field's declared type is made,
            // unlike the game, which makes the class the attribute names; an abstract field type
            // such as StatPart needs that.
            return Fill(Activator.CreateInstance(type), element);
        }
    }
}
