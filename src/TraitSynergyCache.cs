/*
 * Builds two lookup tables from the loaded defs: one from each TraitDegreeData to its trait's
 * defName, and one from a trait defName to the synergies it appears in. Build must run before the
 * Try methods can find anything; until then they return false with a null result. Calling Build
 * again replaces both tables with fresh ones.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace CustomTraits
{
    // Lookup tables built once from the loaded defs: which trait owns a given
    // degree entry, and which synergies each trait takes part in.
    public static class TraitSynergyCache
    {
        /// <summary>
        /// Keys are the degree objects themselves, so a lookup must use the same instances held by
        /// the loaded TraitDefs.
        /// </summary>
        private static Dictionary<TraitDegreeData, string> _degreeToDefName;
        private static Dictionary<string, List<SynergyDef>> _defNameToSynergies;

        public static void Build()
        {
            _degreeToDefName = new Dictionary<TraitDegreeData, string>();
            _defNameToSynergies = new Dictionary<string, List<SynergyDef>>();

            foreach (TraitDef traitDef in DefDatabase<TraitDef>.AllDefs)
            {
                // Traits with no degree data add no entries.
                if (traitDef.degreeDatas == null) continue;
                foreach (TraitDegreeData degree in traitDef.degreeDatas)
                    _degreeToDefName[degree] = traitDef.defName;
            }

            foreach (SynergyDef synergy in DefDatabase<SynergyDef>.AllDefs)
            {
                AddToTraitMap(synergy.traitA, synergy);
                // A synergy is listed under both of its traits; if both names are the same, it is
                // added to that list twice.
                AddToTraitMap(synergy.traitB, synergy);
            }
        }

        private static void AddToTraitMap(string defName, SynergyDef synergy)
        {
            // Empty or null trait names are skipped, so a half-filled synergy appears only under
            // the trait it names.
            if (string.IsNullOrEmpty(defName)) return;

            if (!_defNameToSynergies.TryGetValue(defName, out List<SynergyDef> list))
            {
                list = new List<SynergyDef>();
                _defNameToSynergies[defName] = list;
            }
            list.Add(synergy);
        }

        public static bool TryGetOwnerDefName(TraitDegreeData dd, out string defName)
        {
            // A null table means Build has not run yet.
            if (_degreeToDefName == null)
            {
                defName = null;
                return false;
            }
            return _degreeToDefName.TryGetValue(dd, out defName);
        }

        public static bool TryGetSynergies(string defName, out List<SynergyDef> synergies)
        {
            if (_defNameToSynergies == null)
            {
                synergies = null;
                return false;
            }
            return _defNameToSynergies.TryGetValue(defName, out synergies);
        }
    }
}
