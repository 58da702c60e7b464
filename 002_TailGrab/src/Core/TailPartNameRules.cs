/*
 * Recognises tail body parts by name. HasUsableTailPart runs LooksLikeTail over each part, which
 * tests the part definition's defName and label and the part's LabelCap with ContainsTailToken.
 * ContainsTailToken accepts the token 尾巴 anywhere, but accepts the English word "tail" only where
 * it stands as its own word or as a camel-case segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace TailGrab.Core;

public static class TailPartNameRules
{
    public static bool ContainsTailToken(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var normalized = value.Trim();
        if (normalized.Contains("尾巴"))
        {
            return true;
        }

        return ContainsEnglishTailToken(normalized);
    }

    public static bool HasUsableTailPart(IEnumerable<BodyPartRecord> parts)
    {
        // A null or empty list gives false, and the == true turns the nullable result of ?.Any
        // into a plain bool.
        return parts?.Any(LooksLikeTail) == true;
    }

    public static bool LooksLikeTail(BodyPartRecord part)
    {
        if (part?.def == null)
        {
            return false;
        }

        return ContainsTailToken(part.def.defName)
            || ContainsTailToken(part.def.label)
            || ContainsTailToken(part.LabelCap);
    }

    /// <summary>
    /// Scans every start position that still leaves four characters. A match counts only when both
    /// of its boundaries are valid, so "cocktail" fails (lower-case 'k' before lower 't') and
    /// "RatTail" passes (lower 't' before upper 'T').
    /// </summary>
    private static bool ContainsEnglishTailToken(string value)
    {
        for (var i = 0; i <= value.Length - 4; i++)
        {
            if (!IsTailAt(value, i))
            {
                continue;
            }

            if (IsValidTailStart(value, i) && IsValidTailEnd(value, i + 4))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsTailAt(string value, int startIndex)
    {
        return string.Compare(value, startIndex, "tail", 0, 4, true) == 0;
    }

    /// <summary>
    /// The start is valid at index 0, after any non-letter, or at a change from lower case to upper
    /// case.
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
    /// The end is valid at the end of the string, before whitespace, '-' or '_', or before an
    /// upper-case letter. So "TailLabel" matches but "tails" does not.
    /// </summary>
    private static bool IsValidTailEnd(string value, int nextIndex)
    {
        if (nextIndex >= value.Length)
        {
            return true;
        }

        var next = value[nextIndex];
        return char.IsWhiteSpace(next)
            || next == '-'
            || next == '_'
            || char.IsUpper(next);
    }
}
