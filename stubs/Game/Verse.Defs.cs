/*
 * Stand-in of the game's API (Verse): defs, the def database and the [DefOf] binding help.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public string description;

        public string LabelCap => label.CapitalizeFirst();

        public override string ToString() => defName;
    }

    public static class DefDatabase<T> where T : Def
    {
        public static IEnumerable<T> AllDefs => DefDatabase.all.OfType<T>();

        public static T GetNamedSilentFail(string defName) => AllDefs.FirstOrDefault(d => d.defName == defName);

        public static T GetNamed(string defName)
        {
            var def = GetNamedSilentFail(defName);
            if (def == null)
            {
                Log.Error($"Failed to find {typeof(T).Name} named {defName}");
            }

            return def;
        }
    }

    public static class DefDatabase
    {
        internal static readonly List<Def> all = new List<Def>();

        /// <summary>
        /// Duplicates are kept, and lookups return the first one added; the game's database logs an
        /// error for a repeated defName.
        /// </summary>
        public static void Add(Def def) => all.Add(def);

        public static Def GetNamedSilentFail(Type type, string defName) => all.FirstOrDefault(d => d.defName == defName && type.IsInstanceOfType(d));
    }

    public class HediffDef : Def
    {
    }

    public class BodyPartDef : Def
    {
    }

    public class PawnCapacityDef : Def
    {
        /// <summary>
        /// The body part the capacity rests on; a pawn with none of them left is not capable.
        /// </summary>
        public string partDefName;
    }

    public class DamageDef : Def
    {
        public HediffDef hediff;
    }

    public class JobDef : Def
    {
        public Type driverClass;
        public string reportString;
        public bool carryThingAfterJob;
    }

    public class RulePackDef : Def
    {
    }

    public class LetterDef : Def
    {
    }

    public class ReservationLayerDef : Def
    {
    }
}
