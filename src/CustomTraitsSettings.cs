/*
 * Holds every tunable number for the talents as static fields, saves them through ExposeData and
 * restores them with ResetToDefaults. Each value appears in three places: the field initializer,
 * the default passed to Scribe_Values.Look, and ResetToDefaults, and all three need to change
 * together. The fields have no effect until CustomTraitsApplier.ApplySettings copies them into the
 * trait defs. There, names ending in Factor become stat multipliers, bornSalesmanFightChance
 * becomes the social fight factor, names ending in SpawnWeight become commonality, and the rest
 * become stat offsets.
 */
using UnityEngine;
using Verse;

namespace CustomTraits
{
    /// <summary>
    /// The fields are static, so ExposeData on any instance reads and writes the one shared set,
    /// and other code reads them without holding a settings object.
    /// </summary>
    public class CustomTraitsSettings : ModSettings
    {
        // ── Born Salesman (Base) ──
        public static float bornSalesmanTradeImprovement = 0.30f;
        /// <summary>
        /// Added to NegotiationAbility on each degree of BornSalesman.
        /// </summary>
        public static float bornSalesmanNegotiation = 1.0f;
        public static float bornSalesmanSocialImpact = 0.5f;
        /// <summary>
        /// Not a stat modifier; it is assigned directly as the trait's socialFightChanceFactor.
        /// </summary>
        public static float bornSalesmanFightChance = 1.05f;
        /// <summary>
        /// Copied as-is into BornSalesman's commonality.
        /// </summary>
        public static float bornSalesmanSpawnWeight = 1.0f;

        // ── Dead Eye (Base) ──
        public static float deadEyeShootingAccuracy = 3f;
        /// <summary>
        /// A negative offset: adding -0.25 to AimingDelayFactor lowers that stat by 0.25.
        /// </summary>
        public static float deadEyeAimingDelay = -0.25f;
        public static float deadEyeHuntingStealth = 0.5f;
        /// <summary>
        /// A multiplier passed to SetFactor, so 0.97 scales melee damage to 97%.
        /// </summary>
        public static float deadEyeMeleeDamageFactor = 0.97f;
        public static float deadEyeSpawnWeight = 1.0f;

        // ── Eureka Mind (Base) ──
        public static float eurekaResearchSpeed = 2f;
        /// <summary>
        /// Multiplier on MoveSpeed, like the other fields whose names end in Factor.
        /// </summary>
        public static float eurekaMoveSpeedFactor = 0.97f;
        public static float eurekaMindSpawnWeight = 0.8f;

        // ── Field Surgeon (Base) ──
        public static float fieldSurgeonTendSpeed = 1.5f;
        public static float fieldSurgeonSurgerySuccess = 0.5f;
        public static float fieldSurgeonTendQuality = 0.3f;
        public static float fieldSurgeonSpawnWeight = 0.8f;

        // ── GreenThumb (Base) ──
        public static float greenThumbPlantSpeed = 1.5f;
        public static float greenThumbAnimalGather = 0.5f;
        /// <summary>
        /// Multiplier, so the default of 2 doubles TameAnimalChance.
        /// </summary>
        public static float greenThumbTameChanceFactor = 2f;
        public static float greenThumbSpawnWeight = 1.0f;

        // ── HumanComputer (Base) ──
        public static float humanComputerLearning = 9f;
        public static float humanComputerSpawnWeight = 0.6f;

        // ── Iron Chef (Base) ──
        public static float ironChefCookSpeed = 2f;
        /// <summary>
        /// Added to FoodPoisonChance, so -0.9 lowers it by 0.9.
        /// </summary>
        public static float ironChefFoodPoison = -0.9f;
        public static float ironChefSpawnWeight = 1.0f;

        // ── Master Builder (Base) ──
        public static float masterBuilderConstructSpeed = 2f;
        public static float masterBuilderConstructSuccess = 0.5f;
        /// <summary>
        /// Multiplier on GeneralLaborSpeed, the same stat that midasLaborSpeed offsets for a
        /// different trait.
        /// </summary>
        public static float masterBuilderLaborFactor = 0.95f;
        public static float masterBuilderSpawnWeight = 1.0f;

        // ── Midas Touch (Base) ──
        public static float midasLaborSpeed = 0.5f;
        /// <summary>
        /// Becomes the commonality of MidasTouch; no weight is set here for the stronger
        /// MidasTouch_GoldenHands form.
        /// </summary>
        public static float midasTouchSpawnWeight = 0.8f;

        // ── Pack Mule (Base) ──
        public static float packMuleCarryCapacity = 100f;
        public static float packMuleSpawnWeight = 1.0f;

        // ── Tunnel Rat (Base) ──
        public static float tunnelRatMiningSpeed = 2f;
        public static float tunnelRatDrillingSpeed = 1f;
        public static float tunnelRatSpawnWeight = 1.0f;

        // ── Insatiable Mind (spawn weight only) ──
        public static float insatiableMindSpawnWeight = 0.3f;

        /// <summary>
        /// Scribe_Values.Look skips writing a value equal to its default and returns that default
        /// when the key is absent on load. The key strings must therefore stay fixed: renaming one
        /// makes the stored value fall back to its default.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            // Born Salesman (Base)
            Scribe_Values.Look(ref bornSalesmanTradeImprovement, "bornSalesmanTradeImprovement", 0.30f);
            // Each call reads or writes according to Scribe.mode, so the same list of calls serves
            // both loading and saving.
            Scribe_Values.Look(ref bornSalesmanNegotiation, "bornSalesmanNegotiation", 1.0f);
            Scribe_Values.Look(ref bornSalesmanSocialImpact, "bornSalesmanSocialImpact", 0.5f);
            Scribe_Values.Look(ref bornSalesmanFightChance, "bornSalesmanFightChance", 1.05f);
            Scribe_Values.Look(ref bornSalesmanSpawnWeight, "bornSalesmanSpawnWeight", 1.0f);
            // Dead Eye (Base)
            Scribe_Values.Look(ref deadEyeShootingAccuracy, "deadEyeShootingAccuracy", 3f);
            Scribe_Values.Look(ref deadEyeAimingDelay, "deadEyeAimingDelay", -0.25f);
            Scribe_Values.Look(ref deadEyeHuntingStealth, "deadEyeHuntingStealth", 0.5f);
            Scribe_Values.Look(ref deadEyeMeleeDamageFactor, "deadEyeMeleeDamageFactor", 0.97f);
            Scribe_Values.Look(ref deadEyeSpawnWeight, "deadEyeSpawnWeight", 1.0f);
            // Eureka Mind (Base)
            Scribe_Values.Look(ref eurekaResearchSpeed, "eurekaResearchSpeed", 2f);
            Scribe_Values.Look(ref eurekaMoveSpeedFactor, "eurekaMoveSpeedFactor", 0.97f);
            Scribe_Values.Look(ref eurekaMindSpawnWeight, "eurekaMindSpawnWeight", 0.8f);
            // Field Surgeon (Base)
            Scribe_Values.Look(ref fieldSurgeonTendSpeed, "fieldSurgeonTendSpeed", 1.5f);
            Scribe_Values.Look(ref fieldSurgeonSurgerySuccess, "fieldSurgeonSurgerySuccess", 0.5f);
            Scribe_Values.Look(ref fieldSurgeonTendQuality, "fieldSurgeonTendQuality", 0.3f);
            Scribe_Values.Look(ref fieldSurgeonSpawnWeight, "fieldSurgeonSpawnWeight", 0.8f);
            // GreenThumb (Base)
            Scribe_Values.Look(ref greenThumbPlantSpeed, "greenThumbPlantSpeed", 1.5f);
            Scribe_Values.Look(ref greenThumbAnimalGather, "greenThumbAnimalGather", 0.5f);
            Scribe_Values.Look(ref greenThumbTameChanceFactor, "greenThumbTameChanceFactor", 2f);
            Scribe_Values.Look(ref greenThumbSpawnWeight, "greenThumbSpawnWeight", 1.0f);
            // HumanComputer (Base)
            Scribe_Values.Look(ref humanComputerLearning, "humanComputerLearning", 9f);
            Scribe_Values.Look(ref humanComputerSpawnWeight, "humanComputerSpawnWeight", 0.6f);
            // Iron Chef (Base)
            Scribe_Values.Look(ref ironChefCookSpeed, "ironChefCookSpeed", 2f);
            Scribe_Values.Look(ref ironChefFoodPoison, "ironChefFoodPoison", -0.9f);
            Scribe_Values.Look(ref ironChefSpawnWeight, "ironChefSpawnWeight", 1.0f);
            // Master Builder (Base)
            Scribe_Values.Look(ref masterBuilderConstructSpeed, "masterBuilderConstructSpeed", 2f);
            Scribe_Values.Look(ref masterBuilderConstructSuccess, "masterBuilderConstructSuccess", 0.5f);
            Scribe_Values.Look(ref masterBuilderLaborFactor, "masterBuilderLaborFactor", 0.95f);
            Scribe_Values.Look(ref masterBuilderSpawnWeight, "masterBuilderSpawnWeight", 1.0f);
            // Midas Touch (Base)
            Scribe_Values.Look(ref midasLaborSpeed, "midasLaborSpeed", 0.5f);
            Scribe_Values.Look(ref midasTouchSpawnWeight, "midasTouchSpawnWeight", 0.8f);
            // Pack Mule (Base)
            Scribe_Values.Look(ref packMuleCarryCapacity, "packMuleCarryCapacity", 100f);
            Scribe_Values.Look(ref packMuleSpawnWeight, "packMuleSpawnWeight", 1.0f);
            // Tunnel Rat (Base)
            Scribe_Values.Look(ref tunnelRatMiningSpeed, "tunnelRatMiningSpeed", 2f);
            Scribe_Values.Look(ref tunnelRatDrillingSpeed, "tunnelRatDrillingSpeed", 1f);
            Scribe_Values.Look(ref tunnelRatSpawnWeight, "tunnelRatSpawnWeight", 1.0f);
            // Insatiable Mind
            Scribe_Values.Look(ref insatiableMindSpawnWeight, "insatiableMindSpawnWeight", 0.3f);
        }

        /// <summary>
        /// Changes only the fields. The trait defs keep their current numbers until ApplySettings
        /// runs again.
        /// </summary>
        public static void ResetToDefaults()
        {
            bornSalesmanTradeImprovement = 0.30f;
            bornSalesmanNegotiation = 1.0f;
            bornSalesmanSocialImpact = 0.5f;
            bornSalesmanFightChance = 1.05f;
            bornSalesmanSpawnWeight = 1.0f;

            deadEyeShootingAccuracy = 3f;
            deadEyeAimingDelay = -0.25f;
            deadEyeHuntingStealth = 0.5f;
            deadEyeMeleeDamageFactor = 0.97f;
            deadEyeSpawnWeight = 1.0f;

            eurekaResearchSpeed = 2f;
            eurekaMoveSpeedFactor = 0.97f;
            eurekaMindSpawnWeight = 0.8f;

            fieldSurgeonTendSpeed = 1.5f;
            fieldSurgeonSurgerySuccess = 0.5f;
            fieldSurgeonTendQuality = 0.3f;
            fieldSurgeonSpawnWeight = 0.8f;

            greenThumbPlantSpeed = 1.5f;
            greenThumbAnimalGather = 0.5f;
            greenThumbTameChanceFactor = 2f;
            greenThumbSpawnWeight = 1.0f;

            humanComputerLearning = 9f;
            humanComputerSpawnWeight = 0.6f;

            ironChefCookSpeed = 2f;
            ironChefFoodPoison = -0.9f;
            ironChefSpawnWeight = 1.0f;

            masterBuilderConstructSpeed = 2f;
            masterBuilderConstructSuccess = 0.5f;
            masterBuilderLaborFactor = 0.95f;
            masterBuilderSpawnWeight = 1.0f;

            midasLaborSpeed = 0.5f;
            midasTouchSpawnWeight = 0.8f;

            packMuleCarryCapacity = 100f;
            packMuleSpawnWeight = 1.0f;

            tunnelRatMiningSpeed = 2f;
            tunnelRatDrillingSpeed = 1f;
            tunnelRatSpawnWeight = 1.0f;

            insatiableMindSpawnWeight = 0.3f;
        }
    }
}
