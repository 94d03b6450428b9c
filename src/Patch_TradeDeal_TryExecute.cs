/*
 * Counts a Trade step toward trait evolution for the player's negotiator after each
 * TradeDeal.TryExecute that reports success.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace CustomTraits
{
    [HarmonyPatch(typeof(TradeDeal), "TryExecute")]
    public static class Patch_TradeDeal_TryExecute
    {
        public static void Postfix(bool __result)
        {
            if (!__result) return;

            // The negotiator is read from the static TradeSession, so it must still be set when
            // the postfix runs.
            Pawn pawn = TradeSession.playerNegotiator;
            if (pawn == null) return;

            GameComponent_TraitEvolution.Instance?.IncrementCounter(pawn, TraitEvolutionTrigger.Trade);
        }
    }
}
