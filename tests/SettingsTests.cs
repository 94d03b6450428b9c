/*
 * Checks the mod's settings across their life cycle. Loading reads the settings file and registers
 * Harmony patches, start-up writes the settings into trait and stat defs, and the settings window
 * draws every trait and synergy. The window's sliders and reset button change the settings, and
 * WriteSettings saves them to the file and applies them. The Widgets stub records drawn text in
 * Widgets.Lines, takes slider values from sliderDrags by index, and reports a click on the button
 * whose label matches buttonClick.
 */
using System.IO;
using System.Linq;
using CustomTraits;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace CustomTraits.Tests
{
    public class SettingsTests : GameTest
    {
        [Fact]
        public void LoadReadsTheSettingsFileAndPatchesTheGame()
        {
            // Loaded.SpawnWeightRead was captured right after the load, before any reset to
            // defaults.
            Assert.Equal(1.7f, Loaded.SpawnWeightRead);
            foreach (var method in new[] {
                AccessTools.Method(typeof(TradeDeal), "TryExecute"),
                AccessTools.Method(typeof(Mineable), "TrySpawnYield"),
                AccessTools.Method(typeof(Trait), "TipString"),
                AccessTools.Method(typeof(SkillRecord), "Interval") })
                Assert.Contains("com.customtraits.mod", Harmony.GetPatchInfo(method).Owners);
        }

        [Fact]
        public void StartUpWritesTheSettingsIntoTheDefs()
        {
            Assert.Equal(1.7f, Loaded.CommonalityApplied);
            var salesman = (CustomTraitDef)DefDatabase<TraitDef>.GetNamed("BornSalesman");
            // The spawn weight of 1.7 goes into commonality, while baseCommonality stays at 1.
            Assert.Equal(1f, salesman.baseCommonality);
            Assert.Equal(1.05f, salesman.degreeDatas[0].socialFightChanceFactor);
            Assert.Equal(0.30f, salesman.degreeDatas[0].statOffsets.Single(m => m.stat == Stat("TradePriceImprovement")).value);
            Assert.Equal(0.97f, DefDatabase<TraitDef>.GetNamed("DeadEye").degreeDatas[0].statFactors.Single(m => m.stat == Stat("MeleeDamageFactor")).value);

            var midas = (CustomTraitDef)DefDatabase<TraitDef>.GetNamed("MidasTouch");
            Assert.Equal((TraitRarity.Uncommon, "MidasTouch_GoldenHands", 5, TraitEvolutionTrigger.Craft),
                (midas.rarity, midas.evolvesToDefName, midas.evolutionThreshold, midas.evolutionTrigger));
            // Exactly one synergy part per stat is expected, even though every test's constructor
            // applies the settings again.
            Assert.Single(Stat("ConstructionSpeed").parts.OfType<StatPart_TraitSynergy>());
            Assert.Single(Stat("ResearchSpeed").parts.OfType<StatPart_TraitSynergy>());
            // The synergy is found under EurekaMind and names its combined def.
            Assert.True(TraitSynergyCache.TryGetSynergies("EurekaMind", out var synergies));
            Assert.Equal("HumanComputer_EurekaMind", synergies.Single().defName);
        }

        [Fact]
        public void SettingsPageShowsTheTraitsAndSynergiesAndSlidersChangeTheSettings()
        {
            // The drag on slider index 3 is taken while the window draws; the test expects that
            // slider to set bornSalesmanSocialImpact.
            Widgets.sliderDrags[3] = 0.8f;
            Loaded.Mod.DoSettingsWindowContents(new Rect(0f, 0f, 900f, 700f));

            Assert.Equal("Custom Traits", Loaded.Mod.SettingsCategory());
            Assert.Equal(0.8f, CustomTraitsSettings.bornSalesmanSocialImpact);
            // Each trait gets a grey header that shows its label and rarity.
            Assert.Contains("<color=#BBBBBB>━━━  Born Salesman  ·  Common  ━━━</color>", Widgets.Lines);
            // A synergy line shows its name and then the two traits that form it.
            Assert.Contains("<color=#FFCC55>Gilded Builder</color>   —   midas touch  +  master builder", Widgets.Lines);
            Assert.Contains("<color=#888888>  +0.5 construction speed</color>", Widgets.Lines);
            Assert.Contains("<color=#888888>  ×1.5 research speed</color>", Widgets.Lines);
            Assert.Contains("[ Reset to Defaults ]", Widgets.Lines);
        }

        [Fact]
        public void DescriptionsTakeNeutralWordsAndPluralVerbs()
        {
            Loaded.Mod.DoSettingsWindowContents(new Rect(0f, 0f, 900f, 700f));

            // Descriptions use the neutral "This pawn" and "They" with plural verbs, not gendered
            // pronouns.
            Assert.Contains("<color=#888888>This pawn has a way with traders. They get the better end of every deal, and their smile wins others over.</color>", Widgets.Lines);
            Assert.Contains("<color=#888888>This pawn has a gift for living things. They raise plants fast, and animals trust them.</color>", Widgets.Lines);
            Assert.Contains("<color=#888888>This pawn is a born builder. They prefer building to any other work, and their walls rarely fail.</color>", Widgets.Lines);
        }

        [Fact]
        public void ResetToDefaultsButtonRestoresEverySetting()
        {
            CustomTraitsSettings.bornSalesmanSocialImpact = 0.8f;
            CustomTraitsSettings.deadEyeSpawnWeight = 0.2f;
            // The button is clicked by its label, and drawing the window runs the reset, which
            // restores 0.5 and 1.0.
            Widgets.buttonClick = "Reset to Defaults";
            Loaded.Mod.DoSettingsWindowContents(new Rect(0f, 0f, 900f, 700f));

            Assert.Equal(0.5f, CustomTraitsSettings.bornSalesmanSocialImpact);
            Assert.Equal(1.0f, CustomTraitsSettings.deadEyeSpawnWeight);
        }

        [Fact]
        public void WriteSettingsSavesAndAppliesAndTheNextLoadReadsThemBack()
        {
            CustomTraitsSettings.bornSalesmanSpawnWeight = 0.4f;
            CustomTraitsSettings.bornSalesmanTradeImprovement = 0.6f;
            // WriteSettings saves the file and applies the values to the defs in one call.
            Loaded.Mod.WriteSettings();
            Assert.Equal(0.4f, Commonality("BornSalesman"));
            Assert.Equal(0.6f, DefDatabase<TraitDef>.GetNamed("BornSalesman").degreeDatas[0].statOffsets.Single(m => m.stat == Stat("TradePriceImprovement")).value);

            // Resetting first shows that the values read back come from the file and not from
            // memory.
            CustomTraitsSettings.ResetToDefaults();
            Scribe.LoadFrom(Loaded.SettingsFile, new CustomTraitsSettings().ExposeData);
            Assert.Equal(0.4f, CustomTraitsSettings.bornSalesmanSpawnWeight);
            Assert.Equal(0.6f, CustomTraitsSettings.bornSalesmanTradeImprovement);
        }

        [Fact]
        public void ASettingAtItsDefaultIsNotSavedAndFallsBackToIt()
        {
            // After the constructor's reset every setting is at its default, so the spawn weight
            // is not written; this overwrites the file, but Loaded already recorded the value from
            // its load.
            Loaded.Mod.WriteSettings();
            Assert.DoesNotContain("bornSalesmanSpawnWeight", File.ReadAllText(Loaded.SettingsFile));

            CustomTraitsSettings.bornSalesmanSpawnWeight = 0.4f;
            // A value missing from the file falls back to the default of 1.0 rather than keeping
            // the 0.4 in memory.
            Scribe.LoadFrom(Loaded.SettingsFile, new CustomTraitsSettings().ExposeData);
            Assert.Equal(1.0f, CustomTraitsSettings.bornSalesmanSpawnWeight);
        }
    }
}
