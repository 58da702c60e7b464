/*
 * Makes a pawn walk up to another pawn, pet its tail for a fixed time and then apply the petting
 * mood outcome. The target is reserved for the actor alone. The whole job fails if
 * CanPetTailDirectly stops holding at any point. The outcome is applied only after the wait
 * finishes without failing.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace TailGrab
{
    public class JobDriver_PetTail : JobDriver
    {
        /// <summary>
        /// 180 ticks is three seconds at normal game speed (60 ticks per second).
        /// </summary>
        private const int PetTailTicks = 180;

        private Pawn TargetPawn => TargetThingA as Pawn;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // Reserves the target for a single pawn, so two pawns cannot pet the same target at
            // once.
            return pawn.Reserve(TargetPawn, job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDestroyedOrNull(TargetIndex.A);
            this.FailOn(() =>
                TargetPawn == null ||
                !TailGrabUtility.CanPetTailDirectly(pawn, TargetPawn));

            yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.ClosestTouch)
                .FailOnDespawnedOrNull(TargetIndex.A);

            // The wait fails if the actor can no longer touch the target, for example if the
            // target moves away.
            Toil pet = Toils_General.Wait(PetTailTicks, TargetIndex.A)
                .FailOnCannotTouch(TargetIndex.A, PathEndMode.ClosestTouch)
                .WithProgressBarToilDelay(TargetIndex.A);
            pet.initAction = delegate
            {
                pawn.rotationTracker.FaceTarget(TargetPawn);
                TargetPawn.rotationTracker.FaceTarget(pawn);
            };
            // Both pawns turn to face each other on every tick, not only at the start.
            pet.tickAction = delegate
            {
                pawn.rotationTracker.FaceTarget(TargetPawn);
                TargetPawn.rotationTracker.FaceTarget(pawn);
            };
            yield return pet;

            // Runs only after the full wait, so an interrupted petting gives no memories.
            yield return Toils_General.Do(delegate
            {
                TailGrabInteractions.ApplyPetTailOutcome(pawn, TargetPawn);
            });
        }
    }
}
