/*
 * Stops skill levels from falling for colonists with HumanComputer_Savant. The prefix saves the
 * private levelInt of each such SkillRecord before Interval runs. The postfix writes that level
 * back only if the current level is lower, so gains are kept.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using Verse;

namespace CustomTraits
{
    // ── Patch: defend skill levels against decay for Savant colonists ────────
    //
    // We snapshot the skill level before SkillRecord.Interval runs and write it
    // back afterwards if the level dropped during the interval.
    public static class Patch_SkillRecord_Interval_Savant
    {
        private static TraitDef _savantDef;
        /// <summary>
        /// Holds each record's level only from the prefix to the postfix of the same Interval call.
        /// </summary>
        private static readonly Dictionary<SkillRecord, int> _savedLevels
            = new Dictionary<SkillRecord, int>();

        public static void Prefix(SkillRecord __instance)
        {
            if (_savantDef == null)
                _savantDef = DefDatabase<TraitDef>.GetNamedSilentFail("HumanComputer_Savant");

            // Bail out early for pawns that don't carry the Savant trait to avoid
            // constructing state for irrelevant pawns.
            Pawn pawn = __instance.Pawn;
            if (pawn == null || !pawn.IsColonist) return;
            if (pawn.story?.traits?.HasTrait(_savantDef) != true) return;

            // The level is read through reflection because levelInt is private.
            _savedLevels[__instance] = Traverse.Create(__instance).Field<int>("levelInt").Value;
        }

        public static void Postfix(SkillRecord __instance)
        {
            // Retrieve and clear state set by the prefix
            if (!_savedLevels.TryGetValue(__instance, out int savedLevel)) return;
            _savedLevels.Remove(__instance);

            Traverse<int> level = Traverse.Create(__instance).Field<int>("levelInt");
            // Example: saved 8, now 7, restored to 8; saved 8, now 9, left at 9.
            if (level.Value < savedLevel)
                level.Value = savedLevel;
        }
    }
}
