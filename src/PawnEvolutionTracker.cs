/*
 * Counts, per pawn and per evolution trigger, how often a tracked event has happened, and swaps a
 * custom trait for its stronger form once that count reaches the trait's threshold. Callers report
 * events through IncrementCounter, which records them only for pawns holding a matching evolvable
 * trait and then calls TryEvolve. LoadedGame re-checks every pawn on the maps and in the world.
 * Counts live in a nested dictionary during play, are flattened into PawnEvolutionCounter records
 * for saving, and are rebuilt after loading.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace CustomTraits
{
    /// <summary>
    /// One saved count. Scribe_Collections in Deep mode builds each entry through the parameterless
    /// constructor and then fills it in ExposeData.
    /// </summary>
    public class PawnEvolutionCounter : IExposable
    {
        public int pawnId;
        public string trigger;  // TraitEvolutionTrigger.ToString()
        public int count;

        public PawnEvolutionCounter() { }
        public PawnEvolutionCounter(int id, string t, int c)
        {
            pawnId = id; trigger = t; count = c;
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref pawnId, "pawnId");
            Scribe_Values.Look(ref trigger, "trigger");
            Scribe_Values.Look(ref count, "count");
        }
    }

    public class GameComponent_TraitEvolution : GameComponent
    {
        /// <summary>
        /// Reassigned by the constructor, LoadedGame, StartedNewGame and after loading, so it
        /// refers to the component of the current game.
        /// </summary>
        public static GameComponent_TraitEvolution Instance;

        // Primary tracking: Dictionary<pawnId, Dictionary<triggerName, count>>
        private Dictionary<int, Dictionary<string, int>> _counters
            = new Dictionary<int, Dictionary<string, int>>();

        // Flattened form used for serialization
        private List<PawnEvolutionCounter> _counterData
            = new List<PawnEvolutionCounter>();

        public GameComponent_TraitEvolution(Game game) { Instance = this; }

        public override void LoadedGame()
        {
            base.LoadedGame();
            Instance = this;
            CheckAllPawnsForEvolution();
        }

        public override void StartedNewGame()
        {
            base.StartedNewGame();
            Instance = this;
        }

        public void IncrementCounter(Pawn pawn, TraitEvolutionTrigger trigger)
        {
            if (pawn?.story?.traits == null) return;

            // Quick check: does this pawn even have any custom trait with an evolution trigger?
            bool hasEvolvableTrait = false;
            // Nothing is stored unless one of the pawn's traits uses this trigger with a positive
            // threshold and a target name, so the dictionary only holds pawns that can evolve.
            foreach (var trait in pawn.story.traits.allTraits)
            {
                if (trait.def is CustomTraitDef ctd
                    && ctd.evolutionTrigger == trigger
                    && ctd.evolutionThreshold > 0
                    && !string.IsNullOrEmpty(ctd.evolvesToDefName))
                {
                    hasEvolvableTrait = true;
                    break;
                }
            }
            if (!hasEvolvableTrait) return;

            // thingIDNumber is the outer key and the trigger name the inner key, so two traits on
            // one pawn with the same trigger share a single count.
            int id = pawn.thingIDNumber;
            if (!_counters.TryGetValue(id, out var pawnCounters))
            {
                pawnCounters = new Dictionary<string, int>();
                _counters[id] = pawnCounters;
            }
            string key = trigger.ToString();
            pawnCounters.TryGetValue(key, out int current);
            // A missing key reads as 0, so the first event stores 1. With a threshold of 3, the
            // third call stores 3 and TryEvolve then replaces the trait.
            pawnCounters[key] = current + 1;

            TryEvolve(pawn);
        }

        public void TryEvolve(Pawn pawn)
        {
            if (pawn?.story?.traits == null) return;

            // Iterates over a copy because EvolveTraitOn removes and adds traits on the live list.
            // Returning after one swap means at most one trait changes per call.
            foreach (var oldTrait in pawn.story.traits.allTraits.ToList())
            {
                if (!(oldTrait.def is CustomTraitDef ctd)) continue;
                if (ctd.evolutionThreshold <= 0 || string.IsNullOrEmpty(ctd.evolvesToDefName)) continue;

                string triggerKey = ctd.evolutionTrigger.ToString();
                int count = GetCount(pawn.thingIDNumber, triggerKey);

                // Counts are not reset after an evolution, so a target trait with the same trigger
                // and a threshold at or below the current count evolves at the next check.
                if (count >= ctd.evolutionThreshold)
                {
                    EvolveTraitOn(pawn, oldTrait, ctd);
                    return; // Only evolve one trait per check
                }
            }
        }

        private void EvolveTraitOn(Pawn pawn, Trait oldTrait, CustomTraitDef ctd)
        {
            TraitDef newDef = DefDatabase<TraitDef>.GetNamedSilentFail(ctd.evolvesToDefName);
            // The old trait is kept and the count stays, so this warning repeats at every later
            // check for the pawn.
            if (newDef == null)
            {
                Log.Warning($"[CustomTraits] Evolution target def '{ctd.evolvesToDefName}' not found.");
                return;
            }

            pawn.story.traits.RemoveTrait(oldTrait);
            // The replacement trait is created at degree 0.
            pawn.story.traits.GainTrait(new Trait(newDef, 0, true));

            Find.LetterStack.ReceiveLetter(
                "Trait Evolved",
                $"{pawn.LabelShort}'s {oldTrait.LabelCap} has grown into " +
                $"{new Trait(newDef).LabelCap} through years of experience. " +
                $"{pawn.LabelShort} has mastered this calling.",
                LetterDefOf.PositiveEvent,
                pawn);
        }

        public int GetCount(int pawnId, string key)
        {
            if (_counters.TryGetValue(pawnId, out var counters))
            {
                counters.TryGetValue(key, out int count);
                return count;
            }
            return 0;
        }

        private void CheckAllPawnsForEvolution()
        {
            if (Find.Maps == null) return;
            foreach (var map in Find.Maps)
                foreach (var pawn in map.mapPawns.AllPawns)
                    TryEvolve(pawn);
            // World pawns are checked too, so pawns that are on no map also evolve when the game
            // loads.
            if (Find.World != null)
                foreach (var p in Find.WorldPawns.AllPawnsAlive)
                    TryEvolve(p);
        }

        public override void ExposeData()
        {
            base.ExposeData();

            // ── SAVE: flatten Dictionary into List ──
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                // One record is made for each pawn and trigger pair.
                _counterData = _counters
                    .SelectMany(kvp => kvp.Value.Select(kv =>
                        new PawnEvolutionCounter(kvp.Key, kv.Key, kv.Value)))
                    .ToList();
            }

            Scribe_Collections.Look(ref _counterData, "counters", LookMode.Deep);

            // ── LOAD: rebuild Dictionary from List ──
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                _counters = new Dictionary<int, Dictionary<string, int>>();
                if (_counterData != null)
                {
                    foreach (var pc in _counterData)
                    {
                        if (!_counters.TryGetValue(pc.pawnId, out var inner))
                        {
                            inner = new Dictionary<string, int>();
                            _counters[pc.pawnId] = inner;
                        }
                        // If two records share a pawn and trigger, the later one wins.
                        inner[pc.trigger] = pc.count;
                    }
                }
                if (_counterData == null)
                    _counterData = new List<PawnEvolutionCounter>();
                Instance = this;
            }
        }
    }
}
