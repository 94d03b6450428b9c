/*
 * Sets up a shared test harness. The static Loaded class loads the mod once, using a settings file
 * written just before the load, records what that load read and applied, and registers test trait
 * defs. GameTest's constructor forces that load to happen first, then resets the settings to their
 * defaults, applies them to the defs, clears the log and starts a new game with one map. Its
 * helpers create colonists, read evolution counters, complete production bills and read private
 * def fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CustomTraits;
using RimWorld;
using Verse;

namespace CustomTraits.Tests
{
    /// <summary>
    /// The mod folder loaded once, as the game loads it, over a settings file that holds a
    /// bornSalesmanSpawnWeight of 1.7. What the load made of it is kept before any test runs.
    /// </summary>
    public static class Loaded
    {
        /// <summary>
        /// Mod is the single mod loaded from the folder; the settings tests use it to draw and
        /// write the settings window.
        /// </summary>
        public static readonly Mod Mod;
        public static readonly string SettingsFile;
        /// <summary>
        /// Recorded at load time because each GameTest constructor resets the settings to defaults,
        /// which would erase the 1.7 from the file.
        /// </summary>
        public static readonly float SpawnWeightRead;
        public static readonly float CommonalityApplied;
        /// <summary>Every trigger but None, each with its test trait "Test_" + trigger.</summary>
        public static readonly TraitEvolutionTrigger[] Triggers = Enum.GetValues(typeof(TraitEvolutionTrigger))
            .Cast<TraitEvolutionTrigger>().Where(t => t != TraitEvolutionTrigger.None).ToArray();

        static Loaded()
        {
            // Walks up from the test binary's folder until it finds About/About.xml, which marks
            // the mod's root folder.
            string modFolder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(modFolder, "About", "About.xml")))
                modFolder = Path.GetDirectoryName(modFolder.TrimEnd(Path.DirectorySeparatorChar));
            // The packageId is part of the settings file name, so the file written below is the
            // one that the mod load reads.
            string packageId = (string)XElement.Load(Path.Combine(modFolder, "About", "About.xml")).Element("packageId");

            // A fresh GUID folder keeps settings files and saves from different runs apart.
            ModLoader.ConfigFolder = Path.Combine(Path.GetTempPath(), "CustomTraitsTests-" + Guid.NewGuid());
            Directory.CreateDirectory(ModLoader.ConfigFolder);
            SettingsFile = Path.Combine(ModLoader.ConfigFolder, $"Mod_{packageId}_CustomTraitsSettings.xml");
            // Only this one setting is written, so every other setting loads at its default.
            File.WriteAllText(SettingsFile, "<SettingsBlock><bornSalesmanSpawnWeight>1.7</bornSalesmanSpawnWeight></SettingsBlock>");

            Mod = ModLoader.Load(modFolder, typeof(CustomTraitsMod).Assembly).Single();
            SpawnWeightRead = CustomTraitsSettings.bornSalesmanSpawnWeight;
            // Read right after the load to show that the 1.7 from the file reached the def's
            // commonality field.
            CommonalityApplied = GameTest.Commonality("BornSalesman");

            // A trait for each trigger, none reached in a test, and one whose target is missing.
            DefDatabase<TraitDef>.Add(Custom("Test_Evolved", null, 0, default));
            foreach (TraitEvolutionTrigger trigger in Triggers)
                DefDatabase<TraitDef>.Add(Custom("Test_" + trigger, "Test_Evolved", 100, trigger));
            // A threshold of 1 makes the first harvest attempt an evolution into the missing def.
            DefDatabase<TraitDef>.Add(Custom("Test_Lost", "NoSuchTrait", 1, TraitEvolutionTrigger.Harvest));
        }

        /// <summary>
        /// Each def gets a single degree entry and the given evolution target, threshold and
        /// trigger.
        /// </summary>
        private static CustomTraitDef Custom(string defName, string target, int threshold, TraitEvolutionTrigger trigger) => new CustomTraitDef
        {
            defName = defName, label = defName, evolvesToDefName = target, evolutionThreshold = threshold,
            evolutionTrigger = trigger, degreeDatas = new System.Collections.Generic.List<TraitDegreeData> { new TraitDegreeData() },
        };
    }

    /// <summary>Each test starts with the default settings applied and a new game on one map.</summary>
    public abstract class GameTest
    {
        /// <summary>
        /// xUnit makes a new test class instance for each test, so each test has its own game and
        /// map.
        /// </summary>
        protected readonly Game game;
        protected readonly Map map = new Map();

        protected GameTest()
        {
            // Reading Loaded.Mod runs its static constructor before the reset below; otherwise the
            // first test would start with the 1.7 loaded from the file instead of the defaults.
            _ = Loaded.Mod;
            CustomTraitsSettings.ResetToDefaults();
            // Writing the defaults back into the defs undoes changes that an earlier test made,
            // such as WriteSettings with non-default values.
            CustomTraitsApplier.ApplySettings();
            // Clearing the log means that assertions on the log see only this test's output.
            Log.Lines.Clear();
            Current.Game = game = new Game();
            game.Maps.Add(map);
            game.InitNewGame();
        }

        /// <summary>
        /// commonality is read through Harmony's Traverse by field name instead of through a public
        /// member.
        /// </summary>
        public static float Commonality(string defName)
            => HarmonyLib.Traverse.Create(DefDatabase<TraitDef>.GetNamed(defName)).Field<float>("commonality").Value;

        protected static StatDef Stat(string defName) => DefDatabase<StatDef>.GetNamed(defName);

        /// <summary>A colonist on the map holding the named traits.</summary>
        protected Pawn Colonist(params string[] traits)
        {
            // Pawns built this way are the colonists in these tests, and "Tester" is the name that
            // appears in tooltips.
            var pawn = new Pawn("Tester");
            foreach (string trait in traits)
                pawn.story.traits.GainTrait(new Trait(DefDatabase<TraitDef>.GetNamed(trait)));
            // Adding the pawn to the map's pawn list is what lets a load find it as a map pawn.
            map.mapPawns.AllPawns.Add(pawn);
            return pawn;
        }

        /// <summary>
        /// Counters are keyed by the pawn's thingIDNumber and the trigger's name as a string.
        /// </summary>
        protected static int Count(Pawn pawn, TraitEvolutionTrigger trigger)
            => GameComponent_TraitEvolution.Instance.GetCount(pawn.thingIDNumber, trigger.ToString());

        /// <summary>
        /// The product counts as food only when it has ingestible properties, and drug marks it as
        /// a drug; completion is reported with the pawn as the worker.
        /// </summary>
        protected static void Bill(Pawn pawn, SkillDef skill, bool food, bool drug = false) => new Bill_Production
        {
            recipe = new RecipeDef
            {
                workSkill = skill,
                products = new System.Collections.Generic.List<ThingDef> { new ThingDef { ingestible = food ? new IngestibleProperties { drug = drug } : null } },
            },
        }.Notify_IterationCompleted(pawn, null);
    }
}
