/*
 * Has a pawn tear the tail of the pawn it is carrying. A timed wait runs first, then
 * ApplyRipTailOutcome picks the injury and adds memories. No movement or reservation is involved.
 * CanRipTailWhileCarrying is checked every tick, so an interrupted tear causes no injury.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace TailGrab
{
    public class JobDriver_RipTailWhileCarrying : JobDriver
    {
        private const int RipTailTicks = 180;

        private Pawn TargetPawn => TargetThingA as Pawn;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            return true;
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            // Uses the same rule as the menu provider, so the job stops once tearing is no longer
            // allowed.
            this.FailOn(() =>
                TargetPawn == null ||
                !TailGrabUtility.CanRipTailWhileCarrying(pawn, TargetPawn));

            // Stationary wait of 180 ticks (three seconds at normal speed) with a progress bar.
            Toil rip = Toils_General.Wait(RipTailTicks)
                .WithProgressBarToilDelay(TargetIndex.None, RipTailTicks);
            rip.initAction = delegate
            {
                if (TargetPawn != null)
                {
                    pawn.rotationTracker.FaceTarget(TargetPawn);
                }
            };
            rip.tickAction = delegate
            {
                if (TargetPawn != null)
                {
                    pawn.rotationTracker.FaceTarget(TargetPawn);
                }
            };
            yield return rip;

            // Injury and memories are applied only once the wait has fully elapsed.
            yield return Toils_General.Do(delegate
            {
                if (TargetPawn != null)
                {
                    TailGrabInteractions.ApplyRipTailOutcome(pawn, TargetPawn);
                }
            });
        }
    }
}
