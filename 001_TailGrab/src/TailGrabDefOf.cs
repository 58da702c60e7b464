/*
 * Gives the rest of the add-on typed references to its hediff, job and thought defs, so menu
 * providers, job drivers and outcome code can use them without looking defs up by string.
 */
using RimWorld;
using Verse;

namespace TailGrab
{
    /// <summary>
    /// [DefOf] makes the game fill each static field with the loaded def whose defName matches the
    /// field name, so renaming a field without renaming its def leaves the field unbound.
    /// </summary>
    [DefOf]
    public static class TailGrabDefOf
    {
        public static HediffDef TailGrabbed;
        public static JobDef TailGrabPetTail;
        public static JobDef TailGrabRipTail;
        public static JobDef TailGrabPetWhileCarryingTail;
        public static JobDef TailGrabPawn;
        public static JobDef TailDropCarriedPawn;
        public static ThoughtDef TailGrabMoodAdult;
        public static ThoughtDef TailGrabMoodYoung;
        public static ThoughtDef TailGrabMoodAdultRelease;
        public static ThoughtDef TailGrabMoodYoungRelease;
        public static ThoughtDef TailGrabSocialMemory;
        public static ThoughtDef TailGrabRipMoodVictim;
        public static ThoughtDef TailGrabRipMoodActor;
        public static ThoughtDef TailGrabPetMoodVictim;
        public static ThoughtDef TailGrabPetMoodVictimAdult;
        public static ThoughtDef TailGrabPetMoodVictimYoung;
        public static ThoughtDef TailGrabPetMoodActor;
        public static InteractionDef PetTail;

        static TailGrabDefOf()
        {
            // Lets the game flag any read of these fields made before the defs have been bound.
            DefOfHelper.EnsureInitializedInCtor(typeof(TailGrabDefOf));
        }
    }
}
