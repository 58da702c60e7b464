/*
 * Host program, a stand-in for the game's part: it loads the mod folder, then reads typed
 * commands (standard input or a script file) that build a small map with pawns and let a user do
 * each of the mod's jobs, printing what happened. See README.md for the commands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace TailGrabHost
{
    public class HostProgram
    {
        private const int MaxJobTicks = 5000;
        private static readonly Faction Visitors = new Faction("访客", FactionRelationKind.Neutral);
        private static readonly Faction Allies = new Faction("盟友", FactionRelationKind.Ally);
        private static readonly Faction Enemies = new Faction("敌人", FactionRelationKind.Hostile);
        private static Mod mod;
        private readonly TextWriter output;
        private List<FloatMenuOption> lastMenu = new List<FloatMenuOption>();
        private Pawn lastMenuPawn;

        public HostProgram(TextWriter output)
        {
            this.output = output;
        }

        public static int Main(string[] args)
        {
            var rest = args.ToList();
            var config = rest.IndexOf("--config");
            if (config >= 0)
            {
                GenFilePaths.ConfigFolderPath = rest[config + 1];
                rest.RemoveRange(config, 2);
            }

            Load(rest.Count > 0 ? rest[0] : "001_TailGrab");
            var host = new HostProgram(Console.Out);
            using var input = rest.Count > 1 ? new StreamReader(rest[1]) : Console.In;
            host.Run(input);
            return 0;
        }

        /// <summary>
        /// The game's start-up for the mod folder, done once per process.
        /// </summary>
        public static void Load(string modFolder)
        {
            if (mod != null)
            {
                return;
            }

            LoadedModManager.LoadMod(modFolder, Assembly.Load("TailGrab"));
            mod = LoadedModManager.runningModClasses.Single();
            NewMap(15, 15);
        }

        public static void NewMap(int width, int height)
        {
            Find.CurrentMap = new Map(width, height);
        }

        public void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }

                output.WriteLine("> " + line.Trim());
                try
                {
                    Execute(words);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is InvalidOperationException)
                {
                    output.WriteLine("error: " + e.Message);
                }
            }
        }

        public void Execute(string[] w)
        {
            var map = Find.CurrentMap;
            switch (w[0])
            {
                case "map":
                    NewMap(Int(w[1]), Int(w[2]));
                    break;
                case "wall":
                    map.walls.Add(Cell(w, 1));
                    break;
                case "pawn":
                    GenSpawn.Spawn(MakePawn(w[1], w.Skip(4).ToList()), Cell(w, 2), map);
                    break;
                case "draft":
                    Named(w[1]).Drafted = w[2] == "on";
                    break;
                case "menu":
                    lastMenuPawn = Named(w[1]);
                    lastMenu = FloatMenuMakerMap.GetOptions(new List<Pawn> { lastMenuPawn }, Cell(w, 2));
                    for (var i = 0; i < lastMenu.Count; i++)
                    {
                        output.WriteLine($"{i + 1}. {lastMenu[i].Label}{(lastMenu[i].Disabled ? " (disabled)" : "")}");
                    }

                    if (lastMenu.Count == 0)
                    {
                        output.WriteLine("(no options)");
                    }

                    break;
                case "choose":
                    var option = lastMenu[Int(w[1]) - 1];
                    if (option.Disabled)
                    {
                        output.WriteLine("that option is disabled");
                        break;
                    }

                    option.action();
                    RunJob(lastMenuPawn);
                    break;
                case "tick":
                    for (var i = 0; i < (w.Length > 1 ? Int(w[1]) : 1); i++)
                    {
                        Find.TickManager.DoSingleTick();
                    }

                    break;
                case "joy":
                    var pawn = Named(w[1]);
                    var job = DefDatabase<JoyGiverDef>.GetNamed("TailGrab_PetTail").Worker.TryGiveJob(pawn);
                    if (job == null)
                    {
                        output.WriteLine("no joy job");
                        break;
                    }

                    pawn.jobs.TryTakeOrderedJob(job, JobTag.NoTag);
                    RunJob(pawn);
                    break;
                case "draw":
                    Draw(Named(w[1]), w.Length > 2 ? w[2] : null);
                    break;
                case "settings":
                    Settings(w);
                    break;
                case "show":
                    Show(Named(w[1]));
                    break;
                case "seed":
                    Rand.Seed = Int(w[1]);
                    break;
                default:
                    output.WriteLine("unknown command: " + w[0]);
                    break;
            }
        }

        /// <summary>
        /// Kinds: colonist, guest, ally, prisoner, slave, enemy, animal; stages: adult, child, baby;
        /// flags: notail, drafted.
        /// </summary>
        private static Pawn MakePawn(string name, List<string> traits)
        {
            var pawn = new Pawn(name, !traits.Contains("animal"));
            pawn.Faction = traits.Contains("guest") ? Visitors : traits.Contains("ally") ? Allies
                : traits.Contains("enemy") || traits.Contains("prisoner") ? Enemies : traits.Contains("animal") ? null : Faction.OfPlayer;
            pawn.HostFaction = traits.Contains("guest") || traits.Contains("prisoner") ? Faction.OfPlayer : null;
            pawn.IsPrisoner = traits.Contains("prisoner");
            pawn.IsSlave = traits.Contains("slave");
            pawn.Drafted = traits.Contains("drafted");
            pawn.DevelopmentalStage = traits.Contains("baby") ? DevelopmentalStage.Baby : traits.Contains("child") ? DevelopmentalStage.Child : DevelopmentalStage.Adult;
            var parts = new List<(string def, string label)> { ("Torso", "torso"), ("Head", "head"), ("Arm", "left arm"), ("Arm", "right arm"), ("Leg", "left leg"), ("Leg", "right leg") };
            if (!traits.Contains("notail"))
            {
                parts.Add(("Tail", "tail"));
            }

            foreach (var (def, label) in parts)
            {
                pawn.RaceProps.body.Add(new BodyPartRecord { def = new BodyPartDef { defName = def, label = def.ToLowerInvariant() }, customLabel = label });
            }

            return pawn;
        }

        private void RunJob(Pawn pawn)
        {
            for (var i = 0; i < MaxJobTicks && pawn.jobs.curJob != null; i++)
            {
                Find.TickManager.DoSingleTick();
            }
        }

        private void Draw(Pawn carrier, string facing)
        {
            if (facing != null)
            {
                carrier.Rotation = new Rot4(Array.IndexOf(new[] { "north", "east", "south", "west" }, facing));
            }

            var carried = carrier.carryTracker.CarriedThing as Pawn;
            if (carried == null)
            {
                output.WriteLine($"{carrier.LabelShort} carries no pawn");
                return;
            }

            var drawPos = carrier.DrawPos;
            PawnRenderUtility.CalculateCarriedDrawPos(carrier, carried, ref drawPos);
            output.WriteLine($"{carried.LabelShort} carried by {carrier.LabelShort} facing {carrier.Rotation}: draw position {drawPos}, body angle {carried.Drawer.renderer.BodyAngle(PawnRenderFlags.None):0.##}");
        }

        /// <summary>
        /// "settings" draws the window; "settings slider N V" drags slider N to V and "settings
        /// button N" presses button N while drawing it.
        /// </summary>
        private void Settings(string[] w)
        {
            if (w.Length > 3 && w[1] == "slider")
            {
                Widgets.SliderInput[Int(w[2])] = float.Parse(w[3], CultureInfo.InvariantCulture);
            }
            else if (w.Length > 2 && w[1] == "button")
            {
                Widgets.ButtonPressed = Int(w[2]);
            }

            mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
            output.WriteLine($"== {mod.SettingsCategory()} ==");
            Widgets.Drawn.ForEach(output.WriteLine);
        }

        private void Show(Pawn pawn)
        {
            output.WriteLine($"{pawn.LabelShort}: at {pawn.Position}, {(pawn.Drafted ? "drafted" : "not drafted")}, facing {pawn.Rotation}");
            output.WriteLine($"  carried by: {pawn.CarriedBy?.LabelShort ?? "-"}; carrying: {pawn.carryTracker.CarriedThing?.ToString() ?? "-"}");
            output.WriteLine($"  hediffs: {string.Join(", ", pawn.health.hediffSet.hediffs)}");
            output.WriteLine($"  memories: {string.Join(", ", pawn.needs.mood?.thoughts.memories.Memories ?? new List<Thought_Memory>())}");
            output.WriteLine($"  job: {pawn.jobs.curJob?.def.defName ?? "-"}");
        }

        public static Pawn Named(string name)
        {
            return AllPawns().FirstOrDefault(p => p.LabelShort == name) ?? throw new ArgumentException("no pawn named " + name);
        }

        private static IEnumerable<Pawn> AllPawns()
        {
            foreach (var pawn in Find.CurrentMap.mapPawns.AllPawnsSpawned.ToList())
            {
                yield return pawn;
                if (pawn.carryTracker.CarriedThing is Pawn carried)
                {
                    yield return carried;
                }
            }
        }

        private static IntVec3 Cell(string[] w, int at) => new IntVec3(Int(w[at]), 0, Int(w[at + 1]));

        private static int Int(string text) => int.Parse(text, CultureInfo.InvariantCulture);
    }
}
