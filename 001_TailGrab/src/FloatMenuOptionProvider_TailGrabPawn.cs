/*
 * Offers a drafted pawn a right-click option to grab the clicked pawn by the tail. The option is
 * suppressed for targets TailGrabUtility marks as friendly, and disabled with the reason for pairs
 * it rejects as grabbable.
 * Choosing it queues a TailGrabPawn job that JobDriver_TailGrabPawn runs.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace TailGrab
{
    public class FloatMenuOptionProvider_TailGrabPawn : FloatMenuOptionProvider
    {
        protected override bool Drafted => true;
        protected override bool Undrafted => false;
        protected override bool Multiselect => false;

        protected override bool RequiresManipulation => true;

        protected override FloatMenuOption GetSingleOptionFor(Pawn clickedPawn, FloatMenuContext context)
        {
            Pawn actor = context.FirstSelectedPawn;

            // Friendly targets get no grab entry here at all, not even a disabled one.
            if (TailGrabUtility.IsFriendlyTailTarget(actor, clickedPawn))
            {
                return null;
            }

            // A rejected target shows the option greyed out with CanTailGrab's reason; a null
            // action makes the entry unclickable.
            if (!TailGrabUtility.CanTailGrab(actor, clickedPawn, out string reason))
            {
                return new FloatMenuOption($"{"TailGrab_Label".Translate()}: {reason}", null);
            }

            return FloatMenuUtility.DecoratePrioritizedTask(
                new FloatMenuOption(
                    "TailGrab_Label".Translate(),
                    delegate
                    {
                        // Clears the forbidden flag on the target before the job is queued, so the
                        // order is not blocked by the target being forbidden.
                        clickedPawn.SetForbidden(false, false);
                        Job job = JobMaker.MakeJob(TailGrabDefOf.TailGrabPawn, clickedPawn);
                        // Sets a carry count of one for the single pawn being picked up.
                        job.count = 1;
                        actor.jobs.TryTakeOrderedJob(job, JobTag.NoTag);
                    },
                    MenuOptionPriority.Default),
                actor,
                clickedPawn);
        }
    }
}
