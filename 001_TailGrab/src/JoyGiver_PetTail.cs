/*
 * Hands out a leisure job aimed at the nearest reachable pawn within 30 cells that passes the
 * direct-petting check and can be reserved. If no such pawn exists, no job is given.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace TailGrab
{
    public class JoyGiver_PetTail : JoyGiver
    {
        private const float SearchRadius = 30f;

        public override Job? TryGiveJob(Pawn pawn)
        {
            if (pawn?.MapHeld == null || pawn.Drafted || pawn.InMentalState || pawn.IsCarryingPawn(null))
            {
                return null;
            }

            Pawn? target = GenClosest.ClosestThingReachable(
                pawn.Position,
                pawn.Map,
                ThingRequest.ForGroup(ThingRequestGroup.Pawn),
                PathEndMode.ClosestTouch,
                TraverseParms.For(pawn),
                SearchRadius,
                thing =>
                {
                    Pawn? other = thing as Pawn;
                    // Checking the reservation here avoids starting the job on a pawn that another
                    // job already holds.
                    return other != null && TailGrabUtility.CanPetTailDirectly(pawn, other) && pawn.CanReserve(other);
                }) as Pawn;
            return target == null ? null : JobMaker.MakeJob(def.jobDef, target);
        }
    }
}
