/*
 * Walks a pawn to a humanlike target with a usable tail and picks the target up into the actor's
 * carry tracker. Before the carry starts, the target is detached from any holder and removed from
 * the map. After the carry, the grab state and grab memories are added only if the actor really
 * holds the target. Otherwise the grab state is cleared and the job ends Incompletable. A refused
 * carry puts the target back on its cell.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace TailGrab
{
    public class JobDriver_TailGrabPawn : JobDriver
    {
        private Pawn TargetPawn => TargetThingA as Pawn;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // Reserves the target for this actor alone, so no other job can claim it during the
            // approach.
            return pawn.Reserve(TargetPawn, job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDestroyedOrNull(TargetIndex.A);
            // The job fails if the target loses its tail or stops being humanlike. It also fails
            // if another pawn carries the target; being carried by this actor is allowed.
            this.FailOn(() =>
                TargetPawn == null ||
                !TargetPawn.RaceProps.Humanlike ||
                !TailGrabUtility.HasUsableTail(TargetPawn) ||
                (TargetPawn.CarriedBy != null && TargetPawn.CarriedBy != pawn));

            // The approach fails if the target despawns or another pawn starts physically
            // interacting with it.
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.ClosestTouch)
                .FailOnDespawnedOrNull(TargetIndex.A)
                .FailOnSomeonePhysicallyInteracting(TargetIndex.A);

            Toil startCarry = ToilMaker.MakeToil("StartTailGrabCarry");
            startCarry.initAction = delegate
            {
                // Removes the target from any container holding it and despawns it from the map,
                // so it is free to move into the carry tracker.
                if (TargetPawn.holdingOwner != null)
                {
                    TargetPawn.holdingOwner.Remove(TargetPawn);
                }

                if (TargetPawn.Spawned)
                {
                    TargetPawn.DeSpawn(DestroyMode.Vanish);
                }

                // The result is logged through TailGrabUtility whether the carry succeeded or not.
                bool started = pawn.carryTracker.TryStartCarry(TargetPawn);
                TailGrabUtility.DebugLogCarryAttempt(pawn, TargetPawn, started);

                if (!started)
                {
                    // A failed carry puts the target back on its cell and ends the job as
                    // Incompletable.
                    GenSpawn.Spawn(TargetPawn, TargetPawn.Position, pawn.Map);
                    pawn.jobs.EndCurrentJob(JobCondition.Incompletable);
                }
            };
            startCarry.defaultCompleteMode = ToilCompleteMode.Instant;
            yield return startCarry;

            yield return Toils_General.Do(delegate
            {
                // Checks the carry tracker itself rather than trusting the earlier return value.
                if (pawn.IsCarryingPawn(TargetPawn))
                {
                    // Persist state only after StartCarry succeeded; fail paths must use
                    // ClearTailGrabState only to avoid ghost TailGrabbed hediffs/jobs.
                    TailGrabUtility.TryAddTailGrabState(TargetPawn);

                    // Grab memories are added after the grab state, and only on the success path.
                    TailGrabInteractions.ApplyTailGrabOutcome(pawn, TargetPawn);
                }
                else
                {
                    TailGrabUtility.ClearTailGrabState(TargetPawn);
                    pawn.jobs.EndCurrentJob(JobCondition.Incompletable);
                }
            });
        }
    }
}
