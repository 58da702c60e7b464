/*
 * Offers a drafted pawn that is carrying someone by the tail an option to tear that pawn's tail.
 * The option appears only when a carried pawn is found and CanRipTailWhileCarrying accepts the
 * pair. JobDriver_RipTailWhileCarrying checks the same rule again every tick.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace TailGrab
{
    public class FloatMenuOptionProvider_TailRipWhileCarrying : FloatMenuOptionProvider
    {
        protected override bool Drafted => true;
        protected override bool Undrafted => false;
        protected override bool Multiselect => false;
        protected override bool RequiresManipulation => true;

        /// <summary>
        /// Keeps the provider out of menus entirely unless the selected pawn is carrying a
        /// tail-grabbed pawn.
        /// </summary>
        protected override bool AppliesInt(FloatMenuContext context)
        {
            return TailGrabUtility.TryGetTailGrabbedCarriedPawn(
                context.FirstSelectedPawn,
                out _);
        }

        protected override FloatMenuOption GetSingleOption(FloatMenuContext context)
        {
            Pawn actor = context.FirstSelectedPawn;
            // Both checks must pass: a carried pawn must be found, and tearing must be allowed for
            // that pair.
            if (!TailGrabUtility.TryGetTailGrabbedCarriedPawn(actor, out Pawn carriedPawn) ||
                !TailGrabUtility.CanRipTailWhileCarrying(actor, carriedPawn))
            {
                return null;
            }

            // High priority puts the tear entry ahead of default-priority options in the menu.
            return FloatMenuUtility.DecoratePrioritizedTask(
                new FloatMenuOption(
                    "TailGrab_RipTail".Translate(),
                    delegate
                    {
                        Job job = JobMaker.MakeJob(TailGrabDefOf.TailGrabRipTail, carriedPawn);
                        actor.jobs.TryTakeOrderedJob(job, JobTag.NoTag);
                    },
                    MenuOptionPriority.High),
                actor,
                carriedPawn);
        }
    }
}
