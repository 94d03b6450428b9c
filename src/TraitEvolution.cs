/*
 * Declares the kinds of action that count toward trait evolution, and the rarity levels for
 * traits.
 */
using RimWorld;
using Verse;

namespace CustomTraits
{
    public enum TraitEvolutionTrigger
    {
        None,
        Trade,
        Kill,
        Surgery,
        Harvest,
        Construct,
        Mining,
        Research,
        Cook,
        Craft,
        Haul
    }

    public enum TraitRarity
    {
        Common,
        Uncommon,
        Rare,
        Legendary
    }
}
