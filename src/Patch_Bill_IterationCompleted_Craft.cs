/*
 * Counts one Craft step toward trait evolution for a colonist finishing a production bill
 * iteration whose recipe uses Crafting or Artistic and makes a non-ingestible thing. It hooks the
 * same Notify_IterationCompleted as the cooking patch. Ingestible products are left out here so
 * that food made under these skills is not counted as crafting.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace CustomTraits
{
    [HarmonyPatch]
    public static class Patch_Bill_IterationCompleted_Craft
    {
        [HarmonyTargetMethod]
        public static MethodInfo TargetMethod()
        {
            return AccessTools.Method(typeof(Bill_Production), nameof(Bill_Production.Notify_IterationCompleted));
        }

        public static void Postfix(Bill_Production __instance, Pawn billDoer)
        {
            if (billDoer == null || !billDoer.IsColonist) return;

            RecipeDef recipe = __instance.recipe;
            if (recipe == null) return;

            // Crafting and artistic work both count; food is left to the cooking patch
            if (recipe.workSkill != SkillDefOf.Crafting && recipe.workSkill != SkillDefOf.Artistic) return;
            ThingDef produced = recipe.ProducedThingDef;
            if (produced == null || produced.IsIngestible) return;

            GameComponent_TraitEvolution.Instance?.IncrementCounter(billDoer, TraitEvolutionTrigger.Craft);
        }
    }
}
