/*
 * Applies the effects of each tail action to the pawns involved. A grab removes any release
 * memories and adds a social memory. Release and petting add mood thoughts chosen per target by
 * TailGrabUtility. A tear rolls once to pick removal, a cut or a blunt hit on the tail, then adds
 * memories to both pawns. Every memory step is skipped for a pawn whose mood need is null.
 */
using RimWorld;
using Verse;

namespace TailGrab
{
    public static class TailGrabInteractions
    {
        /// <summary>
        /// Probability of a cut, measured on the band just above the missing-part band.
        /// </summary>
        private const float TailRipCutChance = 0.80f;

        /// <summary>
        /// Probability that the tail is removed outright; the remaining 5% of rolls give a blunt
        /// hit.
        /// </summary>
        private const float TailRipMissingChance = 0.15f;

        public static void ApplyTailGrabOutcome(Pawn actor, Pawn target)
        {
            // Removes release memories first, so a pawn grabbed again does not keep the mood of
            // its last release.
            RemoveTailGrabReleaseMemories(target);

            if (target?.needs?.mood != null)
            {
                // The actor is passed as the other pawn, which ties the memory to the grabber.
                target.needs.mood.thoughts.memories.TryGainMemory(
                    TailGrabDefOf.TailGrabSocialMemory,
                    actor);
            }
        }

        public static void ApplyTailGrabReleaseOutcome(Pawn target)
        {
            if (target?.needs?.mood != null)
            {
                // The thought def is chosen per target by GetTailGrabReleaseMoodThought, and no
                // other pawn is attached to it.
                target.needs.mood.thoughts.memories.TryGainMemory(
                    TailGrabUtility.GetTailGrabReleaseMoodThought(target));
            }
        }

        public static void ApplyPetTailOutcome(Pawn actor, Pawn target)
        {
            if (actor?.needs?.mood != null)
            {
                actor.needs.mood.thoughts.memories.TryGainMemory(
                    TailGrabDefOf.TailGrabPetMoodActor,
                    target);
            }

            if (target?.needs?.mood != null)
            {
                // The victim's thought is chosen per target, while the actor always gets
                // TailGrabPetMoodActor.
                target.needs.mood.thoughts.memories.TryGainMemory(
                    TailGrabUtility.GetPetTailVictimMoodThought(target),
                    actor);
            }
        }

        public static void ApplyRipTailOutcome(Pawn actor, Pawn target)
        {
            // A null target or a pawn with no intact tail returns here, with no injury and no
            // memories.
            BodyPartRecord tail = TailGrabRuntimeQueries.TryGetUsableTailPart(target);
            if (tail == null)
            {
                return;
            }

            // One roll in [0,1) picks the outcome. Below 0.15 the tail is removed; from 0.15 to
            // below 0.95 it takes a cut; from 0.95 up it takes a blunt hit. For example, 0.42
            // gives a cut and 0.97 gives a blunt hit.
            float roll = Rand.Value;
            if (roll < TailRipMissingChance)
            {
                target.health.AddHediff(
                    HediffDefOf.MissingBodyPart,
                    tail);
            }
            else if (roll < TailRipMissingChance + TailRipCutChance)
            {
                // Cut for 8 damage with no armor penetration and an angle of -1, caused by the
                // actor and aimed at the tail part.
                target.TakeDamage(new DamageInfo(
                    DamageDefOf.Cut,
                    8f,
                    0f,
                    -1f,
                    actor,
                    tail));
            }
            else
            {
                // Blunt for 6 damage at the tail with the same remaining parameters.
                target.TakeDamage(new DamageInfo(
                    DamageDefOf.Blunt,
                    6f,
                    0f,
                    -1f,
                    actor,
                    tail));
            }

            // Memories are added after the injury, whichever branch was taken.
            if (actor?.needs?.mood != null)
            {
                actor.needs.mood.thoughts.memories.TryGainMemory(
                    TailGrabDefOf.TailGrabRipMoodActor,
                    target);
            }

            if (target?.needs?.mood != null)
            {
                target.needs.mood.thoughts.memories.TryGainMemory(
                    TailGrabDefOf.TailGrabRipMoodVictim,
                    actor);
            }
        }

        /// <summary>
        /// Clears both adult and young release memories, since the caller does not know which one
        /// the pawn has.
        /// </summary>
        private static void RemoveTailGrabReleaseMemories(Pawn target)
        {
            if (target?.needs?.mood == null)
            {
                return;
            }

            target.needs.mood.thoughts.memories.RemoveMemoriesOfDef(
                TailGrabDefOf.TailGrabMoodAdultRelease);
            target.needs.mood.thoughts.memories.RemoveMemoriesOfDef(
                TailGrabDefOf.TailGrabMoodYoungRelease);
        }
    }
}
