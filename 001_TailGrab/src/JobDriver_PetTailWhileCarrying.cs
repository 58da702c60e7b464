/*
 * Lets a pawn pet the tail of the pawn it is carrying for a fixed time, then applies the petting
 * mood outcome. The job needs no movement or reservation. It fails at once if the target stops
 * being tail-grabbed or stops being the actor's carried thing.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace TailGrab
{
    public class JobDriver_PetTailWhileCarrying : JobDriver
    {
        private const int PetTailTicks = 180;

        private Pawn TargetPawn => TargetThingA as Pawn;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // No reservation is needed, because the target is already held in the actor's carry
            // tracker.
            return true;
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOn(() =>
                TargetPawn == null ||
                !TailGrabUtility.IsTailGrabbed(TargetPawn) ||
                pawn.carryTracker?.CarriedThing != TargetPawn);

            // Waits with no target index, so the actor does not move; the progress bar is given
            // its total tick count explicitly.
            Toil pet = Toils_General.Wait(PetTailTicks)
                .WithProgressBarToilDelay(TargetIndex.None, PetTailTicks);
            pet.initAction = delegate
            {
                if (TargetPawn != null)
                {
                    pawn.rotationTracker.FaceTarget(TargetPawn);
                }
            };
            pet.tickAction = delegate
            {
                if (TargetPawn != null)
                {
                    pawn.rotationTracker.FaceTarget(TargetPawn);
                }
            };
            yield return pet;

            // The outcome runs only after all 180 ticks pass while the fail conditions hold.
            yield return Toils_General.Do(delegate
            {
                if (TargetPawn != null)
                {
                    TailGrabInteractions.ApplyPetTailOutcome(pawn, TargetPawn);
                }
            });
        }
    }
}
