/*
 * Adds one counter step toward trait evolution for colonists on four events: a kill, a surgery, a
 * plant harvest and a finished construction. Each postfix reads the acting pawn from the patched
 * method's arguments and drops out unless it is a colonist. It then calls
 * GameComponent_TraitEvolution.Instance.IncrementCounter with the matching trigger, and does
 * nothing while that instance is null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace CustomTraits
{
    // ── Kill tracking ───────────────────────────────────────────────────────
    [HarmonyPatch(typeof(Pawn), nameof(Pawn.Kill),
        new System.Type[] { typeof(DamageInfo?), typeof(Hediff) })]
    public static class Patch_Pawn_Kill
    {
        // The dead pawn must be humanlike or an animal. The damage must have a value and its
        // instigator must be a colonist pawn, so kills with no damage info are not counted.
        public static void Postfix(Pawn __instance, DamageInfo? dinfo)
        {
            // Only count humanlike pawns or animals
            if (!__instance.RaceProps.Humanlike && !__instance.RaceProps.Animal)
                return;

            if (!dinfo.HasValue)
                return;

            Pawn instigator = dinfo.Value.Instigator as Pawn;
            if (instigator == null || !instigator.IsColonist)
                return;

            GameComponent_TraitEvolution.Instance?.IncrementCounter(instigator, TraitEvolutionTrigger.Kill);
        }
    }

    // ── Surgery tracking ────────────────────────────────────────────────────
    [HarmonyPatch]
    public static class Patch_Recipe_Surgery_ApplyOnPawn
    {
        [HarmonyTargetMethods]
        public static IEnumerable<MethodBase> TargetMethods()
        {
            // Recipe_Surgery inherits the empty base worker method, which each concrete surgery
            // overrides without calling it, so every ApplyOnPawn that a subclass declares is
            // patched, found by name while the patch is applied.
            return AccessTools.AllTypes()
                .Where(t => t.IsSubclassOf(typeof(Recipe_Surgery)))
                .Select(t => AccessTools.DeclaredMethod(t, "ApplyOnPawn"))
                .Where(m => m != null);
        }

        /// <summary>
        /// Harmony binds this parameter by name to the patched method's billDoer argument.
        /// </summary>
        public static void Postfix(Pawn billDoer)
        {
            if (billDoer == null || !billDoer.IsColonist) return;
            GameComponent_TraitEvolution.Instance?.IncrementCounter(billDoer, TraitEvolutionTrigger.Surgery);
        }
    }

    // ── Harvest tracking ────────────────────────────────────────────────────
    [HarmonyPatch(typeof(Plant), nameof(Plant.PlantCollected))]
    public static class Patch_Plant_PlantCollected
    {
        /// <summary>
        /// The harvesting pawn arrives as the by argument; collecting with no pawn is not counted.
        /// </summary>
        public static void Postfix(Pawn by)
        {
            if (by == null || !by.IsColonist) return;
            GameComponent_TraitEvolution.Instance?.IncrementCounter(by, TraitEvolutionTrigger.Harvest);
        }
    }

    // ── Construction tracking ───────────────────────────────────────────────
    [HarmonyPatch(typeof(Frame), nameof(Frame.CompleteConstruction))]
    public static class Patch_Frame_CompleteConstruction
    {
        /// <summary>
        /// Each finished frame counts once for the worker who completed it.
        /// </summary>
        public static void Postfix(Pawn worker)
        {
            if (worker == null || !worker.IsColonist) return;
            GameComponent_TraitEvolution.Instance?.IncrementCounter(worker, TraitEvolutionTrigger.Construct);
        }
    }
}
