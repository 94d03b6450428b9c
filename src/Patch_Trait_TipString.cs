/*
 * Adds two kinds of line to a trait's tooltip text. The first lists each synergy the trait's
 * defName belongs to, looked up in TraitSynergyCache. The second, for CustomTraitDef traits that
 * can evolve, shows the target trait and the pawn's current counter against the threshold. Both
 * are collected in a StringBuilder and appended to the vanilla result only when there is something
 * to add.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace CustomTraits
{
    public static class Patch_Trait_TipString
    {
        public static void Postfix(Trait __instance, ref string __result)
        {
            if (__instance?.def == null) return;

            StringBuilder sb = new StringBuilder();

            // ── Synergies ──────────────────────────────────────────────────────
            string defName = __instance.def.defName;
            // Returns false until TraitSynergyCache.Build has run, so no synergy lines appear
            // before then.
            if (TraitSynergyCache.TryGetSynergies(defName, out List<SynergyDef> synergies))
            {
                foreach (SynergyDef synergy in synergies)
                {
                    // Find the other trait in this synergy (the one that isn't `__instance`)
                    string otherDefName = synergy.traitA == defName ? synergy.traitB : synergy.traitA;
                    // Falls back to the raw defName when the partner trait is not loaded.
                    string otherName = DefDatabase<TraitDef>.GetNamedSilentFail(otherDefName)?.label ?? otherDefName;
                    string synergyLabel = synergy.synergyLabel ?? synergy.defName;
                    sb.Append($"\n<color=#aaddff>Synergy with {otherName}: {synergyLabel}</color>");
                }
            }

            // ── Evolution progress ─────────────────────────────────────────────
            if (__instance.def is CustomTraitDef ctDef && ctDef.evolutionThreshold > 0 && !string.IsNullOrEmpty(ctDef.evolvesToDefName))
            {
                string evolvesTo = DefDatabase<TraitDef>.GetNamedSilentFail(ctDef.evolvesToDefName)?.label ?? ctDef.evolvesToDefName;
                string progressStr = "";
                Pawn pawn = __instance.pawn;

                // Without a pawn or a game component, the line omits the count. Example: 3 of 10
                // trades shows " (3 / 10)".
                if (pawn != null && GameComponent_TraitEvolution.Instance != null)
                {
                    // Counts are keyed by the pawn's thingIDNumber and the trigger's name as a
                    // string.
                    int current = GameComponent_TraitEvolution.Instance.GetCount(pawn.thingIDNumber, ctDef.evolutionTrigger.ToString());
                    progressStr = $" ({current} / {ctDef.evolutionThreshold})";
                }

                sb.Append($"\n<color=#ffdd88>Evolves into {evolvesTo}{progressStr} {ctDef.evolutionTrigger.ToLabel()}.</color>");
            }

            // An empty builder leaves the original tooltip untouched.
            if (sb.Length > 0)
            {
                __result += sb.ToString();
            }
        }
    }
}
