/*
 * Counts one Mining step toward trait evolution when a colonist's mining yields from a resource
 * rock. The target is chosen by reflection among Mineable's TrySpawnYield overloads. The postfix
 * then filters on the pawn and on the building's isResourceRock flag.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace CustomTraits
{
    public static class Patch_Mineable_TrySpawnYield
    {
        [HarmonyTargetMethod]
        public static MethodBase TargetMethod()
        {
            // Both public and non-public instance overloads are gathered, since the method may not
            // be public.
            var methods = typeof(Mineable)
                .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(m => m.Name == "TrySpawnYield")
                .ToList();

            // Prefer overload that takes a Pawn
            var withPawn = methods.FirstOrDefault(m =>
                m.GetParameters().Any(p => p.ParameterType == typeof(Pawn)));
            if (withPawn != null) return withPawn;

            // Fallback: any overload that accepts a Pawn
            var assignable = methods.FirstOrDefault(m =>
                m.GetParameters().Any(p => p.ParameterType.IsAssignableFrom(typeof(Pawn))));
            if (assignable != null) return assignable;

            // Last resort: return the most-parameterized overload
            return methods.OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
        }

        public static void Postfix(Mineable __instance, Pawn pawn)
        {
            // Only track mining of resource rocks by colonists
            if (pawn == null || !pawn.IsColonist) return;
            // Defs with no building data, or plain stone that is not a resource rock, are not
            // counted.
            if (__instance.def.building == null || !__instance.def.building.isResourceRock) return;

            GameComponent_TraitEvolution.Instance?.IncrementCounter(pawn, TraitEvolutionTrigger.Mining);
        }
    }
}
