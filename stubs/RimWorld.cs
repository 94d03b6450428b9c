// Stand-in for the game (RimWorld on Unity): the RimWorld types that the mod calls, in small plain
// working form. Each method that the mod patches with Harmony is kept from inlining.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    /// <summary>Marks a class whose static def fields the loader fills by field name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOfAttribute : Attribute { }

    [DefOf]
    public static class SkillDefOf
    {
        public static SkillDef Cooking;
        public static SkillDef Crafting;
        public static SkillDef Artistic;
    }

    [DefOf]
    public static class JobDefOf
    {
        public static JobDef HaulToCell;
        public static JobDef HaulToContainer;
    }

    [DefOf]
    public static class LetterDefOf
    {
        public static LetterDef PositiveEvent;
    }

    public class TraitDegreeData
    {
        public int degree;
        public string label;
        public string description;
        public List<StatModifier> statOffsets;
        public List<StatModifier> statFactors;
        public float socialFightChanceFactor = 1f;
    }

    public class TraitDef : Def
    {
        public List<TraitDegreeData> degreeDatas;
#pragma warning disable CS0414 // set from XML and read by reflection
        private float commonality = 1f;
#pragma warning restore CS0414

        public TraitDegreeData DataAtDegree(int degree) => degreeDatas?.FirstOrDefault(d => d.degree == degree);
    }

    public class Trait
    {
        public TraitDef def;
        public int degree;
        public bool forced;
        public Pawn pawn;

        public Trait(TraitDef def, int degree = 0, bool forced = false)
        {
            this.def = def;
            this.degree = degree;
            this.forced = forced;
        }

        public TraitDegreeData CurrentData => def.DataAtDegree(degree);

        public string LabelCap
        {
            get
            {
                string label = CurrentData?.label ?? def.label ?? def.defName;
                return char.ToUpperInvariant(label[0]) + label.Substring(1);
            }
        }

        /// <summary>The degree's description with the pawn's name and pronouns put in.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string TipString(Pawn pawn)
        {
            string[] words = pawn.gender == Gender.Female ? new[] { "she", "her", "her" }
                : pawn.gender == Gender.Male ? new[] { "he", "his", "him" } : new[] { "it", "its", "it" };
            return (CurrentData?.description ?? "").Replace("[PAWN_nameDef]", pawn.LabelShort)
                .Replace(". [PAWN_pronoun]", ". " + char.ToUpperInvariant(words[0][0]) + words[0].Substring(1))
                .Replace("[PAWN_pronoun]", words[0]).Replace("[PAWN_possessive]", words[1]).Replace("[PAWN_objective]", words[2]);
        }
    }

    public class TraitSet
    {
        public List<Trait> allTraits = new List<Trait>();
        private readonly Pawn pawn;

        public TraitSet(Pawn pawn) { this.pawn = pawn; }

        public bool HasTrait(TraitDef tDef) => allTraits.Any(t => t.def == tDef);

        public void GainTrait(Trait trait)
        {
            trait.pawn = pawn;
            allTraits.Add(trait);
        }

        public void RemoveTrait(Trait trait) => allTraits.Remove(trait);
    }

    public class Pawn_StoryTracker
    {
        public TraitSet traits;

        public Pawn_StoryTracker(Pawn pawn) { traits = new TraitSet(pawn); }
    }

    public class SkillDef : Def { }

    public class Pawn_SkillTracker
    {
        public List<SkillRecord> skills = new List<SkillRecord>();
        private readonly Pawn pawn;

        public Pawn_SkillTracker(Pawn pawn) { this.pawn = pawn; }

        public SkillRecord GetSkill(SkillDef def)
        {
            SkillRecord record = skills.Find(s => s.def == def);
            if (record == null) skills.Add(record = new SkillRecord(pawn, def));
            return record;
        }
    }

    public class SkillRecord
    {
        public const float DailyXpCap = 4000f;

        private readonly Pawn pawn;
        public SkillDef def;
        private int levelInt;
        public float xpSinceLastLevel;
        private float xpSinceMidnight;

        public SkillRecord(Pawn pawn, SkillDef def)
        {
            this.pawn = pawn;
            this.def = def;
        }

        public Pawn Pawn => pawn;

        public int Level
        {
            get => levelInt;
            set => levelInt = value;
        }

        public float XpRequiredForLevelUp => 1000f * (levelInt + 1);

        /// <summary>
        /// Past the day's cap positive XP counts one fifth. The level rises while the XP reaches
        /// what the next level needs, and falls while it is below zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Learn(float xp, bool direct = false, bool ignoreLearnRate = false)
        {
            // The direct and ignoreLearnRate arguments are ignored, so XP is never scaled by the
            // pawn's learning rate, as the game does unless ignoreLearnRate is set.
            if (xp > 0f && xpSinceMidnight > DailyXpCap) xp *= 0.2f;
            if (xp > 0f) xpSinceMidnight += xp;
            xpSinceLastLevel += xp;
            while (xpSinceLastLevel >= XpRequiredForLevelUp && levelInt < 20)
            {
                xpSinceLastLevel -= XpRequiredForLevelUp;
                levelInt++;
            }
            while (xpSinceLastLevel < 0f && levelInt > 0)
            {
                levelInt--;
                xpSinceLastLevel += XpRequiredForLevelUp;
            }
            xpSinceLastLevel = Math.Max(xpSinceLastLevel, 0f);
        }

        /// <summary>A skill at level 10 or more decays, faster the higher it is.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Interval()
        {
            if (levelInt >= 10) Learn(-10f * (levelInt - 9));
        }
    }

    public class StatDef : Def
    {
        public float defaultBaseValue = 1f;
        public List<StatPart> parts;
    }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }

    public struct StatRequest
    {
        public Thing Thing { get; private set; }

        public static StatRequest For(Thing thing) => new StatRequest { Thing = thing };
    }

    public abstract class StatPart
    {
        public StatDef parentStat;

        public abstract void TransformValue(StatRequest req, ref float val);

        public abstract string ExplanationPart(StatRequest req);
    }

    public static class StatExtension
    {
        /// <summary>The base value plus the pawn's trait offsets, times their factors, then each part.</summary>
        public static float GetStatValue(this Thing thing, StatDef stat)
        {
            List<TraitDegreeData> degrees = (thing as Pawn)?.story.traits.allTraits
                .Select(t => t.CurrentData).Where(d => d != null).ToList() ?? new List<TraitDegreeData>();
            float val = stat.defaultBaseValue;
            foreach (StatModifier m in degrees.SelectMany(d => d.statOffsets ?? new List<StatModifier>()))
                if (m.stat == stat) val += m.value;
            foreach (StatModifier m in degrees.SelectMany(d => d.statFactors ?? new List<StatModifier>()))
                if (m.stat == stat) val *= m.value;
            foreach (StatPart part in stat.parts ?? new List<StatPart>())
                part.TransformValue(StatRequest.For(thing), ref val);
            return val;
        }
    }

    public static class TradeSession
    {
        public static Pawn playerNegotiator;
    }

    /// <summary>A deal that costs the colony price silver; it goes through when the colony has it.</summary>
    public class TradeDeal
    {
        public int colonySilver;
        public int price;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryExecute(out bool actuallyTraded)
        {
            // Only silver changes hands here, whereas the game's deal also moves the traded goods.
            actuallyTraded = price <= colonySilver;
            if (actuallyTraded) colonySilver -= price;
            return actuallyTraded;
        }
    }

    public class ResearchProjectDef : Def { }

    public class ResearchManager
    {
        public readonly HashSet<ResearchProjectDef> finished = new HashSet<ResearchProjectDef>();

        /// <summary>
        /// The dialog, researcher and letter arguments are ignored: the project is only marked
        /// finished, and no completion letter is sent as in the game.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FinishProject(ResearchProjectDef proj, bool doCompletionDialog = false, Pawn researcher = null, bool doCompletionLetter = true)
            => finished.Add(proj);
    }

    public class RecipeWorker
    {
        /// <summary>Empty, as in the game: each concrete surgery overrides it without calling it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ApplyOnPawn(Pawn pawn, BodyPartRecord part, Pawn billDoer, List<Thing> ingredients, Bill bill) { }
    }

    /// <summary>Declares no ApplyOnPawn of its own, as in the game.</summary>
    public class Recipe_Surgery : RecipeWorker { }

    public class Recipe_RemoveBodyPart : Recipe_Surgery
    {
        /// <summary>The operation uses up its ingredients.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ApplyOnPawn(Pawn pawn, BodyPartRecord part, Pawn billDoer, List<Thing> ingredients, Bill bill)
        {
            foreach (Thing ingredient in ingredients)
                ingredient.Destroy();
        }
    }

    public class Bill
    {
        public RecipeDef recipe;
    }

    public class Bill_Production : Bill
    {
        public int repeatCount = 1;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Notify_IterationCompleted(Pawn billDoer, List<Thing> ingredients)
        {
            if (repeatCount > 0) repeatCount--;
        }
    }

    public class Plant : Thing
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlantCollected(Pawn by) => Destroy();
    }

    public class Frame : Thing
    {
        /// <summary>
        /// Only destroys the frame, whereas the game also spawns the finished building in its
        /// place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CompleteConstruction(Pawn worker) => Destroy();
    }

    public class Mineable : Thing
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TrySpawnYield(Map map, bool moteOnWaste, Pawn pawn)
        {
            // Spawns a single unit of the yield whatever the pawn's mining yield, unlike the game,
            // whose yield count depends on it.
            if (def.building?.mineableThing != null)
                map.things.Add(new Thing { def = def.building.mineableThing });
        }
    }

    public enum QualityCategory : byte { Awful, Poor, Normal, Good, Excellent, Masterwork, Legendary }

    public static class QualityUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static QualityCategory GenerateQualityCreatedByPawn(Pawn pawn, SkillDef relevantSkill)
            => GenerateQualityCreatedByPawn(pawn.skills.GetSkill(relevantSkill).Level, false);

        /// <summary>One step per four skill levels, give or take one; inspiration adds two.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static QualityCategory GenerateQualityCreatedByPawn(int relevantSkillLevel, bool inspired)
        {
            // The game draws quality from a random curve around the skill level; this fixed
            // formula instead gives, for skill 10, 10/4 = 2 plus -1 to 1, so Poor, Normal or Good.
            int quality = relevantSkillLevel / 4 + Rand.RangeInclusive(-1, 1) + (inspired ? 2 : 0);
            return (QualityCategory)Math.Max(0, Math.Min(quality, (int)QualityCategory.Legendary));
        }
    }
}
