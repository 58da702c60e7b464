/*
 * Adds the "pet tail" right-click option in two forms, for drafted and undrafted pawns alike.
 * GetSingleOption covers a pawn that is already carrying someone by the tail. It offers petting
 * that carried pawn wherever the player clicks, and the pet job it queues needs no walking.
 * GetSingleOptionFor covers a clicked pawn that can be petted directly. Its job makes the actor
 * walk over first. Both forms fall back to null when their check fails, so neither needs an
 * AppliesInt override.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace TailGrab
{
    public class FloatMenuOptionProvider_TailInteraction : FloatMenuOptionProvider
    {
        protected override bool Drafted => true;
        protected override bool Undrafted => true;
        protected override bool Multiselect => false;
        protected override bool RequiresManipulation => true;

        protected override FloatMenuOption GetSingleOption(FloatMenuContext context)
        {
            Pawn actor = context.FirstSelectedPawn;
            // Returns null when nothing tail-grabbed is being carried; the carried pawn found here
            // becomes the job target.
            if (!TailGrabUtility.TryGetTailGrabbedCarriedPawn(actor, out Pawn carriedPawn))
            {
                return null;
            }

            return FloatMenuUtility.DecoratePrioritizedTask(
                new FloatMenuOption(
                    "TailGrab_PetTail".Translate(),
                    delegate
                    {
                        // Uses the while-carrying driver, which keeps the carried pawn and skips
                        // any walk to it.
                        Job job = JobMaker.MakeJob(
                            TailGrabDefOf.TailGrabPetWhileCarryingTail,
                            carriedPawn);
                        actor.jobs.TryTakeOrderedJob(job, JobTag.NoTag);
                    },
                    MenuOptionPriority.Default),
                actor,
                carriedPawn);
        }

        protected override FloatMenuOption GetSingleOptionFor(Pawn clickedPawn, FloatMenuContext context)
        {
            Pawn actor = context.FirstSelectedPawn;
            // CanPetTailDirectly is also re-checked each tick by JobDriver_PetTail, so the menu
            // check and the job check stay in step.
            if (!TailGrabUtility.CanPetTailDirectly(actor, clickedPawn))
            {
                return null;
            }

            return FloatMenuUtility.DecoratePrioritizedTask(
                new FloatMenuOption(
                    "TailGrab_PetTail".Translate(),
                    delegate
                    {
                        Job job = JobMaker.MakeJob(TailGrabDefOf.TailGrabPetTail, clickedPawn);
                        actor.jobs.TryTakeOrderedJob(job, JobTag.NoTag);
                    },
                    MenuOptionPriority.Default),
                actor,
                clickedPawn);
        }
    }
}
