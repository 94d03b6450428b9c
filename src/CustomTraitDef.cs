/*
 * Defines a trait def type whose rarity, spawn weight and evolution fields are filled from XML,
 * and keeps a copy of the def's commonality once references are resolved. An extension method
 * turns an evolution trigger into a plural phrase that can follow a count in display text.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace CustomTraits
{
    /// <summary>
    /// Subclass of TraitDef that can be populated from XML and referenced in C# code.
    /// </summary>
    public class CustomTraitDef : TraitDef
    {
        /// <summary>
        /// Rarity tier read from XML; nothing in this file reads it.
        /// </summary>
        public TraitRarity rarity;
        
        /// <summary>
        /// Defaults to 1 when the XML leaves it out.
        /// </summary>
        public float spawnWeight = 1.0f;

        /// <summary>
        /// Names the def this trait evolves into, paired with a count of trigger events below.
        /// </summary>
        public string evolvesToDefName;
        /// <summary>
        /// Number of events of the trigger kind needed before evolution; stays 0 when the XML omits
        /// it.
        /// </summary>
        public int evolutionThreshold;
        public TraitEvolutionTrigger evolutionTrigger;

        /// <summary>
        /// Not read from XML; it is only set in ResolveReferences.
        /// </summary>
        [Unsaved]
        public float baseCommonality;

        public override void ResolveReferences()
        {
            // Base resolution runs first, so the copy below sees the def's commonality after the
            // base class has finished with it.
            base.ResolveReferences();
            // The commonality field is read by name through reflection rather than by direct
            // member access.
            baseCommonality = Traverse.Create(this).Field<float>("commonality").Value;
        }
    }

    /// <summary>
    /// Evolution trigger display helpers.
    /// </summary>
    public static class TraitEvolutionTriggerExtensions
    {
        /// <summary>
        /// Returns a plural phrase, for example "trades" for Trade. Any value without its own case,
        /// including ones added to the enum later, falls back to "events".
        /// </summary>
        public static string ToLabel(this TraitEvolutionTrigger trigger)
        {
            switch (trigger)
            {
                case TraitEvolutionTrigger.Trade:     return "trades";
                case TraitEvolutionTrigger.Kill:      return "kills";
                case TraitEvolutionTrigger.Surgery:   return "surgeries";
                case TraitEvolutionTrigger.Harvest:   return "harvests";
                case TraitEvolutionTrigger.Construct: return "constructions";
                case TraitEvolutionTrigger.Mining:    return "ore veins mined";
                case TraitEvolutionTrigger.Research:  return "research projects completed";
                case TraitEvolutionTrigger.Cook:      return "meals cooked";
                case TraitEvolutionTrigger.Craft:     return "items crafted";
                case TraitEvolutionTrigger.Haul:      return "haul jobs";
                default:                               return "events";
            }
        }
    }
}
