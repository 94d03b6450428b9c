/*
 * Checks that events done by a colonist raise the per-pawn counter for the trigger their trait
 * names, and that a trait evolves once its counter reaches its threshold. Each test builds a
 * colonist through GameTest.Colonist, fires the game methods that stand for work, trades, kills
 * and research, and then reads the counters through Count, which looks them up in
 * GameComponent_TraitEvolution.Instance by thing ID and trigger name. The "Test_" traits
 * registered by Loaded all need 100 events, so counting tests never evolve them. HumanComputer and
 * InsatiableMind evolve after three research projects.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CustomTraits;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace CustomTraits.Tests
{
    public class EvolutionTests : GameTest
    {
        /// <summary>
        /// Builds a mineable whose def says whether it is a resource rock; the tests expect mining
        /// to count only for a resource rock.
        /// </summary>
        private static Mineable Rock(bool resource) => new Mineable
        {
            def = new ThingDef { building = new BuildingProperties { isResourceRock = resource, mineableThing = new ThingDef() } },
        };

        /// <summary>
        /// A null job is allowed here; the tests expect that drop not to count, and the same for a
        /// blank JobDef.
        /// </summary>
        private static void Haul(Pawn pawn, JobDef job)
        {
            pawn.CurJob = job == null ? null : new Job(job);
            // A stack of three is carried and only one item is dropped; the tests expect one count
            // per drop, not one per item.
            pawn.carryTracker.CarriedThing = new Thing { stackCount = 3 };
            pawn.carryTracker.TryDropCarriedThing(default, 1, ThingPlaceMode.Near, out _);
        }

        [Fact]
        public void EachTriggerCountsForAColonist()
        {
            // One pawn holds a test trait for every trigger, so every event below is credited to
            // the same counters.
            Pawn pawn = Colonist(Loaded.Triggers.Select(t => "Test_" + t).ToArray());

            // The negotiator is the pawn that gets credit for the trade; 100 silver covers the
            // price of 50, so the deal goes through.
            TradeSession.playerNegotiator = pawn;
            new TradeDeal { colonySilver = 100, price = 50 }.TryExecute(out _);
            // Pawns built with false as the second argument are the ones the tests treat as
            // non-colonists; here the colonist is the attacker.
            new Pawn("raider", false).Kill(new DamageInfo(pawn));
            // The colonist is passed as the surgeon, the third argument.
            new Recipe_RemoveBodyPart().ApplyOnPawn(new Pawn("patient"), null, pawn, new List<Thing>(), null);
            new Plant().PlantCollected(pawn);
            new Frame().CompleteConstruction(pawn);
            Rock(true).TrySpawnYield(map, false, pawn);
            new ResearchManager().FinishProject(new ResearchProjectDef(), false, pawn);
            Bill(pawn, SkillDefOf.Cooking, food: true);
            Bill(pawn, SkillDefOf.Crafting, food: false);
            Haul(pawn, JobDefOf.HaulToCell);

            // Requiring exactly one per trigger catches both double counting and an event that is
            // credited to the wrong trigger.
            foreach (TraitEvolutionTrigger trigger in Loaded.Triggers)
                Assert.True(Count(pawn, trigger) == 1, trigger + " counted " + Count(pawn, trigger));
        }

        [Fact]
        public void TradesAndKillsCountOnlyWhenTheyHappenByAColonist()
        {
            Pawn pawn = Colonist("Test_Trade", "Test_Kill");
            TradeSession.playerNegotiator = pawn;
            // 10 silver cannot cover a price of 50, and the test expects a trade that fails to
            // count for nothing.
            new TradeDeal { colonySilver = 10, price = 50 }.TryExecute(out _);
            // None of these kills count: one has no damage info, one is by a non-colonist, and one
            // is of a pawn that is neither humanlike nor an animal.
            new Pawn("raider", false).Kill(null);
            new Pawn("raider", false).Kill(new DamageInfo(new Pawn("guest", false)));
            var mech = new Pawn("mech", false);
            mech.RaceProps.Humanlike = false;
            mech.Kill(new DamageInfo(pawn));
            Assert.Equal(0, Count(pawn, TraitEvolutionTrigger.Trade));
            Assert.Equal(0, Count(pawn, TraitEvolutionTrigger.Kill));

            var boar = new Pawn("boar", false);
            boar.RaceProps.Humanlike = false;
            boar.RaceProps.Animal = true;
            // An animal killed by the colonist counts even though it is not humanlike.
            boar.Kill(new DamageInfo(pawn));
            Assert.Equal(1, Count(pawn, TraitEvolutionTrigger.Kill));
        }

        [Fact]
        public void WorkCountsOnlyForItsOwnKind()
        {
            Pawn pawn = Colonist("Test_Cook", "Test_Craft", "Test_Mining", "Test_Haul");
            // Cooking counts only for a food product that is not a drug, and crafting only for a
            // product that is not food.
            Bill(pawn, SkillDefOf.Cooking, food: true, drug: true);
            Bill(pawn, SkillDefOf.Cooking, food: false);
            Bill(pawn, SkillDefOf.Crafting, food: true);
            Rock(false).TrySpawnYield(map, false, pawn);
            Haul(pawn, null);
            Haul(pawn, new JobDef());
            Assert.Equal(0, Count(pawn, TraitEvolutionTrigger.Cook));
            Assert.Equal(0, Count(pawn, TraitEvolutionTrigger.Craft));
            Assert.Equal(0, Count(pawn, TraitEvolutionTrigger.Mining));
            Assert.Equal(0, Count(pawn, TraitEvolutionTrigger.Haul));

            // Crafting credit follows the product, so an artistic bill with a product that is not
            // food counts as Craft, and HaulToContainer counts as well as HaulToCell.
            Bill(pawn, SkillDefOf.Artistic, food: false);
            Haul(pawn, JobDefOf.HaulToContainer);
            Assert.Equal(1, Count(pawn, TraitEvolutionTrigger.Craft));
            Assert.Equal(1, Count(pawn, TraitEvolutionTrigger.Haul));
        }

        [Fact]
        public void NonColonistsAndPawnsWithoutTheTraitAreNotCounted()
        {
            // The visitor holds the Harvest trait but is not a colonist, and the other pawn is a
            // colonist without it, so neither is counted.
            var visitor = new Pawn("visitor", false);
            visitor.story.traits.GainTrait(new Trait(DefDatabase<TraitDef>.GetNamed("Test_Harvest")));
            new Plant().PlantCollected(visitor);
            Pawn other = Colonist("Test_Construct");
            new Plant().PlantCollected(other);
            Assert.Equal(0, Count(visitor, TraitEvolutionTrigger.Harvest));
            Assert.Equal(0, Count(other, TraitEvolutionTrigger.Harvest));
        }

        [Fact]
        public void TraitEvolvesAtItsThresholdWithALetter()
        {
            Pawn pawn = Colonist("HumanComputer");
            var research = new ResearchManager();
            // HumanComputer needs three research projects, so after two the trait is unchanged.
            research.FinishProject(new ResearchProjectDef(), false, pawn);
            research.FinishProject(new ResearchProjectDef(), false, pawn);
            Assert.Equal("HumanComputer", pawn.story.traits.allTraits.Single().def.defName);

            research.FinishProject(new ResearchProjectDef(), false, pawn);
            Trait evolved = pawn.story.traits.allTraits.Single();
            // The evolved trait replaces the old one at degree 0, and a single letter labelled
            // "Trait Evolved" is sent.
            Assert.Equal(("HumanComputer_Savant", 0), (evolved.def.defName, evolved.degree));
            Assert.Equal("Trait Evolved", Find.LetterStack.letters.Single().label);
        }

        [Fact]
        public void AMissingTargetLogsAWarningAndTheTraitStays()
        {
            // Test_Lost needs one harvest and targets a def that does not exist, so the first
            // harvest reaches the threshold and finds no target.
            Pawn pawn = Colonist("Test_Lost");
            new Plant().PlantCollected(pawn);
            Assert.Equal("Test_Lost", pawn.story.traits.allTraits.Single().def.defName);
            Assert.Contains("Warning: [CustomTraits] Evolution target def 'NoSuchTrait' not found.", Log.Lines);
            Assert.Empty(Find.LetterStack.letters);
        }

        /// <summary>
        /// Counters are written into the save, and loading checks them for pawns on the map and for
        /// world pawns alike.
        /// </summary>
        [Fact]
        public void CountersAreSavedAndALoadedGameEvolvesMapAndWorldPawns()
        {
            Pawn onMap = Colonist("Test_Research");
            Pawn inWorld = Colonist("Test_Research");
            // This pawn moves from the map's pawn list to the world pawns, so the load has to find
            // it there.
            map.mapPawns.AllPawns.Remove(inWorld);
            game.World.worldPawns.pawns.Add(inWorld);
            var research = new ResearchManager();
            foreach (Pawn pawn in new[] { onMap, inWorld })
                for (int i = 0; i < 3; i++) research.FinishProject(new ResearchProjectDef(), false, pawn);
            string path = Path.Combine(ModLoader.ConfigFolder, "save.xml");
            game.Save(path);

            // Both now hold a trait that evolves at three research projects.
            onMap.story.traits.allTraits[0] = new Trait(DefDatabase<TraitDef>.GetNamed("HumanComputer")) { pawn = onMap };
            inWorld.story.traits.allTraits[0] = new Trait(DefDatabase<TraitDef>.GetNamed("InsatiableMind")) { pawn = inWorld };
            // The load restores the count of 3, which meets the threshold of the swapped-in
            // traits, so both pawns evolve during the load.
            Game.Load(path);

            Assert.Equal(3, Count(onMap, TraitEvolutionTrigger.Research));
            Assert.Equal("HumanComputer_Savant", onMap.story.traits.allTraits.Single().def.defName);
            Assert.Equal("InsatiableMind_Enlightened", inWorld.story.traits.allTraits.Single().def.defName);
        }

        [Fact]
        public void TooltipShowsSynergiesAndEvolutionProgress()
        {
            Pawn pawn = Colonist("MidasTouch");
            // Setting a female pawn makes the tooltip use "She" and "her".
            pawn.gender = Gender.Female;
            Bill(pawn, SkillDefOf.Crafting, food: false);
            Bill(pawn, SkillDefOf.Crafting, food: false);

            // The tooltip lists the synergy partner and shows progress as the count over the
            // threshold: two crafts against MidasTouch's five.
            Assert.Equal("Tester works with a golden touch. She crafts with care, and each piece brings her closer to mastery."
                + "\n<color=#aaddff>Synergy with master builder: Gilded Builder</color>"
                + "\n<color=#ffdd88>Evolves into golden hands (2 / 5) items crafted.</color>",
                pawn.story.traits.allTraits[0].TipString(pawn));
        }
    }
}
