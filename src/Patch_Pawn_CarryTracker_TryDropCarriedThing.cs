/*
 * Counts one Haul step toward trait evolution when a colonist drops what it carries while on a
 * HaulToCell or HaulToContainer job. It patches every TryDropCarriedThing overload with a prefix
 * rather than a postfix, so the check sees the job before the drop can end it.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace CustomTraits
{
    [HarmonyPatch]
    public static class Patch_Pawn_CarryTracker_TryDropCarriedThing
    {
        // TryDropCarriedThing has two overloads (3-param and 6-param);
        // TargetMethods ensures both are patched.
        [HarmonyTargetMethods]
        public static System.Collections.Generic.IEnumerable<MethodBase> TargetMethods()
        {
            // Type.GetMethods() with no flags returns only public methods, so every public
            // overload with this name is patched.
            return typeof(Pawn_CarryTracker)
                .GetMethods()
                .Where(m => m.Name == "TryDropCarriedThing");
        }

        // Prefix — fires while CurJob still holds the job being completed.
        public static void Prefix(Pawn_CarryTracker __instance)
        {
            Pawn pawn = __instance.pawn;
            if (pawn == null || !pawn.IsColonist) return;

            Job curJob = pawn.CurJob;
            if (curJob == null) return;

            // Drops made during any other job, such as carrying to a bill or rescuing, are not
            // counted.
            if (curJob.def != JobDefOf.HaulToCell &&
                curJob.def != JobDefOf.HaulToContainer)
                return;

            GameComponent_TraitEvolution.Instance?.IncrementCounter(pawn, TraitEvolutionTrigger.Haul);
        }
    }
}
