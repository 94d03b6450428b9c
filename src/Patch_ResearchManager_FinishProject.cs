/*
 * Counts one Research step toward trait evolution for the colonist passed as researcher each time
 * ResearchManager.FinishProject runs.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace CustomTraits
{
    [HarmonyPatch(typeof(ResearchManager), nameof(ResearchManager.FinishProject))]
    public static class Patch_ResearchManager_FinishProject
    {
        public static void Postfix(Pawn researcher)
        {
            if (researcher == null || !researcher.IsColonist) return;
            GameComponent_TraitEvolution.Instance?.IncrementCounter(researcher, TraitEvolutionTrigger.Research);
        }
    }
}
