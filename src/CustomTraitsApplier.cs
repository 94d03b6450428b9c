/*
 * Writes the numbers from CustomTraitsSettings into the loaded trait definitions. For each talent
 * it sets stat offsets, stat multipliers or a fight-chance factor on every degree of the trait,
 * then overwrites the trait's commonality with its spawn weight. ApplySettings is public and first
 * runs from the static constructor, which RimWorld invokes at startup after defs are loaded
 * because of StaticConstructorOnStartup. TraitSynergyRegistrar.RegisterAll and
 * TraitSynergyCache.Build run after it, in that order. A trait or stat name with no matching def
 * is skipped without an error, so it simply has no effect.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Reflection;
using Verse;

namespace CustomTraits
{
    [StaticConstructorOnStartup]
    public static class CustomTraitsApplier
    {
        /// <summary>
        /// Looked up by name through reflection. If the lookup yields null, ApplySpawnWeight
        /// returns early and every spawn weight stays as the def declares it.
        /// </summary>
        static readonly FieldInfo _commonalityField = AccessTools.Field(
            typeof(TraitDef), "commonality");

        static CustomTraitsApplier()
        {
            ApplySettings();
            TraitSynergyRegistrar.RegisterAll();
            TraitSynergyCache.Build();
        }

        public static void ApplySettings()
        {
            // Born Salesman
            Apply("BornSalesman", d =>
            {
                SetOffset(d, "TradePriceImprovement", CustomTraitsSettings.bornSalesmanTradeImprovement);
                SetOffset(d, "NegotiationAbility", CustomTraitsSettings.bornSalesmanNegotiation);
                SetOffset(d, "SocialImpact", CustomTraitsSettings.bornSalesmanSocialImpact);
                // Assigned directly rather than through a stat modifier, so the default 1.05
                // replaces whatever factor the def held.
                d.socialFightChanceFactor = CustomTraitsSettings.bornSalesmanFightChance;
            });
            ApplySpawnWeight("BornSalesman", CustomTraitsSettings.bornSalesmanSpawnWeight);

            // Dead Eye
            Apply("DeadEye", d =>
            {
                SetOffset(d, "ShootingAccuracyPawn", CustomTraitsSettings.deadEyeShootingAccuracy);
                SetOffset(d, "AimingDelayFactor", CustomTraitsSettings.deadEyeAimingDelay);
                SetOffset(d, "HuntingStealth", CustomTraitsSettings.deadEyeHuntingStealth);
                // SetFactor entries multiply the stat instead of adding to it, so the default 0.97
                // leaves 97% of the pawn's melee damage.
                SetFactor(d, "MeleeDamageFactor", CustomTraitsSettings.deadEyeMeleeDamageFactor);
            });
            ApplySpawnWeight("DeadEye", CustomTraitsSettings.deadEyeSpawnWeight);

            // Eureka Mind
            Apply("EurekaMind", d =>
            {
                SetOffset(d, "ResearchSpeed", CustomTraitsSettings.eurekaResearchSpeed);
                SetFactor(d, "MoveSpeed", CustomTraitsSettings.eurekaMoveSpeedFactor);
            });
            ApplySpawnWeight("EurekaMind", CustomTraitsSettings.eurekaMindSpawnWeight);

            // Field Surgeon
            Apply("FieldSurgeon", d =>
            {
                SetOffset(d, "MedicalTendSpeed", CustomTraitsSettings.fieldSurgeonTendSpeed);
                SetOffset(d, "MedicalSurgerySuccessChance", CustomTraitsSettings.fieldSurgeonSurgerySuccess);
                SetOffset(d, "MedicalTendQuality", CustomTraitsSettings.fieldSurgeonTendQuality);
            });
            ApplySpawnWeight("FieldSurgeon", CustomTraitsSettings.fieldSurgeonSpawnWeight);

            // GreenThumb
            Apply("GreenThumb", d =>
            {
                SetOffset(d, "PlantWorkSpeed", CustomTraitsSettings.greenThumbPlantSpeed);
                SetOffset(d, "AnimalGatherSpeed", CustomTraitsSettings.greenThumbAnimalGather);
                SetFactor(d, "TameAnimalChance", CustomTraitsSettings.greenThumbTameChanceFactor);
            });
            ApplySpawnWeight("GreenThumb", CustomTraitsSettings.greenThumbSpawnWeight);

            // HumanComputer
            Apply("HumanComputer", d =>
            {
                SetOffset(d, "GlobalLearningFactor", CustomTraitsSettings.humanComputerLearning);
            });
            ApplySpawnWeight("HumanComputer", CustomTraitsSettings.humanComputerSpawnWeight);

            // Iron Chef
            Apply("IronChef", d =>
            {
                SetOffset(d, "CookSpeed", CustomTraitsSettings.ironChefCookSpeed);
                SetOffset(d, "FoodPoisonChance", CustomTraitsSettings.ironChefFoodPoison);
            });
            ApplySpawnWeight("IronChef", CustomTraitsSettings.ironChefSpawnWeight);

            // Master Builder
            Apply("MasterBuilder", d =>
            {
                SetOffset(d, "ConstructionSpeed", CustomTraitsSettings.masterBuilderConstructSpeed);
                SetOffset(d, "ConstructSuccessChance", CustomTraitsSettings.masterBuilderConstructSuccess);
                SetFactor(d, "GeneralLaborSpeed", CustomTraitsSettings.masterBuilderLaborFactor);
            });
            ApplySpawnWeight("MasterBuilder", CustomTraitsSettings.masterBuilderSpawnWeight);

            // Midas Touch
            Apply("MidasTouch", d =>
            {
                // MidasTouch adds to GeneralLaborSpeed while MasterBuilder above multiplies it;
                // each writes only into its own trait's degrees.
                SetOffset(d, "GeneralLaborSpeed", CustomTraitsSettings.midasLaborSpeed);
            });
            ApplySpawnWeight("MidasTouch", CustomTraitsSettings.midasTouchSpawnWeight);

            // Pack Mule
            Apply("PackMule", d =>
            {
                SetOffset(d, "CarryingCapacity", CustomTraitsSettings.packMuleCarryCapacity);
            });
            ApplySpawnWeight("PackMule", CustomTraitsSettings.packMuleSpawnWeight);

            // Tunnel Rat
            Apply("TunnelRat", d =>
            {
                SetOffset(d, "MiningSpeed", CustomTraitsSettings.tunnelRatMiningSpeed);
                SetOffset(d, "DeepDrillingSpeed", CustomTraitsSettings.tunnelRatDrillingSpeed);
            });
            ApplySpawnWeight("TunnelRat", CustomTraitsSettings.tunnelRatSpawnWeight);

            // Only the spawn weight is set for this trait; its stat modifiers stay as the def
            // declares them.
            ApplySpawnWeight("InsatiableMind", CustomTraitsSettings.insatiableMindSpawnWeight);
        }

        /// <summary>
        /// Runs the given setup on every degree of the named trait, so a multi-degree trait gets
        /// the same numbers at each degree. Does nothing when the def or its degree list is
        /// missing.
        /// </summary>
        static void Apply(string defName, Action<TraitDegreeData> configure)
        {
            var def = DefDatabase<TraitDef>.GetNamed(defName, errorOnFail: false);
            if (def?.degreeDatas == null) return;
            foreach (var d in def.degreeDatas)
                configure(d);
        }

        static void ApplySpawnWeight(string defName, float weight)
        {
            if (_commonalityField == null) return;
            var def = DefDatabase<TraitDef>.GetNamed(defName, errorOnFail: false);
            if (def == null) return;
            // Replaces commonality outright: a weight of 0.3 becomes the trait's commonality
            // whatever its prior value was.
            _commonalityField.SetValue(def, weight);
        }

        /// <summary>
        /// Updates the offset for the stat in place if the degree already has one, otherwise
        /// appends it, so running ApplySettings again never duplicates entries. For example, with
        /// an existing ShootingAccuracyPawn offset, DeadEye ends with that one entry holding 3. The
        /// list is created first if the def left it null.
        /// </summary>
        static void SetOffset(TraitDegreeData d, string statDefName, float value)
        {
            var stat = DefDatabase<StatDef>.GetNamed(statDefName, errorOnFail: false);
            if (stat == null) return;
            if (d.statOffsets == null)
                d.statOffsets = new System.Collections.Generic.List<StatModifier>();
            var existing = d.statOffsets.Find(m => m.stat == stat);
            if (existing != null) existing.value = value;
            else d.statOffsets.Add(new StatModifier { stat = stat, value = value });
        }

        /// <summary>
        /// Same update-or-append rule as SetOffset, but applied to the multiplier list statFactors.
        /// </summary>
        static void SetFactor(TraitDegreeData d, string statDefName, float value)
        {
            var stat = DefDatabase<StatDef>.GetNamed(statDefName, errorOnFail: false);
            if (stat == null) return;
            if (d.statFactors == null)
                d.statFactors = new System.Collections.Generic.List<StatModifier>();
            var existing = d.statFactors.Find(m => m.stat == stat);
            if (existing != null) existing.value = value;
            else d.statFactors.Add(new StatModifier { stat = stat, value = value });
        }
    }
}
