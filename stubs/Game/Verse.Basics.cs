/*
 * Stand-in of the game's API (Verse): cells, facings, the log, the random source, translations
 * from the Keyed XML and the small collection and text helpers the mod calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public struct IntVec3 : IEquatable<IntVec3>
    {
        public int x;
        public int y;
        public int z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static IntVec3 Invalid => new IntVec3(-1000, -1000, -1000);

        public bool IsValid => y >= 0;

        public Vector3 ToVector3Shifted() => new Vector3(x + 0.5f, y, z + 0.5f);

        public bool Equals(IntVec3 other) => x == other.x && y == other.y && z == other.z;

        public override bool Equals(object obj) => obj is IntVec3 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(x, y, z);

        public static bool operator ==(IntVec3 a, IntVec3 b) => a.Equals(b);

        public static bool operator !=(IntVec3 a, IntVec3 b) => !a.Equals(b);

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class GridsUtility
    {
        /// <summary>
        /// A cell counts as standable when it is in bounds and not in map.walls; the game asks its
        /// path grid and the buildings on the cell instead.
        /// </summary>
        public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;

        public static bool Standable(this IntVec3 c, Map map) => c.InBounds(map) && !map.walls.Contains(c);
    }

    /// <summary>
    /// A facing: 0 north, 1 east, 2 south, 3 west.
    /// </summary>
    public struct Rot4 : IEquatable<Rot4>
    {
        private readonly byte rotInt;

        public Rot4(int rot)
        {
            rotInt = (byte)(((rot % 4) + 4) % 4);
        }

        public int AsInt => rotInt;

        public static Rot4 North => new Rot4(0);
        public static Rot4 East => new Rot4(1);
        public static Rot4 South => new Rot4(2);
        public static Rot4 West => new Rot4(3);

        public bool Equals(Rot4 other) => rotInt == other.rotInt;

        public override bool Equals(object obj) => obj is Rot4 other && Equals(other);

        public override int GetHashCode() => rotInt;

        public static bool operator ==(Rot4 a, Rot4 b) => a.Equals(b);

        public static bool operator !=(Rot4 a, Rot4 b) => !a.Equals(b);

        public override string ToString() => new[] { "north", "east", "south", "west" }[rotInt];
    }

    public static class Log
    {
        /// <summary>
        /// Writes to standard output rather than to the game's in-game debug log.
        /// </summary>
        public static void Message(string text) => Console.WriteLine(text);

        public static void Warning(string text) => Console.WriteLine("[warning] " + text);

        public static void Error(string text) => Console.WriteLine("[error] " + text);
    }

    public static class Rand
    {
        private static Random random = new Random(0);

        public static int Seed
        {
            set => random = new Random(value);
        }

        public static float Value => (float)random.NextDouble();
    }

    /// <summary>
    /// The keyed dictionary holds only one of the game's own keys; every other key comes from the
    /// mod's Keyed XML that LoadMod reads.
    /// </summary>
    public static class LanguageDatabase
    {
        /// <summary>
        /// The active language's keyed strings: the game's own first, then each mod's Keyed XML.
        /// </summary>
        public static readonly Dictionary<string, string> keyed = new Dictionary<string, string>
        {
            { "NoPath", "无法到达" }
        };
    }

    public static class Translator
    {
        public static string Translate(this string key) => LanguageDatabase.keyed.TryGetValue(key, out var text) ? text : key;
    }

    public static class GenText
    {
        public static string CapitalizeFirst(this string str) => string.IsNullOrEmpty(str) ? str : char.ToUpperInvariant(str[0]) + str.Substring(1);

        public static string ToStringSafe<T>(this T obj) => obj?.ToString() ?? "null";
    }

    public static class GenCollection
    {
        public static bool TryRandomElementByWeight<T>(this IEnumerable<T> source, Func<T, float> weightSelector, out T result)
        {
            var list = source.ToList();
            float total = list.Sum(weightSelector);
            if (total <= 0f)
            {
                result = default;
                return false;
            }

            float roll = Rand.Value * total;
            foreach (var item in list)
            {
                roll -= weightSelector(item);
                if (roll < 0f)
                {
                    result = item;
                    return true;
                }
            }

            result = list.Last(item => weightSelector(item) > 0f);
            return true;
        }
    }

    public static class Find
    {
        public static Map CurrentMap;

        public static readonly TickManager TickManager = new TickManager();
    }

    public class TickManager
    {
        public int TicksGame;

        /// <summary>
        /// Advances the game by one tick: every spawned pawn on the current map ticks.
        /// </summary>
        public void DoSingleTick()
        {
            // Only counts the tick and ticks pawns; the game's tick also runs the map's other
            // things, the world and its other managers.
            TicksGame++;
            foreach (var pawn in Find.CurrentMap?.mapPawns.AllPawnsSpawned.ToList() ?? new List<Pawn>())
            {
                if (pawn.Spawned)
                {
                    pawn.Tick();
                }
            }
        }
    }
}
