/*
 * Tilts a pawn that is grabbed by the tail while it sits in a carry tracker, by changing the body
 * angle the renderer computes. Pawns that are not carried or not grabbed keep the original angle.
 */
using HarmonyLib;
using Verse;

namespace TailGrab.Patches
{
    [HarmonyPatch(typeof(PawnRenderer), "BodyAngle")]
    public static class TailGrabBodyAnglePatch
    {
        /// <summary>
        /// Reads the renderer's private pawn field to learn whose body angle is being computed.
        /// </summary>
        private static readonly AccessTools.FieldRef<PawnRenderer, Pawn> PawnRef =
            AccessTools.FieldRefAccess<PawnRenderer, Pawn>("pawn");

        [HarmonyPostfix]
        public static void Postfix(PawnRenderer __instance, PawnRenderFlags flags, ref float __result)
        {
            var victim = PawnRef(__instance);
            // Pattern match fails for a null pawn or any holder other than a carry tracker,
            // leaving the result unchanged.
            if (victim?.ParentHolder is not Pawn_CarryTracker carryTracker || !TailGrabUtility.IsTailGrabbed(victim))
            {
                return;
            }

            var carrier = carryTracker.pawn;
            var carrierAngle = carrier.Drawer.renderer.BodyAngle(flags);
            // Adds the roll and subtracts the carrier's own body angle. Example: the carrier at 0
            // degrees carrying an adult gives +180, and a carrier at 10 degrees carrying a baby
            // gives +35.
            __result += TailGrabUtility.GetVictimVisualRoll(victim) - carrierAngle;
            // The angle slider turns the pawn by how far it sits from its default.
            __result += (TailGrabMod.Settings ?? TailGrabSettings.Defaults).carriedAngleOffset - TailGrabSettings.Defaults.carriedAngleOffset;
        }
    }
}
