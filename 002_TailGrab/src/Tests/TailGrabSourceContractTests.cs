/*
 * Reads the mod's source, definition and translation files as plain text or XML and asserts on
 * what they contain, without running any of that code. Each test builds a path from ModRoot and
 * asserts the file exists, so a missing file is reported before any content check. It then asserts
 * that required snippets are present and that retired names are absent. BlockerTranslations is
 * shared by two tests: one requires each refusal reason to map to its key in the utility source,
 * and the other requires each key in the Chinese keyed file. Most checks are exact substring
 * matches, so changing whitespace or argument style in a checked file breaks them.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using TailGrab.Core;
using Xunit;

namespace TailGrab.Tests;

/// <summary>
/// Holds no instance state, and every test reads its files fresh, so tests do not depend on run
/// order.
/// </summary>
public class TailGrabSourceContractTests
{
    /// <summary>
    /// Pairs each refusal reason, written as enum member text, with its translation key. Keys
    /// mostly equal the member name with a TailGrab_ prefix, but TargetNoTail maps to
    /// TailGrab_NoTail. Adding a reason therefore needs a pair here and the key in the translation
    /// file.
    /// </summary>
    private static readonly (string enum_, string translationKey)[] BlockerTranslations =
    {
        ("TailGrabBlocker.ActorNotDrafted", "TailGrab_ActorNotDrafted"),
        ("TailGrabBlocker.ActorNotHumanlike", "TailGrab_ActorNotHumanlike"),
        ("TailGrabBlocker.ActorCannotManipulate", "TailGrab_ActorCannotManipulate"),
        ("TailGrabBlocker.ActorAlreadyCarrying", "TailGrab_ActorAlreadyCarrying"),
        ("TailGrabBlocker.TargetNotHumanlike", "TailGrab_TargetNotHumanlike"),
        ("TailGrabBlocker.TargetSelf", "TailGrab_TargetSelf"),
        ("TailGrabBlocker.TargetNoTail", "TailGrab_NoTail"),
        ("TailGrabBlocker.TargetCarriedByOther", "TailGrab_TargetCarriedByOther"),
        ("TailGrabBlocker.TargetUnreachable", "TailGrab_TargetUnreachable"),
        ("TailGrabBlocker.TargetUnreservable", "TailGrab_TargetUnreservable"),
    };

    /// <summary>
    /// Climbs five directory levels from the test output folder. For example, a base of
    /// X/a/b/c/d/e/ resolves to X. Changing how deep the test build output sits changes which
    /// folder every test reads. The path is recomputed on each access.
    /// </summary>
    private static string ModRoot => System.IO.Path.GetFullPath(System.IO.Path.Combine(
        AppContext.BaseDirectory,
        "..",
        "..",
        "..",
        "..",
        ".."));

    [Fact]
    public void HarmonyBootstrap_ShouldPatchAllUsingStableHarmonyId()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "HarmonyBootstrap.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/HarmonyBootstrap.cs");

        var code = System.IO.File.ReadAllText(path);

        // The attribute makes the game run the class's static constructor at startup. Harmony's
        // PatchAll then applies the assembly's patches under the shared id from TailGrabUtility.
        Assert.Contains("StaticConstructorOnStartup", code);
        Assert.Contains("new Harmony(TailGrabUtility.HarmonyId).PatchAll()", code);
    }

    [Fact]
    public void TailGrabUtility_ShouldExposeSeparateRulesForGrabAndPet()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "TailGrabUtility.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/TailGrabUtility.cs");

        var code = System.IO.File.ReadAllText(path);

        Assert.Contains("HasUsableTail(Pawn pawn)", code);
        Assert.Contains("CanTailGrab(Pawn actor, Pawn target, out string reason)", code);
        Assert.Contains("CanPetTailDirectly(Pawn actor, Pawn target)", code);
        Assert.Contains("IsFriendlyTailTarget", code);
        Assert.Contains("TailGrabbed", code);
        // Each pair is built into the exact switch arm text. For example, TargetNoTail becomes
        // TailGrabBlocker.TargetNoTail => "TailGrab_NoTail".Translate(), so spacing or a different
        // translate call fails the match.
        foreach (var (enum_, translationKey) in BlockerTranslations)
        {
            Assert.Contains(enum_ + " => \"" + translationKey + "\".Translate()", code);
        }
    }

    [Fact]
    public void TailGrabUtility_MenuStageShouldIgnoreOtherReservations()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "TailGrabUtility.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/TailGrabUtility.cs");

        var code = System.IO.File.ReadAllText(path);

        // The named argument must appear literally, so a positional true would fail this test even
        // though it behaves the same.
        Assert.Contains("actor.CanReserve(target, ignoreOtherReservations: true)", code);
    }

    [Fact]
    public void TailGrabDefOf_ShouldRemoveLegacyRipAndCarryPetJobDefs()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "TailGrabDefOf.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/TailGrabDefOf.cs");

        var code = System.IO.File.ReadAllText(path);

        Assert.Contains("[DefOf]", code);
        Assert.Contains("HediffDef TailGrabbed", code);
        Assert.Contains("public static JobDef TailGrabPetTail;", code);
        Assert.Contains("public static JobDef TailGrabPawn;", code);
        Assert.Contains("public static JobDef TailDropCarriedPawn;", code);
        Assert.Contains("public static ThoughtDef TailGrabMoodAdult;", code);
        Assert.Contains("public static ThoughtDef TailGrabMoodYoung;", code);
        // Retired names must not appear anywhere in the file, including comments, because
        // DoesNotContain is a plain substring check.
        Assert.DoesNotContain("TailGrabRipTail", code);
        Assert.DoesNotContain("TailGrabPetWhileCarryingTail", code);
        Assert.DoesNotContain("TailGrabRipMoodVictim", code);
        // The file must call the DefOf helper's constructor-time initialization check with this
        // type.
        Assert.Contains("DefOfHelper.EnsureInitializedInCtor(typeof(TailGrabDefOf))", code);
    }

    [Fact]
    public void TailGrabProvider_ShouldRemainDraftedOnlyAndKeepSingleLevelFlow()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "FloatMenuOptionProvider_TailGrabPawn.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/FloatMenuOptionProvider_TailGrabPawn.cs");

        var code = System.IO.File.ReadAllText(path);

        // Drafted true and Undrafted false together keep the grab option to drafted pawns.
        Assert.Contains("protected override bool Drafted => true;", code);
        Assert.Contains("protected override bool Undrafted => false;", code);
        Assert.Contains("protected override bool RequiresManipulation => true;", code);
        Assert.Contains("TailGrabUtility.CanTailGrab", code);
        Assert.Contains("JobMaker.MakeJob(TailGrabDefOf.TailGrabPawn, clickedPawn)", code);
        Assert.Contains("TryTakeOrderedJob(job, JobTag.Misc)", code);
    }

    [Fact]
    public void TailInteractionProvider_ShouldOnlyProvideDirectPetTailOption()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "FloatMenuOptionProvider_TailInteraction.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/FloatMenuOptionProvider_TailInteraction.cs");

        var code = System.IO.File.ReadAllText(path);

        Assert.Contains("TailGrabUtility.CanPetTailDirectly", code);
        Assert.Contains("TailGrab_PetTail", code);
        Assert.Contains("JobMaker.MakeJob(TailGrabDefOf.TailGrabPetTail, clickedPawn)", code);
        // The direct pet option must not look up a carried pawn or test membership in the clicked
        // pawns.
        Assert.DoesNotContain("TailGrabPetWhileCarryingTail", code);
        Assert.DoesNotContain("TryGetTailGrabbedCarriedPawn", code);
        Assert.DoesNotContain("context.ClickedPawns.Contains", code);

        var ripPath = System.IO.Path.Combine(ModRoot, "Source", "FloatMenuOptionProvider_TailRipWhileCarrying.cs");
        // Passes only while the rip-tail provider file is absent from Source.
        Assert.False(System.IO.File.Exists(ripPath), "Rip-tail provider should be removed.");
    }

    [Fact]
    public void TailGrabJobDriver_ShouldReserveGotoAndStartCarry()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "JobDriver_TailGrabPawn.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/JobDriver_TailGrabPawn.cs");

        var code = System.IO.File.ReadAllText(path);

        // The match stops after "job", so any further Reserve arguments are allowed.
        Assert.Contains("Reserve(TargetPawn, job", code);
        Assert.Contains("Toils_Goto.GotoThing", code);
        Assert.Contains("Toils_Haul.StartCarryThing(TargetIndex.A)", code);
        Assert.Contains("TailGrabUtility.TryMarkTailGrabbedCarriedPawn(pawn, TargetPawn)", code);
    }

    [Fact]
    public void TailGrabJobDriver_ShouldNotReuseMenuStagePredicateAfterCarryStarts()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "JobDriver_TailGrabPawn.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/JobDriver_TailGrabPawn.cs");

        var code = System.IO.File.ReadAllText(path);

        // Forbids failing the carry job on the menu-stage CanTailGrab check. Instead, the driver
        // must contain the exact condition that the target is carried by someone other than the
        // acting pawn.
        Assert.DoesNotContain("FailOn(() => !TailGrabUtility.CanTailGrab", code);
        Assert.Contains("TargetPawn.CarriedBy != null && TargetPawn.CarriedBy != pawn", code);
    }

    [Fact]
    public void TailGrabJobsXml_ShouldOnlyDeclareGrabDropAndDirectPetJobs()
    {
        var path = System.IO.Path.Combine(ModRoot, "Defs", "JobDefs", "TailGrabJobs.xml");
        Assert.True(System.IO.File.Exists(path), "Missing Defs/JobDefs/TailGrabJobs.xml");

        // The XML is matched as raw text, so element order and surrounding fields are free, but
        // each element must be written on one line without inner spaces.
        var code = System.IO.File.ReadAllText(path);

        Assert.Contains("<defName>TailGrabPawn</defName>", code);
        Assert.Contains("<driverClass>TailGrab.JobDriver_TailGrabPawn</driverClass>", code);
        Assert.Contains("<carryThingAfterJob>true</carryThingAfterJob>", code);
        Assert.Contains("<defName>TailDropCarriedPawn</defName>", code);
        Assert.Contains("<driverClass>TailGrab.JobDriver_DropTailGrabPawn</driverClass>", code);
        Assert.Contains("<defName>TailGrabPetTail</defName>", code);
        // Retired job names must be absent even inside XML comments.
        Assert.DoesNotContain("TailGrabPetWhileCarryingTail", code);
        Assert.DoesNotContain("TailGrabRipTail", code);
    }

    [Fact]
    public void TailDropProvider_ShouldOnlyWorkForTailGrabbedCarriedPawn()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "FloatMenuOptionProvider_TailDropCell.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/FloatMenuOptionProvider_TailDropCell.cs");

        var code = System.IO.File.ReadAllText(path);

        Assert.Contains("TailGrabUtility.TryGetTailGrabbedCarriedPawn", code);
        Assert.Contains("TailGrabUtility.ResolveDropCell", code);
        Assert.Contains("JobMaker.MakeJob(TailGrabDefOf.TailDropCarriedPawn", code);
    }

    [Fact]
    public void TailDropJobDriver_ShouldGotoCellAndDropCarriedPawn()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "JobDriver_DropTailGrabPawn.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/JobDriver_DropTailGrabPawn.cs");

        var code = System.IO.File.ReadAllText(path);

        Assert.Contains("Toils_Goto.GotoCell", code);
        Assert.Contains("TryDropCarriedThing", code);
    }

    [Fact]
    public void TailThoughts_ShouldDeclareDescriptionsAndActorAgeSpecificDefs()
    {
        var path = System.IO.Path.Combine(ModRoot, "Defs", "ThoughtDefs", "TailGrabThoughts.xml");
        Assert.True(System.IO.File.Exists(path), "Missing Defs/ThoughtDefs/TailGrabThoughts.xml");

        // XDocument.Load throws on malformed XML, which fails the test before any assertion.
        var doc = XDocument.Load(path);
        // Descendants finds ThoughtDef elements at any depth. The null-conditional lets a def
        // without defName simply not match instead of throwing.
        Assert.Contains(doc.Descendants("ThoughtDef"), x => x.Element("defName")?.Value == "TailGrabMoodAdult");
        Assert.Contains(doc.Descendants("ThoughtDef"), x => x.Element("defName")?.Value == "TailGrabMoodYoung");
        Assert.Contains(doc.Descendants("ThoughtDef"), x => x.Element("defName")?.Value == "TailGrabPetMoodActorAdult");
        Assert.Contains(doc.Descendants("ThoughtDef"), x => x.Element("defName")?.Value == "TailGrabPetMoodActorChild");
        Assert.Contains(doc.Descendants("ThoughtDef"), x => x.Element("defName")?.Value == "TailGrabPetMoodActorBaby");
        // Every ThoughtDef in the file needs a non-blank description, not just the five named
        // above. The failure message shows an empty name when defName is absent.
        foreach (var thought in doc.Descendants("ThoughtDef"))
        {
            Assert.False(
                string.IsNullOrWhiteSpace(thought.Element("description")?.Value),
                $"ThoughtDef {thought.Element("defName")?.Value} is missing description.");
        }
    }

    [Fact]
    public void CarryTrackerPatch_ShouldClearTailGrabbedAfterDrop()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "Patches", "TailGrabCarryTrackerPatches.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/Patches/TailGrabCarryTrackerPatches.cs");

        var code = System.IO.File.ReadAllText(path);

        // The patch must target the drop method through nameof and call the state-clearing helper.
        Assert.Contains("nameof(Pawn_CarryTracker.TryDropCarriedThing)", code);
        Assert.Contains("TailGrabUtility.ClearTailGrabState", code);
    }

    [Fact]
    public void TailGrabUtility_ShouldResolveValidDropCell()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "TailGrabUtility.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/TailGrabUtility.cs");

        var code = System.IO.File.ReadAllText(path);

        // The utility must contain the drop-cell signature, a standable check on the clicked cell
        // and a call to the game's drop-spot finder.
        Assert.Contains("ResolveDropCell(Map map, IntVec3 clickedCell)", code);
        Assert.Contains("DropCellFinder.TryFindDropSpotNear", code);
        Assert.Contains("clickedCell.Standable(map)", code);
    }

    [Fact]
    public void TailGrabUtility_ShouldProvideTailGrabRenderHelpers()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "TailGrabUtility.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/TailGrabUtility.cs");

        var code = System.IO.File.ReadAllText(path);

        Assert.Contains("GetTailGrabOffset(Rot4 rotation, bool isChild)", code);
        Assert.Contains("GetTailGrabbedBodyAngle(float carriedBodyAngle, float carrierAngle)", code);
        Assert.Contains("GetVictimVisualFrontLayerOffset()", code);
        // The fraction must be written literally; an equal constant such as 0.1666667f would fail.
        Assert.Contains("1f / 6f", code);
        // Only this exact declaration is banned. The 45f angle is instead required as the
        // carriedAngleOffset default in the settings test.
        Assert.DoesNotContain("private const float TailGrabExtraRotation = 45f;", code);
        Assert.DoesNotContain("ChildTailGrabOffsetZ", code);
        // Offsets must be read from the mod's live settings object, which the settings window
        // adjusts with sliders.
        Assert.Contains("TailGrabMod.Settings.carriedAngleOffset", code);
        Assert.Contains("TailGrabMod.Settings.carriedOffsetX", code);
        Assert.Contains("TailGrabMod.Settings.carriedOffsetZ", code);
    }

    [Fact]
    public void TailGrabUtility_ShouldAvoidLinqSnapshotAllocationWhenClearingState()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "TailGrabUtility.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/TailGrabUtility.cs");

        var code = System.IO.File.ReadAllText(path);

        // Bans this one filter-then-ToList form. The two TryGet helpers below must exist with
        // these exact signatures.
        Assert.DoesNotContain(".Where(x => x.def == TailGrabDefOf.TailGrabbed).ToList()", code);
        Assert.Contains("TryGetTailGrabbedPawn(Thing thing, out Pawn pawn)", code);
        Assert.Contains("TryGetTailGrabbedCarriedPawn(Pawn carrier, out Pawn carriedPawn)", code);
    }

    [Fact]
    public void RenderPatches_ShouldOnlyAffectTailGrabbedCarriedPawn()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "Patches", "TailGrabRenderPatches.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/Patches/TailGrabRenderPatches.cs");

        var code = System.IO.File.ReadAllText(path);

        // Both render hooks must be named through nameof, and the patches must use the utility's
        // grabbed-state checks and render helpers.
        Assert.Contains("nameof(PawnRenderUtility.CalculateCarriedDrawPos)", code);
        Assert.Contains("nameof(PawnRenderer.BodyAngle)", code);
        Assert.Contains("TailGrabUtility.IsTailGrabbed", code);
        Assert.Contains("GetTailGrabOffset", code);
        Assert.Contains("GetTailGrabbedBodyAngle", code);
        Assert.Contains("GetVictimVisualFrontLayerOffset", code);
        // The body-angle patch must overwrite the result with the helper's value, which takes the
        // original angle and the carrier's angle.
        Assert.Contains("__result = TailGrabUtility.GetTailGrabbedBodyAngle(__result, carrierAngle);", code);
        Assert.Contains("TryGetTailGrabbedPawn", code);
    }

    [Fact]
    public void TailGrabbedHediff_ShouldDeclareMovementLockAndPain()
    {
        var path = System.IO.Path.Combine(ModRoot, "Defs", "HediffDefs", "TailGrabHediffs.xml");
        Assert.True(System.IO.File.Exists(path), "Missing Defs/HediffDefs/TailGrabHediffs.xml");

        var code = System.IO.File.ReadAllText(path);

        Assert.Contains("<defName>TailGrabbed</defName>", code);
        // The label is matched as exact Chinese text, so the file must be read as UTF-8-compatible
        // text for this to pass.
        Assert.Contains("<label>被揪住尾巴</label>", code);
        // Any occurrence of 0.9 passes, wherever it sits; a value such as 0.95 would also satisfy
        // it.
        Assert.Contains("0.9", code);
        // Either word anywhere in the file counts as the movement lock.
        Assert.True(code.Contains("Moving") || code.Contains("moveSpeed"),
            "TailGrabbed Hediff should declare a movement lock effect.");
    }

    [Fact]
    public void TranslationFile_ShouldDeclareCurrentMenuKeysAndNotRequireRipKey()
    {
        var path = System.IO.Path.Combine(ModRoot, "Languages", "ChineseSimplified", "Keyed", "TailGrab.xml");
        Assert.True(System.IO.File.Exists(path), "Missing Chinese translation file.");

        var doc = XDocument.Load(path);
        // Groups the root's child elements by local name. A lookup returns an empty sequence for
        // an unknown key rather than throwing, which lets Empty check the rip key. When Root is
        // null, an empty lookup is used, so every NotEmpty fails.
        var keys = doc.Root?.Elements()
            .ToLookup(element => element.Name.LocalName) ?? Enumerable.Empty<XElement>().ToLookup(element => element.Name.LocalName);

        Assert.NotEmpty(keys["TailGrab_Label"]);
        Assert.NotEmpty(keys["TailGrab_DropHere"]);
        Assert.NotEmpty(keys["TailGrab_PetTail"]);
        // The retired rip-tail key must not be declared.
        Assert.Empty(keys["TailGrab_RipTail"]);
        foreach (var (_, key) in BlockerTranslations)
        {
            Assert.NotEmpty(keys[key]);
        }
    }

    [Fact]
    public void XmlContent_ShouldRemainWellFormedForGameLoading()
    {
        // Covers the About file and every definition and translation file the game loads from this
        // mod.
        var xmlPaths = new[]
        {
            System.IO.Path.Combine(ModRoot, "About", "About.xml"),
            System.IO.Path.Combine(ModRoot, "Defs", "HediffDefs", "TailGrabHediffs.xml"),
            System.IO.Path.Combine(ModRoot, "Defs", "InteractionDefs", "TailGrabInteractions.xml"),
            System.IO.Path.Combine(ModRoot, "Defs", "JobDefs", "TailGrabJobs.xml"),
            System.IO.Path.Combine(ModRoot, "Defs", "ThoughtDefs", "TailGrabThoughts.xml"),
            System.IO.Path.Combine(ModRoot, "Languages", "ChineseSimplified", "Keyed", "TailGrab.xml"),
        };

        foreach (var path in xmlPaths)
        {
            Assert.True(System.IO.File.Exists(path), "Missing XML file: " + path);
            // Record.Exception captures any load failure so Assert.Null reports it. Files are
            // checked in order, and the first failure stops the loop.
            var exception = Record.Exception(() => XDocument.Load(path));
            Assert.Null(exception);
        }
    }

    [Fact]
    public void TailGrabInteractions_ShouldGrantNewMoodFlowsWithoutLegacyReleaseMemories()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "TailGrabInteractions.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/TailGrabInteractions.cs");

        var code = System.IO.File.ReadAllText(path);

        // Retired release and rip memory names must be absent, and both pet-tail mood lookups must
        // be present.
        Assert.DoesNotContain("TailGrabMoodAdultRelease", code);
        Assert.DoesNotContain("TailGrabMoodYoungRelease", code);
        Assert.DoesNotContain("TailGrabRipMoodVictim", code);
        Assert.DoesNotContain("TailGrabRipMoodActor", code);
        Assert.Contains("GetPetTailActorMoodThought", code);
        Assert.Contains("GetPetTailVictimMoodThought", code);
    }

    [Fact]
    public void TailGrabShouldProvideVanillaSocialInteractionWorkerAndJoyGiverForPetTail()
    {
        var workerPath = System.IO.Path.Combine(ModRoot, "Source", "InteractionWorker_PetTail.cs");
        Assert.True(System.IO.File.Exists(workerPath), "Missing Source/InteractionWorker_PetTail.cs");

        var workerCode = System.IO.File.ReadAllText(workerPath);
        // The worker must derive from the game's InteractionWorker and override both the selection
        // weight and the interaction callback, matched by signature prefix.
        Assert.Contains("class InteractionWorker_PetTail : InteractionWorker", workerCode);
        Assert.Contains("RandomSelectionWeight", workerCode);
        Assert.Contains("Interacted(Pawn initiator, Pawn recipient", workerCode);

        var giverPath = System.IO.Path.Combine(ModRoot, "Source", "JoyGiver_PetTail.cs");
        Assert.True(System.IO.File.Exists(giverPath), "Missing Source/JoyGiver_PetTail.cs");

        var giverCode = System.IO.File.ReadAllText(giverPath);
        Assert.Contains("class JoyGiver_PetTail : JoyGiver", giverCode);
        // The joy giver must reuse the direct-pet check from the menu path and create the job from
        // its def's jobDef on the chosen target.
        Assert.Contains("TailGrabUtility.CanPetTailDirectly", giverCode);
        Assert.Contains("JobMaker.MakeJob(def.jobDef, targetPawn)", giverCode);
    }

    [Fact]
    public void DirectPetTailJob_ShouldKeepDelayButHideProgressBar()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "JobDriver_PetTail.cs");
        Assert.True(System.IO.File.Exists(path), "Missing Source/JobDriver_PetTail.cs");

        var code = System.IO.File.ReadAllText(path);

        // The wait of PetTailTicks must remain and be tied to target A. The progress-bar extension
        // and the per-tick joy end check must be absent, and joy must still be granted through
        // some GainJoy call.
        Assert.Contains("Toils_General.Wait(PetTailTicks, TargetIndex.A)", code);
        Assert.DoesNotContain("WithProgressBarToilDelay(TargetIndex.A)", code);
        Assert.DoesNotContain("JoyUtility.JoyTickCheckEnd(pawn, delta)", code);
        Assert.Contains("GainJoy(", code);
    }

    [Fact]
    public void TailGrabbedCarriedPawn_ShouldNotNeedLegacyContainedSelectionPatch()
    {
        var path = System.IO.Path.Combine(ModRoot, "Source", "Patches", "TailGrabContainedSelectionPatches.cs");
        // Passes only while the contained-selection patch file is absent.
        Assert.False(System.IO.File.Exists(path), "Contained selection patch should be removed with the old carried-pawn second-level interaction flow.");
    }

    [Fact]
    public void TailGrabShouldProvideSettingsAndModEntryForRealtimeRenderTuning()
    {
        var settingsPath = System.IO.Path.Combine(ModRoot, "Source", "TailGrabSettings.cs");
        Assert.True(System.IO.File.Exists(settingsPath), "Missing Source/TailGrabSettings.cs");

        var settingsCode = System.IO.File.ReadAllText(settingsPath);
        Assert.Contains("class TailGrabSettings : ModSettings", settingsCode);
        // Defaults are matched with exact spacing and literal suffixes, so 45.0f or -0.080f would
        // fail.
        Assert.Contains("carriedAngleOffset = 45f", settingsCode);
        Assert.Contains("carriedOffsetX = 0f", settingsCode);
        Assert.Contains("carriedOffsetZ = -0.08f", settingsCode);
        // Settings must offer a reset and must save and load through ExposeData.
        Assert.Contains("ResetToDefaults()", settingsCode);
        Assert.Contains("ExposeData()", settingsCode);

        var modPath = System.IO.Path.Combine(ModRoot, "Source", "TailGrabMod.cs");
        Assert.True(System.IO.File.Exists(modPath), "Missing Source/TailGrabMod.cs");

        var modCode = System.IO.File.ReadAllText(modPath);
        Assert.Contains("class TailGrabMod : Mod", modCode);
        Assert.Contains("SettingsCategory()", modCode);
        Assert.Contains("DoSettingsWindowContents(Rect inRect)", modCode);
        Assert.Contains("Widgets.HorizontalSlider", modCode);
        Assert.Contains("ResetToDefaults", modCode);
        // Any text ending in Write() matches, such as a call on the settings object.
        Assert.Contains("Write()", modCode);
    }
}
