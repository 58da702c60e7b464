/*
 * Adds a drafted-only right-click option to set down the pawn carried by the tail at the clicked
 * spot. AppliesInt decides whether the provider runs at all. GetSingleOption turns the click into
 * a drop cell and checks that the actor can reach it. It then queues the drop job, whose driver
 * resolves the cell again when the actor arrives.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace TailGrab
{
    public class FloatMenuOptionProvider_TailDropCell : FloatMenuOptionProvider
    {
        protected override bool Drafted => true;
        protected override bool Undrafted => false;
        protected override bool Multiselect => false;
        protected override bool RequiresManipulation => true;

        /// <summary>
        /// Gates the whole provider: no drop option appears unless the selected pawn yields a
        /// tail-grabbed carried pawn from this lookup.
        /// </summary>
        protected override bool AppliesInt(FloatMenuContext context)
        {
            return TailGrabUtility.TryGetTailGrabbedCarriedPawn(context.FirstSelectedPawn, out _);
        }

        protected override FloatMenuOption GetSingleOption(FloatMenuContext context)
        {
            Pawn actor = context.FirstSelectedPawn;
            if (!TailGrabUtility.TryGetTailGrabbedCarriedPawn(actor, out _))
            {
                return null;
            }

            // The resolved cell, not the raw click, is what gets checked for reach and stored as
            // the job target.
            IntVec3 dropCell = TailGrabUtility.ResolveDropCell(context.map, context.ClickedCell);
            // Shows the option greyed out with a no-path suffix when no valid cell resolves or the
            // actor cannot walk onto it. A null action makes the entry unclickable.
            if (!dropCell.IsValid || !actor.CanReach(dropCell, PathEndMode.OnCell, Danger.Deadly))
            {
                return new FloatMenuOption(
                    $"{"TailGrab_DropHere".Translate()}: {"NoPath".Translate().CapitalizeFirst()}",
                    null);
            }

            return FloatMenuUtility.DecoratePrioritizedTask(
                new FloatMenuOption(
                    "TailGrab_DropHere".Translate(),
                    delegate
                    {
                        // The job carries only the cell; JobDriver_DropTailGrabPawn reads it back
                        // as targetA.
                        Job job = JobMaker.MakeJob(TailGrabDefOf.TailDropCarriedPawn, dropCell);
                        actor.jobs.TryTakeOrderedJob(job, JobTag.NoTag);
                    },
                    MenuOptionPriority.High),
                actor,
                dropCell);
        }
    }
}
