/*
 * Ends a tail grab when the carrier drops the grabbed pawn through either TryDropCarriedThing
 * overload of the carry tracker. Harmony applies the same postfix to both methods yielded by
 * TargetMethods. After the original call returns, the postfix reads the dropped thing from that
 * call's out parameter.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Verse;

namespace TailGrab.Patches
{
    [HarmonyPatch]
    public static class TailGrabCarryTrackerPatches
    {
        /// <summary>
        /// The two overloads differ only by the int count parameter. The out Thing parameter has to
        /// be given as a by-ref type for AccessTools.Method to match it.
        /// </summary>
        public static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(
                typeof(Pawn_CarryTracker),
                nameof(Pawn_CarryTracker.TryDropCarriedThing),
                new[]
                {
                    typeof(IntVec3),
                    typeof(ThingPlaceMode),
                    typeof(Thing).MakeByRefType(),
                    typeof(System.Action<Thing, int>)
                });

            yield return AccessTools.Method(
                typeof(Pawn_CarryTracker),
                nameof(Pawn_CarryTracker.TryDropCarriedThing),
                new[]
                {
                    typeof(IntVec3),
                    typeof(int),
                    typeof(ThingPlaceMode),
                    typeof(Thing).MakeByRefType(),
                    typeof(System.Action<Thing, int>)
                });
        }

        [HarmonyPostfix]
        public static void Postfix(bool __result, Thing resultingThing)
        {
            // Acts only on a successful drop of a pawn that still carries the grabbed hediff. The
            // release outcome is applied while the hediff is present, and only then is the hediff
            // removed.
            if (__result && TailGrabUtility.TryGetTailGrabbedPawn(resultingThing, out var pawn))
            {
                TailGrabInteractions.ApplyTailGrabReleaseOutcome(pawn);
                TailGrabUtility.ClearTailGrabState(pawn);
            }
        }
    }
}
