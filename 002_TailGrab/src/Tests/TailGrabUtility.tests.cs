/*
 * The rules the jobs rest on, on pawns the host program builds: the refusal order and reasons of
 * CanTailGrab, who counts as a friendly target, the drop cell, each branch of the rip roll and the
 * drawing offsets by developmental stage.
 */
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace TailGrab.Tests;

/// <summary>
/// Each case builds its pawns through a host script, then calls the mod's static helpers directly
/// and checks their return values.
/// </summary>
public class TailGrabUtilityTests : TailGrabHostTest
{
    /// <summary>
    /// Eight walls ring the cell (6,2) and leave it open, so no standable cell touches a pawn
    /// placed there and it can't be reached from (2,2).
    /// </summary>
    private const string Walls = "wall 5 1\nwall 6 1\nwall 7 1\nwall 5 2\nwall 7 2\nwall 5 3\nwall 6 3\nwall 7 3\n";

    /// <summary>
    /// Rows where several conditions fail show the order of the checks: the NoTail row is also
    /// walled in, yet expects NoTail, so the tail is checked before reachability; the last two rows
    /// target Bo while Ann carries him.
    /// </summary>
    [Theory]
    [InlineData("pawn Ann 2 2 colonist\npawn Bo 6 2 enemy", "Ann", "Bo", "TailGrab_ActorNotDrafted")]
    [InlineData("pawn Ann 2 2 animal drafted\npawn Bo 6 2 enemy", "Ann", "Bo", "TailGrab_ActorNotHumanlike")]
    [InlineData(GrabBo + "pawn Cy 8 8 enemy", "Ann", "Cy", "TailGrab_ActorAlreadyCarrying")]
    [InlineData("pawn Ann 2 2 colonist drafted\npawn Bo 6 2 animal", "Ann", "Bo", "TailGrab_TargetNotHumanlike")]
    [InlineData("pawn Ann 2 2 colonist drafted\npawn Bo 6 2 enemy notail\n" + Walls, "Ann", "Bo", "TailGrab_NoTail")]
    [InlineData(GrabBo + "pawn Cy 8 8 colonist drafted", "Cy", "Bo", "TailGrab_TargetCarriedByOther")]
    [InlineData("pawn Ann 2 2 colonist drafted\npawn Bo 6 2 enemy\n" + Walls, "Ann", "Bo", "TailGrab_TargetUnreachable")]
    public void CanTailGrab_RefusesWithTheFirstFailingReason(string script, string actor, string target, string key)
    {
        Run(script);

        // The reason comes back already translated, so it is compared with the same key translated
        // from the loaded Keyed file.
        Assert.False(TailGrabUtility.CanTailGrab(Named(actor), Named(target), out var reason));
        Assert.Equal(key.Translate(), reason);
    }

    [Fact]
    public void CanTailGrab_ChecksManipulationBeforeTheTarget()
    {
        // Bo has no tail either, so the expected reason shows that manipulation is checked before
        // anything about the target.
        Run("pawn Ann 2 2 colonist drafted\npawn Bo 6 2 enemy notail");
        var ann = Named("Ann");
        // Every body part whose def is Arm gets MissingBodyPart, leaving Ann unable to manipulate.
        foreach (var arm in ann.RaceProps.body.Where(p => p.def.defName == "Arm"))
        {
            ann.health.AddHediff(HediffDefOf.MissingBodyPart, arm);
        }

        Assert.False(TailGrabUtility.CanTailGrab(ann, Named("Bo"), out var reason));
        Assert.Equal("TailGrab_ActorCannotManipulate".Translate(), reason);
    }

    [Fact]
    public void CanTailGrab_FriendlyTargetIsOnlyPetted()
    {
        var output = Run("pawn Ann 2 2 colonist drafted\npawn Di 6 2 guest\nmenu Ann 6 2");

        Assert.False(TailGrabUtility.CanTailGrab(Named("Ann"), Named("Di"), out var reason));
        // A friendly target is refused with an empty reason rather than a message, and the menu
        // offers the pet as option 1 instead of the grab.
        Assert.Equal(string.Empty, reason);
        Assert.DoesNotContain("揪住尾巴", output);
        Assert.Contains("1. 摸尾巴", output);
    }

    [Theory]
    [InlineData("guest", true)]
    [InlineData("ally", true)]
    [InlineData("colonist", true)]
    [InlineData("prisoner", false)]
    [InlineData("slave", false)]
    [InlineData("enemy", false)]
    public void IsFriendlyTailTarget_FollowsGuestAllyAndColonyRules(string kind, bool friendly)
    {
        // Only Bo's kind changes between rows; Ann is always a colonist at (2,2).
        Run($"pawn Ann 2 2 colonist\npawn Bo 6 2 {kind}");

        Assert.Equal(friendly, TailGrabUtility.IsFriendlyTailTarget(Named("Ann"), Named("Bo")));
    }

    [Fact]
    public void ResolveDropCell_KeepsAStandableCellAndSearchesNearOtherwise()
    {
        // A single wall makes (9,9) unstandable.
        Run("wall 9 9");
        var map = Find.CurrentMap;

        // A standable cell comes back unchanged.
        Assert.Equal(new IntVec3(3, 0, 4), TailGrabUtility.ResolveDropCell(map, new IntVec3(3, 0, 4)));
        var near = TailGrabUtility.ResolveDropCell(map, new IntVec3(9, 0, 9));
        Assert.True(near.Standable(map));
        // The replacement is one of the eight neighbours: its largest axis distance from (9,9) is
        // 1.
        Assert.Equal(1, System.Math.Max(System.Math.Abs(near.x - 9), System.Math.Abs(near.z - 9)));
        // (40,40) lies outside the 15×15 map, and a null map also gives an invalid cell.
        Assert.False(TailGrabUtility.ResolveDropCell(map, new IntVec3(40, 0, 40)).IsValid);
        Assert.False(TailGrabUtility.ResolveDropCell(null, new IntVec3(3, 0, 4)).IsValid);
    }

    /// <summary>
    /// The rows split the roll range [0,1): below 0.15 the tail is lost, from 0.15 up to 0.95 it is
    /// cut with severity 8, and from 0.95 on it is bruised with severity 6.
    /// </summary>
    [Theory]
    [InlineData(0f, 0.15f, "MissingBodyPart", 0f)]
    [InlineData(0.15f, 0.95f, "Cut", 8f)]
    [InlineData(0.95f, 1f, "Bruise", 6f)]
    public void ApplyRipTailOutcome_InjuresTheTailByTheRoll(float rollFrom, float rollTo, string hediff, float severity)
    {
        Run("pawn Ann 2 2 colonist\npawn Bo 3 2 enemy");
        var bo = Named("Bo");
        // After this, the next Rand.Value falls in the row's range, so the rip roll is forced into
        // that branch.
        SeedRollBetween(rollFrom, rollTo);

        TailGrabInteractions.ApplyRipTailOutcome(Named("Ann"), bo);

        // Assert.Single also proves that the roll adds exactly one hediff.
        var injury = Assert.Single(bo.health.hediffSet.hediffs);
        Assert.Equal(hediff, injury.def.defName);
        Assert.Equal("Tail", injury.Part.def.defName);
        // Severity 0 marks the missing-part row, whose severity is not compared.
        if (severity > 0f)
        {
            Assert.Equal(severity, injury.Severity);
        }

        Assert.True(HasMemory(bo, TailGrabDefOf.TailGrabRipMoodVictim, Named("Ann")));
    }

    [Fact]
    public void ApplyRipTailOutcome_DoesNothingWithoutATail()
    {
        Run("pawn Ann 2 2 colonist\npawn Bo 3 2 enemy notail");

        TailGrabInteractions.ApplyRipTailOutcome(Named("Ann"), Named("Bo"));

        Assert.Empty(Named("Bo").health.hediffSet.hediffs);
        // Not even Ann gains a memory, so a target without a tail leaves both pawns untouched.
        Assert.Empty(Named("Ann").needs.mood.thoughts.memories.Memories);
    }

    [Theory]
    [InlineData("child", 0, 0f, -0.25f, 180f)]
    [InlineData("baby", 3, -0.24f, -0.08f, 45f)]
    public void Drawing_OffsetAndAngleFollowTheStageAndFacing(string stage, int facing, float x, float z, float angle)
    {
        // Bo's developmental stage comes from the script, and he is grabbed exactly as in GrabBo.
        Run($"pawn Ann 2 2 colonist drafted\npawn Bo 6 2 enemy {stage}\nmenu Ann 6 2\nchoose 1");
        var ann = Named("Ann");
        ann.Rotation = new Rot4(facing);

        // y is 0.05 plus 0.16666667 for every facing except 0, where it is -0.05 plus the same
        // amount.
        AssertDrawn(ann, Named("Bo"), new Vector3(x, (facing == 0 ? -0.05f : 0.05f) + 0.16666667f, z), angle);
    }

    /// <summary>
    /// Seeds the game's random numbers so that the next roll falls in [from, to).
    /// </summary>
    private static void SeedRollBetween(float from, float to)
    {
        // Tries seeds 0, 1, 2 and so on, and stops at the first one whose first Rand.Value lands
        // in [from, to).
        for (var seed = 0; ; seed++)
        {
            Rand.Seed = seed;
            var roll = Rand.Value;
            if (roll >= from && roll < to)
            {
                // Seeding again with the same value rewinds the generator, so the caller's next
                // Rand.Value is the one just tested.
                Rand.Seed = seed;
                return;
            }
        }
    }
}
