/*
 * A def that pairs two traits by defName and lists the stat offsets and factors a pawn gets while
 * it has both of them. TraitSynergyRegistrar turns each entry into a StatPart, and
 * TraitSynergyCache indexes the defs by trait for tooltips.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace CustomTraits
{
    // Defines a two-way trait synergy: when both traits are present on a pawn,
    // the listed stat modifiers are applied in addition to any trait-level offsets.
    //
    // Example XML:
    //   <CustomTraits.SynergyDef>
    //     <defName>DarkSpirit_FateFeared</defName>
    //     <traitA>DarkSpirit_CausesFear</traitA>
    //     <traitB>Wastepal_DestinedForDistrust</traitB>
    //     <synergyLabel>Fated Fear</synergyLabel>
    //     <statOffsets>
    //       <li>
    //         <stat>Wastepal_FearofPower</stat>
    //         <value>1</value>
    //       </li>
    //     </statOffsets>
    //   </CustomTraits.SynergyDef>
    public class SynergyDef : Def
    {
        // Both defNames must be present for the synergy to fire.
        public string traitA;   // defName of the first trait
        public string traitB;   // defName of the second trait

        // Display name shown in the inspect tab and pawn info card when both traits are active.
        public string synergyLabel;

        // Stat modifiers applied to the pawn while both traits are active.
        // Reuses the standard RimWorld StatModifier format.
        public List<StatModifier> statOffsets;
        /// <summary>
        /// Multiplied into the stat, not added; each entry becomes its own StatPart.
        /// </summary>
        public List<StatModifier> statFactors;
    }
}
