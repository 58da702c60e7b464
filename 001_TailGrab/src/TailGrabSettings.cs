/*
 * Holds the persisted display adjustments for a pawn held by the tail. The defaults are 45
 * degrees, zero X and -0.08 Z.
 */
using Verse;

namespace TailGrab
{
    public class TailGrabSettings : ModSettings
    {
        public float carriedAngleOffset = 45f;
        public float carriedOffsetX;
        public float carriedOffsetZ = -0.08f;

        /// <summary>
        /// The default values, which the drawing patches take as no change.
        /// </summary>
        public static readonly TailGrabSettings Defaults = new TailGrabSettings();

        public override void ExposeData()
        {
            // These defaults match the field initializers and ResetToDefaults, so all three must
            // be kept in step.
            Scribe_Values.Look(ref carriedAngleOffset, "carriedAngleOffset", 45f);
            Scribe_Values.Look(ref carriedOffsetX, "carriedOffsetX", 0f);
            Scribe_Values.Look(ref carriedOffsetZ, "carriedOffsetZ", -0.08f);
        }

        public void ResetToDefaults()
        {
            carriedAngleOffset = 45f;
            carriedOffsetX = 0f;
            carriedOffsetZ = -0.08f;
        }
    }
}
