/*
 * Wires every SynergyDef into the stat system by adding one StatPart_TraitSynergy per resolved
 * entry in its statOffsets and statFactors to that stat's parts list. Each call adds new parts
 * without checking for ones already there, so RegisterAll runs once after the defs are loaded.
 * TraitSynergyCache is built separately.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace CustomTraits
{
    // ── Inject StatParts into affected StatDefs ──────────────────────────────
    //
    // Iterates all SynergyDefs and registers a StatPart_TraitSynergy on each
    // stat that appears in statOffsets or statFactors.
    // Entries without a resolved stat are skipped.
    public static class TraitSynergyRegistrar
    {
        public static void RegisterAll()
        {
            foreach (SynergyDef synergy in DefDatabase<SynergyDef>.AllDefs)
            {
                RegisterModifiers(synergy, synergy.statOffsets, isOffset: true);
                RegisterModifiers(synergy, synergy.statFactors, isOffset: false);
            }
        }

        private static void RegisterModifiers(
            SynergyDef synergy,
            List<StatModifier> mods,
            bool isOffset)
        {
            // Synergies that omit one of the two lists simply add nothing for it.
            if (mods == null) return;

            foreach (StatModifier mod in mods)
            {
                // Entries whose stat did not resolve get no part and are left out without notice.
                if (mod.stat == null)
                {
                    continue;
                }

                // Stats with no parts yet get a new list so the synergy part can be added.
                if (mod.stat.parts == null)
                    mod.stat.parts = new List<StatPart>();

                StatPart_TraitSynergy part = new StatPart_TraitSynergy(synergy, mod.value, isOffset);
                // Setting parentStat ties the part to the stat it is being added to.
                part.parentStat = mod.stat;
                mod.stat.parts.Add(part);
            }
        }
    }
}
