/*
 * One test for each job of the mod, run through the host program as a user would: the loaded
 * Defs and Keyed strings, the float-menu providers, the job drivers on ticks and the Harmony
 * patches.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Xunit;

namespace TailGrab.Tests;

/// <summary>
/// Each test starts on the base class's fresh 15×15 map with default settings and Rand.Seed 0,
/// drives the host with a text script, and checks both the printed output and the game state left
/// behind.
/// </summary>
public class TailGrabJobsTests : TailGrabHostTest
{
    [Fact]
    public void Settings_SliderIsSavedAndResetRestoresDefaults()
    {
        // The slider is moved through the host's settings window, and the output must show the
        // settings label, so the window was really drawn.
        var output = Run("settings slider 2 0.3");

        Assert.Contains("摸尾巴（Pet Tail）", output);
        // The value is read back with ReadModSettings, so this checks what was written to the
        // settings file, not only the object in memory.
        Assert.Equal(0.3f, LoadedModManager.ReadModSettings<TailGrabSettings>("fenvaza.tailgrab", nameof(TailGrabMod)).carriedOffsetX);

        Run("settings button 1");
        // 0 is the default carriedOffsetX, so after the reset button the saved file must hold it
        // again instead of 0.3.
        Assert.Equal(0f, LoadedModManager.ReadModSettings<TailGrabSettings>("fenvaza.tailgrab", nameof(TailGrabMod)).carriedOffsetX);
    }

    [Fact]
    public void StartUp_BindsEveryDefOfFieldAndAppliesEveryPatch()
    {
        // Names every public static field of TailGrabDefOf that is still null after loading, so a
        // failure lists exactly which fields found no def.
        var unbound = typeof(TailGrabDefOf).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.GetValue(null) == null).Select(f => f.Name);
        Assert.Empty(unbound);

        // Only patches owned by the mod's Harmony id count; each method becomes Type.Method and
        // the names are sorted, so the order in which patches were applied does not matter.
        var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains(TailGrabUtility.HarmonyId))
            .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n);
        // TryDropCarriedThing appears twice because two distinct methods of that name are patched;
        // the comparison keeps duplicates, so both must be there.
        Assert.Equal(new[]
        {
            "PawnRenderer.BodyAngle", "PawnRenderUtility.CalculateCarriedDrawPos", "Pawn_CarryTracker.TryDropCarriedThing",
            "Pawn_CarryTracker.TryDropCarriedThing", "Pawn_InteractionsTracker.TryInteractRandomly"
        }.OrderBy(n => n), patched);
    }

    [Fact]
    public void StartUp_EveryKeyTheCodeTranslatesIsInTheKeyedFile()
    {
        // Scans the mod's source files, skipping obj folders, and collects every plain word
        // literal directly followed by .Translate(, such as "TailGrab_Label".Translate(.
        var keys = Directory.EnumerateFiles(Path.Combine(RepoRoot, "001_TailGrab", "src"), "*.cs", SearchOption.AllDirectories)
            .Where(f => !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), "\"(\\w+)\"\\.Translate\\(").Select(m => m.Groups[1].Value))
            .Distinct().ToList();

        // Guards the scan: if the path or the pattern matched nothing, the next assertion would
        // pass on an empty list.
        Assert.Contains("TailGrab_Label", keys);
        // Fails with every scanned key that is missing from the loaded Keyed strings.
        Assert.DoesNotContain(keys, k => !LanguageDatabase.keyed.ContainsKey(k));
    }

    [Fact]
    public void Grab_CarriesTheTargetWithTheHediffAndTheMemory()
    {
        // GrabBo spawns drafted Ann at (2,2) and enemy Bo at (6,2), opens Ann's menu on Bo's cell
        // and chooses option 1.
        var output = Run(GrabBo);
        var bo = Named("Bo");

        Assert.Contains("1. 揪住尾巴", output);
        Assert.Same(Named("Ann"), bo.CarriedBy);
        Assert.True(TailGrabUtility.IsTailGrabbed(bo));
        // HasMemory matches def and other pawn together, so the memory must name Ann.
        Assert.True(HasMemory(bo, TailGrabDefOf.TailGrabSocialMemory, Named("Ann")));
    }

    [Fact]
    public void Grab_RefusedCarryLeavesTheTargetOnTheMap()
    {
        Run("pawn Ann 2 2 colonist drafted\npawn Bo 6 2 enemy\npawn Cy 9 9 enemy");
        var ann = Named("Ann");
        var bo = Named("Bo");
        var cy = Named("Cy");
        // Cy is despawned and put into Ann's hands, so Ann is already carrying something when the
        // grab job starts.
        cy.DeSpawn();
        ann.carryTracker.TryStartCarry(cy);

        // The job goes straight to the job tracker, past the menu, so the job driver itself has to
        // deal with an actor whose hands are full.
        ann.jobs.TryTakeOrderedJob(JobMaker.MakeJob(TailGrabDefOf.TailGrabPawn, bo));
        // 30 ticks are ample: in the stub tracker Ann walks one cell per tick and reaches (5,2),
        // beside Bo, after three steps.
        Run("tick 30");

        // The job must have ended, and Bo must still stand spawned on his start cell (6,0,2)
        // without being marked as grabbed.
        Assert.Null(ann.jobs.curJob);
        Assert.True(bo.Spawned);
        Assert.Equal(new IntVec3(6, 0, 2), bo.Position);
        Assert.False(TailGrabUtility.IsTailGrabbed(bo));
    }

    [Fact]
    public void Drop_PutsThePawnOnTheCellAndClearsTheGrab()
    {
        // With Bo carried, Ann's menu on the empty cell (9,9) lists the drop as option 1.
        var output = Run(GrabBo + "menu Ann 9 9\nchoose 1");
        var bo = Named("Bo");

        Assert.Contains("1. 放在这里", output);
        Assert.Null(bo.CarriedBy);
        // Bo lands on the clicked cell itself, because (9,9) is standable on this map.
        Assert.Equal(new IntVec3(9, 0, 9), bo.Position);
        Assert.False(TailGrabUtility.IsTailGrabbed(bo));
        // The release memory names no other pawn, hence null.
        Assert.True(HasMemory(bo, TailGrabDefOf.TailGrabMoodAdultRelease, null));
    }

    [Fact]
    public void PetTail_GivesBothPawnsTheirMemories()
    {
        // Two colonists: the random interaction skips pawns of one faction, so only the job pets.
        var output = Run("pawn Ann 2 2 colonist\npawn Ed 9 9 colonist child\nmenu Ann 9 9\nchoose 1");

        // Ed is a child, and the victim memory expected is the young one, while Ann's actor memory
        // names Ed.
        Assert.Contains("1. 摸尾巴", output);
        Assert.True(HasMemory(Named("Ann"), TailGrabDefOf.TailGrabPetMoodActor, Named("Ed")));
        Assert.True(HasMemory(Named("Ed"), TailGrabDefOf.TailGrabPetMoodVictimYoung, Named("Ann")));
    }

    [Fact]
    public void PetWhileCarrying_GivesTheCarriedPawnThePetMemory()
    {
        // Bo is still being carried; option 3 on the clicked cell is the pet.
        var output = Run(GrabBo + "menu Ann 9 9\nchoose 3");

        Assert.Contains("3. 摸尾巴", output);
        Assert.True(HasMemory(Named("Bo"), TailGrabDefOf.TailGrabPetMoodVictimAdult, Named("Ann")));
        // Petting must leave the grab in place.
        Assert.True(TailGrabUtility.IsTailGrabbed(Named("Bo")));
    }

    [Fact]
    public void RipTail_InjuresTheTailAndGivesTheRipMemories()
    {
        // Option 2 of the same menu is the rip.
        var output = Run(GrabBo + "menu Ann 9 9\nchoose 2");
        var bo = Named("Bo");

        Assert.Contains("2. 扯尾巴", output);
        // Only the injured part is checked here, since the kind of injury depends on the rip roll
        // tested in TailGrabUtilityTests.
        Assert.Contains(bo.health.hediffSet.hediffs, h => h.Part?.def.defName == "Tail");
        Assert.True(HasMemory(bo, TailGrabDefOf.TailGrabRipMoodVictim, Named("Ann")));
        Assert.True(HasMemory(Named("Ann"), TailGrabDefOf.TailGrabRipMoodActor, bo));
    }

    [Fact]
    public void Joy_PetsAFriendlyPawnsTail()
    {
        // The joy command asks Ann's joy giver for a job; Ed is the one pawn on the map with a
        // tail.
        var output = Run("pawn Ann 2 2 colonist notail\npawn Ed 9 9 colonist\njoy Ann");

        // This line comes from the job tracker's start message, so the joy giver did hand out the
        // TailGrabPetTail job.
        Assert.Contains("Ann starts TailGrabPetTail", output);
        Assert.True(HasMemory(Named("Ed"), TailGrabDefOf.TailGrabPetMoodVictimAdult, Named("Ann")));
    }

    [Fact]
    public void SocialInteraction_PetsANearGuestAfterAFailedRandomInteraction()
    {
        // One tick runs Ann's random interaction; the stub's own attempt always fails, so the
        // patch on TryInteractRandomly is what has to pet Di, two cells away and within the
        // interaction range of 6.
        var output = Run("pawn Ann 2 2 colonist notail\npawn Di 4 2 guest\ntick 1");

        // TryInteractWith logs initiator, recipient and the interaction's label in this form.
        Assert.Contains("Ann -> Di: 摸尾巴", output);
        Assert.True(HasMemory(Named("Di"), TailGrabDefOf.TailGrabPetMoodVictimAdult, Named("Ann")));
    }

    [Fact]
    public void Drawing_MovesAndTurnsTheCarriedPawnAndFollowsTheSettings()
    {
        Run(GrabBo);
        var ann = Named("Ann");
        var bo = Named("Bo");
        // Facing east selects the east-facing offset.
        ann.Rotation = Rot4.East;

        // Offsets are measured from Ann's DrawPos: x 0.24, z -0.08, y 0.05 plus 0.16666667, and
        // Bo's body is drawn at 180°.
        AssertDrawn(ann, bo, new Vector3(0.24f, 0.05f + 0.16666667f, -0.08f), 180f);

        TailGrabMod.Settings.carriedOffsetX = 0.3f;
        TailGrabMod.Settings.carriedAngleOffset = 90f;
        // carriedOffsetX 0.3 adds straight to x (0.24 + 0.3 = 0.54), but carriedAngleOffset 90
        // raises the angle only by 45, from 180 to 225.
        AssertDrawn(ann, bo, new Vector3(0.54f, 0.05f + 0.16666667f, -0.08f), 225f);
    }
}
