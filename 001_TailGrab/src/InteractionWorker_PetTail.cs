/*
 * Turns tail petting into a random social interaction. Its weight is a small constant, allowed
 * only when the social eligibility check passes, and performing it applies the shared petting
 * outcome without raising a letter.
 */
using RimWorld;
using Verse;

namespace TailGrab
{
    public class InteractionWorker_PetTail : InteractionWorker
    {
        public override float RandomSelectionWeight(Pawn initiator, Pawn recipient)
        {
            // A zero weight keeps ineligible pairs from ever being picked.
            return TailGrabUtility.CanPetTailSocially(initiator, recipient) ? 0.02f : 0f;
        }

        public override void Interacted(Pawn initiator, Pawn recipient, System.Collections.Generic.List<RulePackDef> extraSentencePacks, out string letterText, out string letterLabel, out LetterDef letterDef, out LookTargets lookTargets)
        {
            TailGrabInteractions.ApplyPetTailOutcome(initiator, recipient);
            letterText = null;
            letterLabel = null;
            letterDef = null;
            lookTargets = null;
        }
    }
}
