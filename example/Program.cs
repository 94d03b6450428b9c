using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Verse;

namespace CustomTraits.Example
{
    /// <summary>
    /// Does the game's part and no more: loads the mod folder through the stand-in, starts a new
    /// game and draws the mod's settings page, whose lines the stand-in prints.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The repo root, found above the program's folder, unless a folder is given.
            string modFolder = args.Length > 0 ? args[0] : FindModFolder(AppContext.BaseDirectory);
            Mod mod = ModLoader.Load(modFolder, typeof(CustomTraitsMod).Assembly).Single();

            Current.Game = new Game();
            Current.Game.InitNewGame();

            Console.WriteLine(mod.SettingsCategory());
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 900f, 700f));
            return 0;
        }

        /// <summary>The nearest folder upwards that holds About/About.xml.</summary>
        private static string FindModFolder(string start)
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "About", "About.xml")))
                    return dir.FullName;
            }
            throw new DirectoryNotFoundException("No mod folder (About/About.xml) above " + start);
        }
    }
}
