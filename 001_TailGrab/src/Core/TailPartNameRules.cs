/*
 * Detects a tail body part by scanning the part's def name, def label and capitalized label for a
 * tail word. The English word must stand alone or at a camel-case, space, hyphen or underscore
 * boundary, so unrelated words that contain those letters do not match.
 * TailGrabUtility.HasUsableTail feeds it the body parts a pawn still has.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace TailGrab.Core
{
    public static class TailPartNameRules
    {
        private const string TailToken = "tail";

        /// <summary>
        /// Null or blank gives false. The text is trimmed, then tested for a fixed substring with
        /// no boundary rules, and only after that for the English word.
        /// </summary>
        public static bool ContainsTailToken(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            var text = value.Trim();
            if (text.Contains("尾巴"))
            {
                return true;
            }

            return ContainsEnglishTailToken(text);
        }

        /// <summary>
        /// A null or empty sequence gives false; one matching part is enough.
        /// </summary>
        public static bool HasUsableTailPart(IEnumerable<BodyPartRecord> parts)
        {
            return parts != null && parts.Any(LooksLikeTail);
        }

        /// <summary>
        /// A part counts if any one of its three names matches; a null part or def gives false.
        /// </summary>
        public static bool LooksLikeTail(BodyPartRecord part)
        {
            return part?.def != null
                   && (ContainsTailToken(part.def.defName)
                       || ContainsTailToken(part.def.label)
                       || ContainsTailToken(part.LabelCap));
        }

        /// <summary>
        /// Tries every start index where four letters still fit; a string shorter than four letters
        /// never enters the loop.
        /// </summary>
        private static bool ContainsEnglishTailToken(string value)
        {
            for (var i = 0; i <= value.Length - TailToken.Length; i++)
            {
                if (!IsTailAt(value, i))
                {
                    continue;
                }

                if (!IsValidTailStart(value, i))
                {
                    continue;
                }

                if (IsValidTailEnd(value, i + TailToken.Length))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsTailAt(string value, int startIndex)
        {
            // Compares case-insensitively, so "TAIL", "Tail" and "tail" all match here; the
            // boundary checks apply afterward.
            return string.Compare(value, startIndex, TailToken, 0, TailToken.Length, ignoreCase: true) == 0;
        }

        /// <summary>
        /// Start is accepted at index 0, after a non-letter, or at a camel-case step. "Retail"
        /// fails because 'e' is a letter and 't' is lowercase, while "FoxTail" passes on the 'x' to
        /// 'T' step.
        /// </summary>
        private static bool IsValidTailStart(string value, int startIndex)
        {
            if (startIndex == 0)
            {
                return true;
            }

            var previous = value[startIndex - 1];
            var current = value[startIndex];
            if (!char.IsLetter(previous))
            {
                return true;
            }

            return char.IsLower(previous) && char.IsUpper(current);
        }

        /// <summary>
        /// End is accepted at the string's end, before whitespace, '-', '_' or an uppercase letter.
        /// "TailBone" and "Tail_Left" pass, while "Tails" and "tail2" fail.
        /// </summary>
        private static bool IsValidTailEnd(string value, int nextIndex)
        {
            if (nextIndex >= value.Length)
            {
                return true;
            }

            var next = value[nextIndex];
            return char.IsWhiteSpace(next) || next == '-' || next == '_' || char.IsUpper(next);
        }
    }
}
