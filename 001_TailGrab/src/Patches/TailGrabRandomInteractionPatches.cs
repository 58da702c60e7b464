/*
 * Runs after the game's random interaction attempt and, only when that attempt failed, tries tail
 * petting instead. It gathers spawned pawns on the same map that pass every eligibility check with
 * positive weight, then picks one by weight. Success is reported through the patched result. The
 * candidate list is a shared static buffer that is emptied after each use.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using Verse;

namespace TailGrab.Patches
{
    [HarmonyPatch(typeof(Pawn_InteractionsTracker), nameof(Pawn_InteractionsTracker.TryInteractRandomly))]
    public static class TailGrabRandomInteractionPatches
    {
        /// <summary>
        /// Accessor for the tracker's private pawn field, built once.
        /// </summary>
        private static readonly AccessTools.FieldRef<Pawn_InteractionsTracker, Pawn> PawnRef =
            AccessTools.FieldRefAccess<Pawn_InteractionsTracker, Pawn>("pawn");

        private static readonly List<Pawn> Candidates = new List<Pawn>();

        [HarmonyPostfix]
        public static void Postfix(Pawn_InteractionsTracker __instance, ref bool __result)
        {
            // Nothing is done if an interaction already happened or the def is not loaded.
            if (__result || TailGrabDefOf.PetTail == null)
            {
                return;
            }

            Pawn pawn = PawnRef(__instance);
            if (pawn?.Map == null || !SocialInteractionUtility.CanInitiateRandomInteraction(pawn))
            {
                return;
            }

            try
            {
                foreach (Pawn target in pawn.Map.mapPawns.AllPawnsSpawned)
                {
                    // Pawns sharing the initiator's faction are skipped, and that includes pawns
                    // where both have no faction.
                    if (target == pawn || target.Faction == pawn.Faction ||
                        !SocialInteractionUtility.CanReceiveRandomInteraction(target) ||
                        !TailGrabUtility.CanPetTailSocially(pawn, target) ||
                        !__instance.CanInteractNowWith(target, TailGrabDefOf.PetTail) ||
                        TailGrabDefOf.PetTail.Worker.RandomSelectionWeight(pawn, target) <= 0f)
                    {
                        continue;
                    }

                    Candidates.Add(target);
                }

                if (Candidates.TryRandomElementByWeight(target =>
                        TailGrabDefOf.PetTail.Worker.RandomSelectionWeight(pawn, target), out Pawn? selected))
                {
                    __result = __instance.TryInteractWith(selected, TailGrabDefOf.PetTail);
                }
            }
            finally
            {
                // Clearing in finally keeps stale pawns out of the next call even if a check
                // throws.
                Candidates.Clear();
            }
        }
    }
}
