/*
 * Starts the mod once for all tests as the host program does (Defs, Keyed strings, Harmony
 * patches), with its settings file in a temporary folder, and gives each test a fresh map.
 */
using System;
using System.IO;
using System.Linq;
using RimWorld;
using TailGrab;
using TailGrabHost;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TailGrab.Tests;

public abstract class TailGrabHostTest
{
    /// <summary>
    /// A drafted colonist Ann grabs the enemy Bo by the tail.
    /// </summary>
    protected const string GrabBo = "pawn Ann 2 2 colonist drafted\npawn Bo 6 2 enemy\nmenu Ann 6 2\nchoose 1\n";
    protected static readonly string RepoRoot = FindRepoRoot();

    static TailGrabHostTest()
    {
        GenFilePaths.ConfigFolderPath = Path.Combine(Path.GetTempPath(), "tailgrab-tests-" + Guid.NewGuid().ToString("N"));
        HostProgram.Load(Path.Combine(RepoRoot, "001_TailGrab"));
    }

    protected TailGrabHostTest()
    {
        HostProgram.NewMap(15, 15);
        TailGrabMod.Settings.ResetToDefaults();
        Rand.Seed = 0;
    }

    /// <summary>
    /// Runs host commands and returns what the host and the game's log printed.
    /// </summary>
    protected static string Run(string script)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            new HostProgram(output).Run(new StringReader(script));
        }
        finally
        {
            Console.SetOut(console);
        }

        return output.ToString();
    }

    protected static Pawn Named(string name) => HostProgram.Named(name);

    protected static bool HasMemory(Pawn pawn, ThoughtDef def, Pawn other)
    {
        return pawn.needs.mood.thoughts.memories.Memories.Any(m => m.def == def && m.otherPawn == other);
    }

    protected static void AssertDrawn(Pawn carrier, Pawn carried, Vector3 offset, float angle)
    {
        var drawPos = carrier.DrawPos;
        PawnRenderUtility.CalculateCarriedDrawPos(carrier, carried, ref drawPos);
        var start = carrier.DrawPos;

        Assert.Equal(offset.x, drawPos.x - start.x, 4);
        Assert.Equal(offset.y, drawPos.y - start.y, 4);
        Assert.Equal(offset.z, drawPos.z - start.z, 4);
        Assert.Equal(angle, carried.Drawer.renderer.BodyAngle(PawnRenderFlags.None), 4);
    }

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "TailGrab.sln")))
        {
            dir = dir.Parent;
        }

        return dir.FullName;
    }
}
