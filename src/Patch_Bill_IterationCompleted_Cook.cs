/*
 * Counts one Cook step toward trait evolution each time a colonist completes an iteration of a
 * production bill. The recipe must use the Cooking skill and make something ingestible that is not
 * a drug. The crafting patch hooks the same method, and the two checks are written so they do not
 * both count the same bill.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace CustomTraits
{
    [HarmonyPatch]
    public static class Patch_Bill_IterationCompleted_Cook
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

            // Check if recipe counts as cooking
            if (recipe.workSkill != SkillDefOf.Cooking) return;
            ThingDef produced = recipe.ProducedThingDef;
            // Drugs are ingestible too, so they are excluded by their own check; recipes with no
            // single produced thing are not counted.
            if (produced == null || !produced.IsIngestible || produced.IsDrug) return;

            GameComponent_TraitEvolution.Instance?.IncrementCounter(billDoer, TraitEvolutionTrigger.Cook);
        }
    }
}
