/*
 * Harmony postfix on the quality roll for items a pawn creates. For colonists with the
 * MidasTouch_GoldenHands trait, a result below Masterwork has a 50% chance to move up one step,
 * for example from Excellent to Masterwork.
 */
using HarmonyLib;
using RimWorld;
using System.Linq;
using System.Reflection;
using Verse;

namespace CustomTraits
{
    [HarmonyPatch]
    public static class Patch_QualityUtility_GoldenHands
    {
        private static TraitDef _goldenHandsDef;

        [HarmonyTargetMethod]
        public static MethodBase TargetMethod()
        {
            // Picks the first overload that takes a Pawn, falling back to the (int, bool)
            // overload.
            return typeof(QualityUtility).GetMethods()
                .FirstOrDefault(m => m.Name == "GenerateQualityCreatedByPawn"
                    && m.GetParameters().Any(p => p.ParameterType == typeof(Pawn)))
                ?? AccessTools.Method(typeof(QualityUtility), "GenerateQualityCreatedByPawn",
                    new[] { typeof(int), typeof(bool) });
        }

        public static void Postfix(ref QualityCategory __result, Pawn pawn)
        {
            if (pawn == null || !pawn.IsColonist) return;
            if (__result >= QualityCategory.Masterwork) return;

            // Looked up once and cached; while the def is missing, the lookup repeats on each
            // call.
            if (_goldenHandsDef == null)
                _goldenHandsDef = DefDatabase<TraitDef>.GetNamedSilentFail("MidasTouch_GoldenHands");
            if (pawn.story?.traits?.HasTrait(_goldenHandsDef) != true) return;

            if (Rand.Chance(0.50f))
                __result = (QualityCategory)((byte)__result + 1);
        }
    }
}
