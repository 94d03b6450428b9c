/*
 * Checks what the traits do in play, each time comparing a pawn that has the trait with a plain
 * colonist. Synergy stat parts add an offset or multiply by a factor only when a pawn has both
 * traits, evolved forms included, and explain themselves. Golden hands raises low quality rolls,
 * Savant stops skill decay, and the insatiable and computer traits keep learning past the daily
 * cap.
 */
using System.Linq;
using CustomTraits;
using HarmonyLib;
using RimWorld;
using Verse;
using Xunit;

namespace CustomTraits.Tests
{
    public class TraitEffectTests : GameTest
    {
        /// <summary>
        /// Joins the explanations from every stat part that gives one with "|"; when no part
        /// applies the result is empty.
        /// </summary>
        private static string Explanation(StatDef stat, Pawn pawn)
            => string.Join("|", stat.parts.Select(p => p.ExplanationPart(StatRequest.For(pawn))).Where(e => e != null));

        /// <summary>The stat from the pawn's traits alone, without its parts.</summary>
        private static float WithoutSynergy(StatDef stat, Pawn pawn)
        {
            var parts = stat.parts;
            // The parts are removed from the shared StatDef only for this call, and finally
            // restores them even if GetStatValue throws.
            stat.parts = null;
            try { return pawn.GetStatValue(stat); }
            finally { stat.parts = parts; }
        }

        [Fact]
        public void SynergyAddsItsOffsetWithAnExplanation()
        {
            StatDef speed = Stat("ConstructionSpeed");
            Pawn both = Colonist("MidasTouch", "MasterBuilder");

            // The comparison uses 4 decimal places because the values are floats.
            Assert.Equal(WithoutSynergy(speed, both) + 0.5f, both.GetStatValue(speed), 4);
            Assert.Equal("Trait synergy (Gilded Builder): +0.5", Explanation(speed, both));
        }

        [Fact]
        public void SynergyFactorCountsEvolvedFormsAndNeedsBothTraits()
        {
            StatDef research = Stat("ResearchSpeed");
            // HumanComputer_Savant counts as HumanComputer for the synergy, and each single trait
            // alone leaves the stat and its explanation unchanged.
            Pawn evolved = Colonist("HumanComputer_Savant", "EurekaMind");
            Pawn one = Colonist("EurekaMind");
            Pawn savant = Colonist("HumanComputer_Savant");

            Assert.Equal(WithoutSynergy(research, evolved) * 1.5f, evolved.GetStatValue(research), 4);
            Assert.Equal("Trait synergy (Thinking Engine): ×1.5", Explanation(research, evolved));
            foreach (Pawn pawn in new[] { one, savant })
            {
                Assert.Equal(WithoutSynergy(research, pawn), pawn.GetStatValue(research));
                Assert.Equal("", Explanation(research, pawn));
            }
        }

        private static QualityCategory[] Rolls(Pawn pawn, int level)
        {
            // A fixed skill level and seed give both pawns the same random sequence, so any
            // difference in their 200 rolls comes from the trait.
            pawn.skills.GetSkill(SkillDefOf.Crafting).Level = level;
            Rand.Seed = 7;
            return Enumerable.Range(0, 200).Select(_ => QualityUtility.GenerateQualityCreatedByPawn(pawn, SkillDefOf.Crafting)).ToArray();
        }

        [Fact]
        public void GoldenHandsRaisesQualityBelowMasterworkHalfTheTime()
        {
            QualityCategory[] plain = Rolls(Colonist(), 0);
            QualityCategory[] golden = Rolls(Colonist("MidasTouch_GoldenHands"), 0);

            // Awful and Poor each go up one step on half of the rolls.
            Assert.InRange(golden.Average(q => (int)q) - plain.Average(q => (int)q), 0.35, 0.65);
        }

        [Fact]
        public void GoldenHandsLeavesMasterworkAndOtherPawnsAlone()
        {
            // At level 24 the rolls are expected to match exactly, so high results are left
            // unchanged, and a non-colonist with the trait at level 0 matches a plain colonist.
            Assert.Equal(Rolls(Colonist(), 24), Rolls(Colonist("MidasTouch_GoldenHands"), 24));

            var visitor = new Pawn("visitor", false);
            visitor.story.traits.GainTrait(new Trait(DefDatabase<TraitDef>.GetNamed("MidasTouch_GoldenHands")));
            Assert.Equal(Rolls(Colonist(), 0), Rolls(visitor, 0));
        }

        [Fact]
        public void SavantLosesNoLevelAndKeepsItsGains()
        {
            SkillRecord plain = Colonist().skills.GetSkill(SkillDefOf.Crafting);
            SkillRecord savant = Colonist("HumanComputer_Savant").skills.GetSkill(SkillDefOf.Crafting);
            plain.Level = savant.Level = 15;
            plain.Interval();
            savant.Interval();
            // Over one interval the plain pawn drops from 15 to 14, while the savant stays at 15.
            Assert.Equal((14, 15), (plain.Level, savant.Level));

            savant.Learn(16000f);
            savant.Interval();
            // Decay protection does not block gains: after 16000 XP the savant rises to 16.
            Assert.Equal(16, savant.Level);
        }

        [Fact]
        public void InsatiablePawnsLearnPastTheDailyCapAndTheTallyHoldsAll()
        {
            SkillRecord plain = Colonist().skills.GetSkill(SkillDefOf.Crafting);
            plain.Learn(5000f);
            plain.Learn(1000f);
            // The plain pawn takes in the same 6000 XP in total, and the test expects it to end at
            // level 2 with 2200 toward the next level.
            Assert.Equal((2, 2200f), (plain.Level, plain.xpSinceLastLevel));

            foreach (string trait in new[] { "InsatiableMind", "InsatiableMind_Enlightened", "HumanComputer", "HumanComputer_Savant" })
            {
                SkillRecord skill = Colonist(trait).skills.GetSkill(SkillDefOf.Crafting);
                skill.Learn(3000f);
                skill.Learn(2000f);
                skill.Learn(1000f);
                // Each of these traits reaches level 3 with nothing left over, and the private
                // xpSinceMidnight tally still holds the full 6000.
                Assert.Equal((3, 0f), (skill.Level, skill.xpSinceLastLevel));
                Assert.Equal(6000f, Traverse.Create(skill).Field<float>("xpSinceMidnight").Value);
            }
        }
    }
}
