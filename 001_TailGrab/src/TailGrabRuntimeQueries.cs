/*
 * Finds a pawn's intact tail part for the tear outcome.
 */
using System.Linq;
using Verse;

namespace TailGrab
{
    public static class TailGrabRuntimeQueries
    {
        /// <summary>
        /// Returns the first non-missing part accepted by TailPartNameRules.LooksLikeTail. It
        /// returns null when the pawn, its health or its hediff set is null, or when no part
        /// matches.
        /// </summary>
        public static BodyPartRecord TryGetUsableTailPart(Pawn pawn)
        {
            return pawn?.health?.hediffSet?.GetNotMissingParts()
                .FirstOrDefault(TailGrab.Core.TailPartNameRules.LooksLikeTail);
        }
    }
}
