/*
 * Lets pawns with InsatiableMind, InsatiableMind_Enlightened, HumanComputer or
 * HumanComputer_Savant learn past the daily XP cap by wrapping SkillRecord.Learn in a prefix and
 * postfix. The prefix looks up the trait defs, checks the pawn and, once the private
 * xpSinceMidnight tally is above 4000, stashes it in _saved and zeroes the field. Learn then runs
 * as if the day had just begun. The postfix takes the stash back out and adds it to whatever the
 * field now holds. The two methods must run as a pair around the same call, since _saved is the
 * only state passed between them.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace CustomTraits
{
    // ── Patch: lift the daily learning cap for InsatiableMind pawns ──────────
    //
    // SkillRecord.Learn applies its daily cap once xpSinceMidnight passes 4000.
    // For pawns with InsatiableMind (or one of its related traits) the tally is
    // stashed and cleared before Learn runs, then added back afterwards, so the
    // cap is skipped while the daily tally stays correct.
    [HarmonyPatch]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060", Justification = "Harmony patch methods always receive the full patched-method signature")]
    public static class Patch_SkillRecord_Learn_InsatiableMind
    {
        /// <summary>
        /// AccessTools.Method returns null when no overload matches the given parameter types,
        /// which is what lets the ?? fall through to the one-float overload.
        /// </summary>
        [HarmonyTargetMethod]
        public static MethodInfo TargetMethod()
        {
            // Prefer the 3-param overload; fall back to 1-param if the 3-param doesn't exist
            return AccessTools.Method(
                       typeof(SkillRecord),
                       nameof(SkillRecord.Learn),
                       new[] { typeof(float), typeof(bool), typeof(bool) })
                   ?? AccessTools.Method(
                       typeof(SkillRecord),
                       nameof(SkillRecord.Learn),
                       new[] { typeof(float) });
        }

        private static TraitDef _insatiableMindDef;
        private static TraitDef _enlightenedDef;
        private static TraitDef _humanComputerDef;
        private static TraitDef _savantDef;
        /// <summary>
        /// Holds the stashed tally for each SkillRecord only between the prefix and postfix of one
        /// Learn call; the postfix removes the entry again.
        /// </summary>
        private static readonly Dictionary<SkillRecord, float> _saved
            = new Dictionary<SkillRecord, float>();

        public static void Prefix(SkillRecord __instance, float xp)
        {
            // Zero or negative XP is left to the normal Learn path and never touches the stash.
            if (xp <= 0f) return;

            // Each lookup is retried on every call until it finds a def, so a trait that is not
            // loaded costs a lookup each time.
            if (_insatiableMindDef == null)
                _insatiableMindDef = DefDatabase<TraitDef>.GetNamedSilentFail("InsatiableMind");
            if (_enlightenedDef == null)
                _enlightenedDef = DefDatabase<TraitDef>.GetNamedSilentFail("InsatiableMind_Enlightened");
            if (_humanComputerDef == null)
                _humanComputerDef = DefDatabase<TraitDef>.GetNamedSilentFail("HumanComputer");
            if (_savantDef == null)
                _savantDef = DefDatabase<TraitDef>.GetNamedSilentFail("HumanComputer_Savant");

            Pawn pawn = __instance.Pawn;
            bool isInsatiable = pawn?.story?.traits?.HasTrait(_insatiableMindDef) == true
                             || (_enlightenedDef != null && pawn?.story?.traits?.HasTrait(_enlightenedDef) == true)
                             || (_humanComputerDef != null && pawn?.story?.traits?.HasTrait(_humanComputerDef) == true)
                             || (_savantDef != null && pawn?.story?.traits?.HasTrait(_savantDef) == true);
            if (!isInsatiable) return;

            float xpSinceMidnight = Traverse.Create(__instance).Field("xpSinceMidnight").GetValue<float>();
            // At or below 4000 the cap does not apply. Removing any leftover entry here stops the
            // postfix from adding an old stash onto the current tally.
            if (xpSinceMidnight <= 4000f)
            {
                _saved.Remove(__instance);
                return;
            }

            _saved[__instance] = xpSinceMidnight;
            // With the field at zero, Learn applies no cap to this XP.
            Traverse.Create(__instance).Field("xpSinceMidnight").SetValue(0f);
        }

        public static void Postfix(SkillRecord __instance)
        {
            // A missing entry means the prefix did not zero the field, so the tally is already
            // correct.
            if (!_saved.TryGetValue(__instance, out float savedXp))
                return;

            _saved.Remove(__instance);

            float xpSinceMidnight = (float)AccessTools.Field(typeof(SkillRecord), "xpSinceMidnight")
                                                      .GetValue(__instance);

            // Example: a stash of 4500 and 200 in the field after Learn gives 4700, so the tally
            // keeps counting the whole day.
            AccessTools.Field(typeof(SkillRecord), "xpSinceMidnight")
                       .SetValue(__instance, savedXp + xpSinceMidnight);
        }
    }
}
