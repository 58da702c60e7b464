/*
 * Walks a pawn carrying someone by the tail to a chosen cell and sets the carried pawn down there.
 * The job is aborted as soon as the actor stops carrying a tail-grabbed pawn. On arrival the drop
 * toil resolves the target cell again and places the carried pawn directly onto it. The job ends
 * Incompletable if no cell resolves or the drop fails.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace TailGrab
{
    public class JobDriver_DropTailGrabPawn : JobDriver
    {
        /// <summary>
        /// Nothing is reserved, since the target is only a cell and the carried pawn is already
        /// held.
        /// </summary>
        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            return true;
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            // This job-wide fail condition is checked throughout every toil.
            this.FailOn(() => !TailGrabUtility.TryGetTailGrabbedCarriedPawn(pawn, out _));

            yield return Toils_Goto.GotoCell(TargetIndex.A, PathEndMode.OnCell)
                .FailOn(() => !TailGrabUtility.TryGetTailGrabbedCarriedPawn(pawn, out _));

            Toil drop = ToilMaker.MakeToil("DropTailGrabPawn");
            drop.initAction = delegate
            {
                // Resolves the cell again on arrival, because the map may have changed since the
                // menu was opened.
                IntVec3 dropCell = TailGrabUtility.ResolveDropCell(pawn.Map, job.targetA.Cell);
                // Direct mode places the pawn on exactly this cell instead of searching nearby
                // ones.
                if (!dropCell.IsValid || !pawn.carryTracker.TryDropCarriedThing(
                        dropCell,
                        ThingPlaceMode.Direct,
                        out _))
                {
                    EndJobWith(JobCondition.Incompletable);
                }
            };
            // The drop finishes in the same tick it starts.
            drop.defaultCompleteMode = ToilCompleteMode.Instant;
            yield return drop;
        }
    }
}
