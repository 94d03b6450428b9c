// Stand-in for the game (RimWorld on Unity): Scribe writes and reads IExposable data as XML, for
// mod settings and saved games.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
    /// <summary>
    /// The game has one more mode, ResolvingCrossRefs, between LoadingVars and PostLoadInit, which
    /// this stub never enters.
    /// </summary>
    public enum LoadSaveMode { Inactive, Saving, LoadingVars, PostLoadInit }

    public enum LookMode { Undefined, Deep }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static XElement node;

        public static void SaveTo(string path, string rootName, Action expose)
        {
            node = new XElement(rootName);
            mode = LoadSaveMode.Saving;
            try { expose(); }
            finally { mode = LoadSaveMode.Inactive; }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            node.Save(path);
        }

        /// <summary>Reads the file, if there is one, in two passes: LoadingVars, then PostLoadInit.</summary>
        public static void LoadFrom(string path, Action expose)
        {
            if (!File.Exists(path)) return;
            node = XElement.Load(path);
            try
            {
                mode = LoadSaveMode.LoadingVars;
                expose();
                mode = LoadSaveMode.PostLoadInit;
                expose();
            }
            finally { mode = LoadSaveMode.Inactive; }
        }

        /// <summary>Runs expose inside the child element name: made when saving, found when loading.</summary>
        internal static void InNode(string name, Action expose)
        {
            XElement child = mode == LoadSaveMode.Saving ? new XElement(name) : node.Element(name);
            if (child == null) return;
            if (mode == LoadSaveMode.Saving) node.Add(child);
            Within(child, expose);
        }

        internal static void Within(XElement element, Action expose)
        {
            XElement parent = node;
            node = element;
            try { expose(); }
            finally { node = parent; }
        }

        internal static object FromString(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text.Trim());
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        }
    }

    public static class Scribe_Values
    {
        /// <summary>A value equal to its default is not written; a missing key reads as the default.</summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving && (forceSave || !Equals(value, defaultValue)))
                Scribe.node.Add(new XElement(label, value));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement element = Scribe.node.Element(label);
                value = element == null ? defaultValue : (T)Scribe.FromString(element.Value, typeof(T));
            }
        }
    }

    public static class Scribe_Collections
    {
        /// <summary>Deep mode: each item exposes itself inside an li element.</summary>
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode = LookMode.Undefined) where T : IExposable, new()
        {
            // lookMode is ignored and items are always exposed deep, whereas the game also reads
            // values, defs and references by mode.
            if (Scribe.mode == LoadSaveMode.Saving && list != null)
            {
                XElement element = new XElement(label);
                Scribe.node.Add(element);
                foreach (T item in list)
                {
                    XElement li = new XElement("li");
                    element.Add(li);
                    Scribe.Within(li, item.ExposeData);
                }
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                list = Scribe.node.Element(label)?.Elements("li").Select(li =>
                {
                    T item = new T();
                    Scribe.Within(li, item.ExposeData);
                    return item;
                }).ToList();
            }
        }
    }
}
