/*
 * Serves as the mod's entry point and settings page. The constructor loads the saved settings,
 * applies every attribute-marked Harmony patch in the assembly, and then patches three more game
 * methods by hand, skipping any whose target cannot be found. The settings window is redrawn as a
 * scrolling list. Each trait gets a section with its description, current values and sliders, and
 * each slider writes straight into static fields of CustomTraitsSettings. After the trait sections
 * come the synergy pairs read from the def database, then a reset button. When the game writes the
 * settings, WriteSettings saves them first and then calls CustomTraitsApplier.ApplySettings so the
 * game picks up the new values.
 */
using System;
using System.Reflection;
using System.Text;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace CustomTraits
{
    public class CustomTraitsMod : Mod
    {
        /// <summary>
        /// Set once in the constructor. The settings window below reads and writes
        /// CustomTraitsSettings' static fields directly rather than going through this instance.
        /// </summary>
        public static CustomTraitsSettings Settings;
        
        /// <summary>
        /// Kept as a field because the window is redrawn every frame and the scroll offset must
        /// survive between frames. BeginScrollView updates it by ref.
        /// </summary>
        private Vector2 scrollPosition;

        /// <summary>
        /// The game creates this class through the constructor that takes a ModContentPack. All
        /// patching happens here, once per load.
        /// </summary>
        public CustomTraitsMod(ModContentPack content) : base(content)
        {
            // Settings are loaded before any patches are applied.
            Settings = GetSettings<CustomTraitsSettings>();
            // The Harmony id labels every patch made through this instance.
            var harmony = new Harmony("com.customtraits.mod");
            // Applies each patch class in the assembly that carries Harmony attributes. The three
            // patches below are added separately with explicit targets.
            harmony.PatchAll();

            // Patch Mineable.TrySpawnYield, resolved at runtime.
            MethodBase mineableSpawn = Patch_Mineable_TrySpawnYield.TargetMethod();
            // TargetMethod may return null. In that case the mining postfix is skipped, so nothing
            // null reaches Harmony.Patch.
            if (mineableSpawn != null)
            {
                harmony.Patch(mineableSpawn, postfix: new HarmonyMethod(typeof(Patch_Mineable_TrySpawnYield), nameof(Patch_Mineable_TrySpawnYield.Postfix)));
            }

            // Explicit patch to Trait.TipString
            MethodInfo tipStringMethod = AccessTools.Method(typeof(Trait), nameof(Trait.TipString));
            // The postfix is applied only when reflection finds Trait.TipString.
            if (tipStringMethod != null)
            {
                harmony.Patch(tipStringMethod, postfix: new HarmonyMethod(typeof(Patch_Trait_TipString), nameof(Patch_Trait_TipString.Postfix)));
            }

            // Explicit patch to SkillRecord.Interval
            MethodInfo intervalMethod = AccessTools.Method(typeof(SkillRecord), nameof(SkillRecord.Interval));
            // Only a found SkillRecord.Interval gets patched.
            if (intervalMethod != null)
            {
                // The prefix and postfix both come from one patch class and wrap the same method.
                harmony.Patch(intervalMethod,
                    prefix: new HarmonyMethod(typeof(Patch_SkillRecord_Interval_Savant), nameof(Patch_SkillRecord_Interval_Savant.Prefix)),
                    postfix: new HarmonyMethod(typeof(Patch_SkillRecord_Interval_Savant), nameof(Patch_SkillRecord_Interval_Savant.Postfix)));
            }
        }

        /// <summary>
        /// Heading shown for this mod in the game's mod settings list.
        /// </summary>
        public override string SettingsCategory() => "Custom Traits";

        /// <summary>
        /// The base call persists the values first, then ApplySettings pushes them into the game.
        /// Reversing the order would apply values that had not yet been saved.
        /// </summary>
        public override void WriteSettings()
        {
            base.WriteSettings();
            CustomTraitsApplier.ApplySettings();
        }

        /// <summary>
        /// Singular to plural verb pairs, applied after "they" or "They" in trait descriptions.
        /// Verbs missing from this list keep their singular form, for example "they runs".
        /// </summary>
        private static readonly (string, string)[] _verbConjugations = new[]
        {
            ("has", "have"), ("is", "are"), ("works", "work"), ("prefers", "prefer"),
            ("learns", "learn"), ("hauls", "haul"), ("tears", "tear"), ("gets", "get"),
            ("crafts", "craft"), ("raises", "raise")
        };

        /// <summary>
        /// Returns the description of the trait's first degree with pawn placeholders replaced by
        /// neutral words. A missing def, a null degree list or a null description gives an empty
        /// string. For example, "[PAWN_nameDef] is calm. [PAWN_pronoun] works hard." becomes "This
        /// pawn is calm. they works hard.", then "This pawn is calm. They works hard.", and finally
        /// "This pawn is calm. They work hard."
        /// </summary>
        private static string GetTraitDesc(string defName)
        {
            // The false argument makes a missing def return null instead of raising an error, so
            // the ?. chain can fall through to the empty string.
            var raw = DefDatabase<TraitDef>.GetNamed(defName, false)?.degreeDatas?[0]?.description ?? string.Empty;
            raw = raw.Replace("[PAWN_nameDef]", "This pawn")
                     .Replace("[PAWN_pronoun]", "they")
                     .Replace("[PAWN_possessive]", "their")
                     .Replace("[PAWN_objective]", "them");
            // Capitalises "they" only when it follows a full stop and a single space. Other
            // sentence endings, such as "! they", stay lower case.
            raw = raw.Replace(". they ", ". They ");
            // Handles a description that opens with the pronoun. Substring(5) drops exactly the
            // five characters of "they ".
            if (raw.StartsWith("they ")) raw = "They " + raw.Substring(5);
            // Each verb must be followed by a space to match, so a verb that ends a sentence, as
            // in "they works.", is left unchanged.
            foreach (var (sing, plur) in _verbConjugations)
                raw = raw.Replace("they " + sing + " ", "they " + plur + " ")
                         .Replace("They " + sing + " ", "They " + plur + " ");
            return raw;
        }

        /// <summary>
        /// Runs every frame while the window is open. Each slider's return value is assigned
        /// straight back to its static field, so an edit takes effect in memory at once and is only
        /// saved when WriteSettings runs.
        /// </summary>
        public override void DoSettingsWindowContents(Rect inRect)
        {
            // Fixed content height for the scroll view. Anything drawn below it cannot be scrolled
            // to, and the synergy list at the end grows with the number of SynergyDefs.
            const float viewHeight = 3430f;
            // Made 16 pixels narrower than the window to leave room for the vertical scrollbar.
            Rect viewRect = new Rect(0f, 0f, inRect.width - 16f, viewHeight);

            // BeginScrollView must be matched by EndScrollView at the end, with the listing's
            // Begin and End nested inside.
            Widgets.BeginScrollView(inRect, ref scrollPosition, viewRect);
            var list = new Listing_Standard();
            list.Begin(viewRect);

            // Every trait section follows the same pattern: a header coloured by rarity, the grey
            // description, then label and slider pairs, each label showing the value from before
            // that frame's slider change.
            list.Label("<color=#BBBBBB>━━━  Born Salesman  ·  Common  ━━━</color>");
            list.Label("<color=#888888>" + GetTraitDesc("BornSalesman") + "</color>");
            // Spawn commonality shares the 0 to 5 range in every section.
            list.Label($"Spawn commonality: {CustomTraitsSettings.bornSalesmanSpawnWeight:F2}");
            CustomTraitsSettings.bornSalesmanSpawnWeight = list.Slider(CustomTraitsSettings.bornSalesmanSpawnWeight, 0f, 5f);
            // Stored as a fraction from 0 to 1 and shown as a percentage, so 0.15 reads "+15%".
            list.Label($"Trade price improvement: +{CustomTraitsSettings.bornSalesmanTradeImprovement * 100:F0}%");
            CustomTraitsSettings.bornSalesmanTradeImprovement = list.Slider(CustomTraitsSettings.bornSalesmanTradeImprovement, 0f, 1f);
            list.Label($"Negotiation ability: +{CustomTraitsSettings.bornSalesmanNegotiation:F2}");
            CustomTraitsSettings.bornSalesmanNegotiation = list.Slider(CustomTraitsSettings.bornSalesmanNegotiation, 0f, 3f);
            list.Label($"Social impact: +{CustomTraitsSettings.bornSalesmanSocialImpact:F2}");
            CustomTraitsSettings.bornSalesmanSocialImpact = list.Slider(CustomTraitsSettings.bornSalesmanSocialImpact, 0f, 2f);
            list.Label($"Social fight chance factor: {CustomTraitsSettings.bornSalesmanFightChance:F2}x");
            // The lower bound of 1 keeps this factor from going below 1x.
            CustomTraitsSettings.bornSalesmanFightChance = list.Slider(CustomTraitsSettings.bornSalesmanFightChance, 1f, 2f);
            list.Gap(12);

            list.Label("<color=#BBBBBB>━━━  Dead Eye  ·  Common  ━━━</color>");
            list.Label("<color=#888888>" + GetTraitDesc("DeadEye") + "</color>");
            list.Label($"Spawn commonality: {CustomTraitsSettings.deadEyeSpawnWeight:F2}");
            CustomTraitsSettings.deadEyeSpawnWeight = list.Slider(CustomTraitsSettings.deadEyeSpawnWeight, 0f, 5f);
            list.Label($"Shooting accuracy: +{CustomTraitsSettings.deadEyeShootingAccuracy:F1}");
            CustomTraitsSettings.deadEyeShootingAccuracy = list.Slider(CustomTraitsSettings.deadEyeShootingAccuracy, 0f, 10f);
            list.Label($"Aiming delay offset: {CustomTraitsSettings.deadEyeAimingDelay:F2}");
            // The range runs from -1 to 0, so the value is never positive. The label therefore has
            // no "+" sign, and any negative value prints its own minus sign.
            CustomTraitsSettings.deadEyeAimingDelay = list.Slider(CustomTraitsSettings.deadEyeAimingDelay, -1f, 0f);
            list.Label($"Hunting stealth: +{CustomTraitsSettings.deadEyeHuntingStealth:F2}");
            CustomTraitsSettings.deadEyeHuntingStealth = list.Slider(CustomTraitsSettings.deadEyeHuntingStealth, 0f, 2f);
            list.Label($"Melee damage factor: {CustomTraitsSettings.deadEyeMeleeDamageFactor:F2}x");
            // This factor ranges from 0.5 to 1 only.
            CustomTraitsSettings.deadEyeMeleeDamageFactor = list.Slider(CustomTraitsSettings.deadEyeMeleeDamageFactor, 0.5f, 1f);
            list.Gap(12);

            list.Label("<color=#BBBBBB>━━━  Green Thumb  ·  Common  ━━━</color>");
            list.Label("<color=#888888>" + GetTraitDesc("GreenThumb") + "</color>");
            list.Label($"Spawn commonality: {CustomTraitsSettings.greenThumbSpawnWeight:F2}");
            CustomTraitsSettings.greenThumbSpawnWeight = list.Slider(CustomTraitsSettings.greenThumbSpawnWeight, 0f, 5f);
            list.Label($"Plant work speed: +{CustomTraitsSettings.greenThumbPlantSpeed:F1}");
            CustomTraitsSettings.greenThumbPlantSpeed = list.Slider(CustomTraitsSettings.greenThumbPlantSpeed, 0f, 5f);
            list.Label($"Animal gather speed: +{CustomTraitsSettings.greenThumbAnimalGather:F2}");
            CustomTraitsSettings.greenThumbAnimalGather = list.Slider(CustomTraitsSettings.greenThumbAnimalGather, 0f, 2f);
            list.Label($"Tame animal chance factor: {CustomTraitsSettings.greenThumbTameChanceFactor:F1}x");
            CustomTraitsSettings.greenThumbTameChanceFactor = list.Slider(CustomTraitsSettings.greenThumbTameChanceFactor, 1f, 5f);
            list.Gap(12);

            list.Label("<color=#BBBBBB>━━━  Iron Chef  ·  Common  ━━━</color>");
            list.Label("<color=#888888>" + GetTraitDesc("IronChef") + "</color>");
            list.Label($"Spawn commonality: {CustomTraitsSettings.ironChefSpawnWeight:F2}");
            CustomTraitsSettings.ironChefSpawnWeight = list.Slider(CustomTraitsSettings.ironChefSpawnWeight, 0f, 5f);
            list.Label($"Cook speed: +{CustomTraitsSettings.ironChefCookSpeed:F1}");
            CustomTraitsSettings.ironChefCookSpeed = list.Slider(CustomTraitsSettings.ironChefCookSpeed, 0f, 5f);
            list.Label($"Food poison chance offset: {CustomTraitsSettings.ironChefFoodPoison:F2}");
            // Like the aiming delay, this offset is limited to -1 to 0.
            CustomTraitsSettings.ironChefFoodPoison = list.Slider(CustomTraitsSettings.ironChefFoodPoison, -1f, 0f);
            list.Gap(12);

            list.Label("<color=#BBBBBB>━━━  Master Builder  ·  Common  ━━━</color>");
            list.Label("<color=#888888>" + GetTraitDesc("MasterBuilder") + "</color>");
            list.Label($"Spawn commonality: {CustomTraitsSettings.masterBuilderSpawnWeight:F2}");
            CustomTraitsSettings.masterBuilderSpawnWeight = list.Slider(CustomTraitsSettings.masterBuilderSpawnWeight, 0f, 5f);
            list.Label($"Construction speed: +{CustomTraitsSettings.masterBuilderConstructSpeed:F1}");
            CustomTraitsSettings.masterBuilderConstructSpeed = list.Slider(CustomTraitsSettings.masterBuilderConstructSpeed, 0f, 5f);
            list.Label($"Construct success chance: +{CustomTraitsSettings.masterBuilderConstructSuccess * 100:F0}%");
            CustomTraitsSettings.masterBuilderConstructSuccess = list.Slider(CustomTraitsSettings.masterBuilderConstructSuccess, 0f, 1f);
            list.Label($"General labor speed factor: {CustomTraitsSettings.masterBuilderLaborFactor:F2}x");
            CustomTraitsSettings.masterBuilderLaborFactor = list.Slider(CustomTraitsSettings.masterBuilderLaborFactor, 0.5f, 1.5f);
            list.Gap(12);

            list.Label("<color=#BBBBBB>━━━  Pack Mule  ·  Common  ━━━</color>");
            list.Label("<color=#888888>" + GetTraitDesc("PackMule") + "</color>");
            list.Label($"Spawn commonality: {CustomTraitsSettings.packMuleSpawnWeight:F2}");
            CustomTraitsSettings.packMuleSpawnWeight = list.Slider(CustomTraitsSettings.packMuleSpawnWeight, 0f, 5f);
            // Shown with no decimals, so 137.6 reads "+138 kg" while the stored value keeps its
            // fraction.
            list.Label($"Carrying capacity: +{CustomTraitsSettings.packMuleCarryCapacity:F0} kg");
            CustomTraitsSettings.packMuleCarryCapacity = list.Slider(CustomTraitsSettings.packMuleCarryCapacity, 0f, 500f);
            list.Gap(12);

            list.Label("<color=#BBBBBB>━━━  Tunnel Rat  ·  Common  ━━━</color>");
            list.Label("<color=#888888>" + GetTraitDesc("TunnelRat") + "</color>");
            list.Label($"Spawn commonality: {CustomTraitsSettings.tunnelRatSpawnWeight:F2}");
            CustomTraitsSettings.tunnelRatSpawnWeight = list.Slider(CustomTraitsSettings.tunnelRatSpawnWeight, 0f, 5f);
            list.Label($"Mining speed: +{CustomTraitsSettings.tunnelRatMiningSpeed:F1}");
            CustomTraitsSettings.tunnelRatMiningSpeed = list.Slider(CustomTraitsSettings.tunnelRatMiningSpeed, 0f, 5f);
            list.Label($"Deep drilling speed: +{CustomTraitsSettings.tunnelRatDrillingSpeed:F1}");
            CustomTraitsSettings.tunnelRatDrillingSpeed = list.Slider(CustomTraitsSettings.tunnelRatDrillingSpeed, 0f, 5f);
            list.Gap(12);

            list.Label("<color=#44BB44>━━━  Eureka Mind  ·  Uncommon  ━━━</color>");
            list.Label("<color=#888888>" + GetTraitDesc("EurekaMind") + "</color>");
            list.Label($"Spawn commonality: {CustomTraitsSettings.eurekaMindSpawnWeight:F2}");
            CustomTraitsSettings.eurekaMindSpawnWeight = list.Slider(CustomTraitsSettings.eurekaMindSpawnWeight, 0f, 5f);
            list.Label($"Research speed: +{CustomTraitsSettings.eurekaResearchSpeed:F1}");
            CustomTraitsSettings.eurekaResearchSpeed = list.Slider(CustomTraitsSettings.eurekaResearchSpeed, 0f, 5f);
            list.Label($"Move speed factor: {CustomTraitsSettings.eurekaMoveSpeedFactor:F2}x");
            CustomTraitsSettings.eurekaMoveSpeedFactor = list.Slider(CustomTraitsSettings.eurekaMoveSpeedFactor, 0.5f, 1.5f);
            list.Gap(12);

            list.Label("<color=#44BB44>━━━  Field Surgeon  ·  Uncommon  ━━━</color>");
            list.Label("<color=#888888>" + GetTraitDesc("FieldSurgeon") + "</color>");
            list.Label($"Spawn commonality: {CustomTraitsSettings.fieldSurgeonSpawnWeight:F2}");
            CustomTraitsSettings.fieldSurgeonSpawnWeight = list.Slider(CustomTraitsSettings.fieldSurgeonSpawnWeight, 0f, 5f);
            list.Label($"Medical tend speed: +{CustomTraitsSettings.fieldSurgeonTendSpeed:F1}");
            CustomTraitsSettings.fieldSurgeonTendSpeed = list.Slider(CustomTraitsSettings.fieldSurgeonTendSpeed, 0f, 5f);
            list.Label($"Surgery success chance: +{CustomTraitsSettings.fieldSurgeonSurgerySuccess * 100:F0}%");
            CustomTraitsSettings.fieldSurgeonSurgerySuccess = list.Slider(CustomTraitsSettings.fieldSurgeonSurgerySuccess, 0f, 1f);
            list.Label($"Tend quality: +{CustomTraitsSettings.fieldSurgeonTendQuality:F2}");
            CustomTraitsSettings.fieldSurgeonTendQuality = list.Slider(CustomTraitsSettings.fieldSurgeonTendQuality, 0f, 1f);
            list.Gap(12);

            list.Label("<color=#44BB44>━━━  Midas Touch  ·  Uncommon  ━━━</color>");
            list.Label("<color=#888888>" + GetTraitDesc("MidasTouch") + "</color>");
            list.Label($"Spawn commonality: {CustomTraitsSettings.midasTouchSpawnWeight:F2}");
            CustomTraitsSettings.midasTouchSpawnWeight = list.Slider(CustomTraitsSettings.midasTouchSpawnWeight, 0f, 5f);
            list.Label($"General labor speed: +{CustomTraitsSettings.midasLaborSpeed:F2}");
            CustomTraitsSettings.midasLaborSpeed = list.Slider(CustomTraitsSettings.midasLaborSpeed, 0f, 2f);
            list.Gap(12);

            list.Label("<color=#5599FF>━━━  Insatiable Mind  ·  Rare  ━━━</color>");
            list.Label("<color=#888888>" + GetTraitDesc("InsatiableMind") + "</color>");
            list.Label($"Spawn commonality: {CustomTraitsSettings.insatiableMindSpawnWeight:F2}");
            // This section exposes only the spawn weight and no bonus sliders.
            CustomTraitsSettings.insatiableMindSpawnWeight = list.Slider(CustomTraitsSettings.insatiableMindSpawnWeight, 0f, 5f);
            list.Gap(12);

            // ── Human Computer ────────────────────────────────────────────────────
            list.Label("<color=#5599FF>━━━  Human Computer  ·  Rare  ━━━</color>");
            list.Label("<color=#888888>" + GetTraitDesc("HumanComputer") + "</color>");
            list.Label($"Spawn commonality: {CustomTraitsSettings.humanComputerSpawnWeight:F2}");
            CustomTraitsSettings.humanComputerSpawnWeight = list.Slider(CustomTraitsSettings.humanComputerSpawnWeight, 0f, 5f);
            list.Label($"Global learning factor bonus: +{CustomTraitsSettings.humanComputerLearning:F0}");
            // The minimum is 1, not 0. F0 rounds the display, so 7.6 shows as "+8".
            CustomTraitsSettings.humanComputerLearning = list.Slider(CustomTraitsSettings.humanComputerLearning, 1f, 20f);
            list.Gap(12);

            list.Label("<color=#FFCC55>━━━  Trait Synergies  ━━━</color>");
            list.GapLine();
            list.Label("<color=#888888>When a pawn has both traits in a pair, they gain a bonus from the synergy.</color>");
            list.Gap(6);

            // Synergies are enumerated from the def database so new ones appear automatically
            foreach (var s in DefDatabase<SynergyDef>.AllDefs)
            {
                // GetNamedSilentFail returns null for an unknown name, and the raw def name from
                // the synergy is shown in its place.
                string aLabel = DefDatabase<TraitDef>.GetNamedSilentFail(s.traitA)?.label ?? s.traitA;
                string bLabel = DefDatabase<TraitDef>.GetNamedSilentFail(s.traitB)?.label ?? s.traitB;
                // Falls back to the synergy's defName when no label is set.
                string label = s.synergyLabel ?? s.defName;
                list.Label($"<color=#FFCC55>{label}</color>   —   {aLabel}  +  {bLabel}");

                // Starts with two spaces to indent the line. Each modifier adds three trailing
                // spaces as a separator, and TrimEnd strips the last of them.
                var modsSb = new StringBuilder("  ");
                // Offsets are written with an explicit "+" when zero or positive, while negatives
                // carry their own sign. So 0.2 gives "+0.2" and -0.1 gives "-0.1", with G4 keeping
                // at most four significant digits. A stat with no label falls back to its defName.
                if (s.statOffsets != null)
                    foreach (var m in s.statOffsets)
                        modsSb.Append($"{(m.value >= 0 ? "+" : "")}{m.value:G4} {m.stat?.label ?? m.stat?.defName}   ");
                // Factors are prefixed with "×" and use G3, so 1.25 gives "×1.25".
                if (s.statFactors != null)
                    foreach (var m in s.statFactors)
                        modsSb.Append($"×{m.value:G3} {m.stat?.label ?? m.stat?.defName}   ");
                // A synergy with neither list prints an empty grey line, because the two-space
                // start trims to nothing.
                list.Label("<color=#888888>" + modsSb.ToString().TrimEnd() + "</color>");
                list.Gap(4);
            }

            list.Gap(12);
            // ButtonText returns true only on the frame of the click. The sliders show the reset
            // values from the next frame on.
            if (list.ButtonText("Reset to Defaults"))
            {
                CustomTraitsSettings.ResetToDefaults();
            }

            // Closes the listing before the scroll view, the reverse of the order they were
            // opened.
            list.End();
            Widgets.EndScrollView();
        }
    }
}
