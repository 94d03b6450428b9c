// Stand-in for the game (RimWorld on Unity): the Verse types that the mod calls, in small plain
// working form. Each method that the mod patches with Harmony is kept from inlining.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class UnsavedAttribute : Attribute { }

    public interface IExposable
    {
        void ExposeData();
    }

    public class Def
    {
        public string defName;
        public string label;
        public string description;

        public virtual void ResolveReferences() { }
    }

    /// <summary>
    /// Holds the loaded defs of one root def class; a subclass's defs (CustomTraitDef) sit in the
    /// database of the class right below Def (TraitDef).
    /// </summary>
    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();

        public static IEnumerable<T> AllDefs => defs;

        public static void Add(T def) => defs.Add(def);

        public static T GetNamedSilentFail(string defName) => defs.FirstOrDefault(d => d.defName == defName);

        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            T def = GetNamedSilentFail(defName);
            if (def == null && errorOnFail)
                Log.Error($"Failed to find {typeof(T).Name} named {defName}.");
            return def;
        }
    }

    public static class Log
    {
        /// <summary>Every line logged, kept for reading.</summary>
        public static readonly List<string> Lines = new List<string>();

        public static void Message(string text) => Write(text);

        public static void Warning(string text) => Write("Warning: " + text);

        public static void Error(string text) => Write("Error: " + text);

        private static void Write(string line)
        {
            Lines.Add(line);
            Console.WriteLine(line);
        }
    }

    public static class Rand
    {
        private static Random random = new Random();

        public static int Seed { set => random = new Random(value); }

        public static bool Chance(float chance) => random.NextDouble() < chance;

        public static int RangeInclusive(int min, int max) => random.Next(min, max + 1);
    }

    public class ModContentPack
    {
        public string RootDir;
        public string PackageId;
        public string Name;
    }

    public abstract class Mod
    {
        private ModSettings modSettings;

        public ModContentPack Content { get; }

        protected Mod(ModContentPack content) { Content = content; }

        /// <summary>Made once; reads the mod's settings file when one was written.</summary>
        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T { Mod = this };
                Scribe.LoadFrom(modSettings.FilePath, modSettings.ExposeData);
            }
            return (T)modSettings;
        }

        public virtual void WriteSettings() => modSettings?.Write();

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect) { }
    }

    public abstract class ModSettings : IExposable
    {
        public Mod Mod { get; internal set; }

        internal string FilePath => Path.Combine(ModLoader.ConfigFolder, $"Mod_{Mod.Content.PackageId}_{GetType().Name}.xml");

        public virtual void ExposeData() { }

        public void Write() => Scribe.SaveTo(FilePath, "SettingsBlock", ExposeData);
    }

    public class Thing
    {
        private static int nextId;

        public int thingIDNumber = ++nextId;
        public ThingDef def;
        public int stackCount = 1;
        public bool Destroyed;

        /// <summary>
        /// Only sets the flag, whereas the game's Destroy also despawns a spawned thing.
        /// </summary>
        public void Destroy() => Destroyed = true;
    }

    public class ThingDef : Def
    {
        public IngestibleProperties ingestible;
        public BuildingProperties building;

        public bool IsIngestible => ingestible != null;

        public bool IsDrug => ingestible != null && ingestible.drug;
    }

    public class IngestibleProperties
    {
        public bool drug;
    }

    public class BuildingProperties
    {
        public bool isResourceRock;
        public ThingDef mineableThing;
    }

    public class RaceProperties
    {
        public bool Humanlike = true;
        public bool Animal;
    }

    public class Hediff { }

    public struct DamageInfo
    {
        public DamageInfo(Thing instigator) { Instigator = instigator; }

        public Thing Instigator { get; }
    }

    public class Pawn : Thing
    {
        public string name;
        /// <summary>A player colonist, as opposed to a guest or an enemy.</summary>
        public bool colonist;
        public Gender gender = Gender.Male;
        public RaceProperties RaceProps = new RaceProperties();
        public Pawn_StoryTracker story;
        public Pawn_SkillTracker skills;
        public Pawn_CarryTracker carryTracker;
        public Job CurJob;
        public bool Dead;

        public Pawn(string name, bool colonist = true)
        {
            this.name = name;
            this.colonist = colonist;
            story = new Pawn_StoryTracker(this);
            skills = new Pawn_SkillTracker(this);
            carryTracker = new Pawn_CarryTracker(this);
        }

        public string LabelShort => name;

        /// <summary>
        /// A colonist flag stands in for the game's check that the pawn belongs to the player's
        /// faction.
        /// </summary>
        public bool IsColonist => colonist && RaceProps.Humanlike;

        /// <summary>
        /// Only marks the pawn dead, whereas the game's Kill also leaves a corpse.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Kill(DamageInfo? dinfo, Hediff exactCulprit = null) => Dead = true;
    }

    public enum Gender { None, Male, Female }

    public struct IntVec3
    {
        public int x, y, z;
    }

    public enum ThingPlaceMode { Direct, Near }

    public class Pawn_CarryTracker
    {
        public Pawn pawn;
        public Thing CarriedThing;

        public Pawn_CarryTracker(Pawn pawn) { this.pawn = pawn; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryDropCarriedThing(IntVec3 dropLoc, ThingPlaceMode mode, out Thing resultingThing)
        {
            // The dropped thing is not placed on any map and is only handed back, whereas the game
            // spawns it at dropLoc.
            resultingThing = CarriedThing;
            CarriedThing = null;
            return resultingThing != null;
        }

        /// <summary>Drops count of the carried stack, the whole of it when count covers it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryDropCarriedThing(IntVec3 dropLoc, int count, ThingPlaceMode mode, out Thing resultingThing)
        {
            resultingThing = CarriedThing;
            if (CarriedThing == null || count >= CarriedThing.stackCount)
                CarriedThing = null;
            else
            {
                resultingThing = new Thing { def = CarriedThing.def, stackCount = count };
                CarriedThing.stackCount -= count;
            }
            return resultingThing != null;
        }
    }

    public class RecipeDef : Def
    {
        public SkillDef workSkill;
        public List<ThingDef> products;

        public ThingDef ProducedThingDef => products?.Count == 1 ? products[0] : null;
    }

    public class BodyPartRecord { }

    public class JobDef : Def { }

    public class LetterDef : Def { }

    public class Letter
    {
        public string label;
        public string text;
        public LetterDef def;
        public Thing lookTarget;
    }

    public class LetterStack
    {
        public readonly List<Letter> letters = new List<Letter>();

        public void ReceiveLetter(string label, string text, LetterDef textLetterDef, Thing lookTargets = null)
        {
            letters.Add(new Letter { label = label, text = text, def = textLetterDef, lookTarget = lookTargets });
            Console.WriteLine($"Letter ({textLetterDef?.defName}) {label}: {text}");
        }
    }

    public class Map
    {
        public MapPawns mapPawns = new MapPawns();
        /// <summary>Things spawned on the map, such as a mined yield.</summary>
        public List<Thing> things = new List<Thing>();
    }

    public class MapPawns
    {
        public List<Pawn> AllPawns = new List<Pawn>();
    }

    public class World
    {
        public WorldPawns worldPawns = new WorldPawns();
    }

    public class WorldPawns
    {
        public List<Pawn> pawns = new List<Pawn>();

        public IEnumerable<Pawn> AllPawnsAlive => pawns.Where(p => !p.Dead);
    }

    public static class Current
    {
        public static Game Game;
    }

    public static class Find
    {
        public static List<Map> Maps => Current.Game?.Maps;

        public static World World => Current.Game?.World;

        public static WorldPawns WorldPawns => World?.worldPawns;

        public static LetterStack LetterStack => Current.Game?.letterStack;
    }

    public abstract class GameComponent : IExposable
    {
        public virtual void ExposeData() { }

        public virtual void LoadedGame() { }

        public virtual void StartedNewGame() { }
    }

    public class Game
    {
        public readonly List<GameComponent> components = new List<GameComponent>();
        public List<Map> Maps = new List<Map>();
        public World World = new World();
        public LetterStack letterStack = new LetterStack();

        /// <summary>Makes one of each GameComponent class of the loaded assemblies.</summary>
        public Game()
        {
            foreach (Type type in ModLoader.Assemblies.SelectMany(a => a.GetTypes()))
                if (type.IsSubclassOf(typeof(GameComponent)) && !type.IsAbstract)
                    components.Add((GameComponent)Activator.CreateInstance(type, this));
        }

        public void InitNewGame()
        {
            foreach (GameComponent component in components)
                component.StartedNewGame();
        }

        public void Save(string path) => Scribe.SaveTo(path, "savegame", ExposeComponents);

        /// <summary>
        /// Reads a saved game into a new Game made current. Its maps and world pawns are those of
        /// the game in memory, since the stand-in saves no pawns.
        /// </summary>
        public static Game Load(string path)
        {
            Game game = new Game { Maps = Current.Game?.Maps ?? new List<Map>(), World = Current.Game?.World ?? new World() };
            Current.Game = game;
            Scribe.LoadFrom(path, game.ExposeComponents);
            foreach (GameComponent component in game.components)
                component.LoadedGame();
            return game;
        }

        private void ExposeComponents()
        {
            foreach (GameComponent component in components)
                Scribe.InNode(component.GetType().FullName, component.ExposeData);
        }
    }
}

namespace Verse.AI
{
    public class Job
    {
        public JobDef def;

        public Job(JobDef def) { this.def = def; }
    }
}
