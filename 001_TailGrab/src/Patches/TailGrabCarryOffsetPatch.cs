/*
 * Moves the draw position of a carried pawn that is grabbed by the tail, so it sits against the
 * carrier according to the carrier's facing, and lifts it forward on the y axis. Carried things
 * that are not grabbed pawns are drawn where the game put them.
 */
using HarmonyLib;
using UnityEngine;
using Verse;

namespace TailGrab.Patches
{
    [HarmonyPatch(typeof(PawnRenderUtility), nameof(PawnRenderUtility.CalculateCarriedDrawPos))]
    public static class TailGrabCarryOffsetPatch
    {
        [HarmonyPostfix]
        public static void Postfix(Pawn pawn, Thing carriedThing, ref Vector3 carryDrawPos)
        {
            if (!TailGrabUtility.TryGetTailGrabbedPawn(carriedThing, out var victim))
            {
                return;
            }

            // Only the Child stage gets the extra 0.03 drop in z; babies use the adult offset but
            // are tilted differently by the body-angle patch.
            var isChild = victim.DevelopmentalStage == DevelopmentalStage.Child;
            carryDrawPos += TailGrabUtility.GetTailGrabOffset(pawn.Rotation, isChild);
            carryDrawPos.y += TailGrabUtility.GetVictimVisualFrontLayerOffset();
            // The X and Z sliders move the pawn by how far each one sits from its default.
            var settings = TailGrabMod.Settings ?? TailGrabSettings.Defaults;
            carryDrawPos += new Vector3(settings.carriedOffsetX - TailGrabSettings.Defaults.carriedOffsetX, 0f, settings.carriedOffsetZ - TailGrabSettings.Defaults.carriedOffsetZ);
        }
    }
}
