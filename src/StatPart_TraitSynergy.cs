/*
 * A StatPart that applies one offset or factor from a SynergyDef while the pawn has both of its
 * traits. Either trait may also be present in the form it evolves into. The constructor resolves
 * the trait defs once. TransformValue and ExplanationPart both run the same presence checks, so
 * the inspect breakdown lists the part exactly when it changes the value.
 */
using RimWorld;
using Verse;

namespace CustomTraits
{
    // ── StatPart ─────────────────────────────────────────────────────────────
    // Fires whenever a stat is evaluated.  Checks both traits live against the
    // pawn being evaluated and applies or skips the modifier accordingly.
    // One instance is created per StatModifier entry per synergy.
    public class StatPart_TraitSynergy : StatPart
    {
        private readonly SynergyDef _synergy;
        private readonly float _value;
        /// <summary>
        /// True adds _value to the stat; false multiplies the stat by it.
        /// </summary>
        private readonly bool _isOffset;

        // Cache the DefDatabase lookup once per synergy rather than on every
        // TransformValue call, which fires for every stat evaluation on every pawn.
        // Also include the evolved traits to support seamless evolutions.
        private TraitDef _traitADef;
        private TraitDef _traitBDef;
        private TraitDef _traitAEvolvedDef;
        private TraitDef _traitBEvolvedDef;

        /// <summary>
        /// Defs are resolved when the part is built, so the DefDatabase must already hold the
        /// traits. Only one evolution step is looked up, and only for CustomTraitDef traits.
        /// </summary>
        public StatPart_TraitSynergy(SynergyDef synergy, float value, bool isOffset)
        {
            _synergy = synergy;
            _value = value;
            _isOffset = isOffset;
            _traitADef = DefDatabase<TraitDef>.GetNamedSilentFail(synergy.traitA);
            _traitBDef = DefDatabase<TraitDef>.GetNamedSilentFail(synergy.traitB);

            if (_traitADef is CustomTraitDef ctA && !string.IsNullOrEmpty(ctA.evolvesToDefName))
                _traitAEvolvedDef = DefDatabase<TraitDef>.GetNamedSilentFail(ctA.evolvesToDefName);

            if (_traitBDef is CustomTraitDef ctB && !string.IsNullOrEmpty(ctB.evolvesToDefName))
                _traitBEvolvedDef = DefDatabase<TraitDef>.GetNamedSilentFail(ctB.evolvesToDefName);
        }

        private bool PawnHasTrait(Pawn pawn, TraitDef def, TraitDef evolvedDef)
        {
            // Assumes story and traits are not null; both callers check this first.
            return pawn.story.traits.HasTrait(def) || (evolvedDef != null && pawn.story.traits.HasTrait(evolvedDef));
        }

        public override void TransformValue(StatRequest req, ref float val)
        {
            // Explicit null guard: if either trait def failed to load, skip silently.
            if (_traitADef == null || _traitBDef == null) return;

            // Stat requests for anything that is not a pawn with traits are left unchanged.
            Pawn pawn = req.Thing as Pawn;
            if (pawn?.story?.traits == null) return;
            if (!PawnHasTrait(pawn, _traitADef, _traitAEvolvedDef)) return;
            if (!PawnHasTrait(pawn, _traitBDef, _traitBEvolvedDef)) return;

            // Example: for a base of 10 and a _value of 1.5, an offset gives 11.5 and a factor
            // gives 15.
            if (_isOffset)
                val += _value;
            else
                val *= _value;
        }

        // Feeds the inspect tab breakdown when a pawn has both traits
        public override string ExplanationPart(StatRequest req)
        {
            if (_traitADef == null || _traitBDef == null) return null;
            Pawn pawn = req.Thing as Pawn;
            if (pawn?.story?.traits == null) return null;
            if (!PawnHasTrait(pawn, _traitADef, _traitAEvolvedDef)) return null;
            if (!PawnHasTrait(pawn, _traitBDef, _traitBEvolvedDef)) return null;

            string label = _synergy.synergyLabel ?? _synergy.defName;
            // Negative offsets already print their own minus, so only non-negative ones get a "+";
            // factors are shown with "×".
            string sign = _isOffset ? (_value >= 0 ? "+" : "") : "×";
            return $"Trait synergy ({label}): {sign}{_value}";
        }
    }
}
