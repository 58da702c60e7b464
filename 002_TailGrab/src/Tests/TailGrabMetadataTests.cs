/*
 * Checks the mod's files on disk rather than its code. Each test builds a path from ModRoot,
 * asserts that the file exists, then parses it as XML or reads it as text and compares fixed
 * values. The tests share no state and can run in any order. All of them depend on ModRoot
 * resolving to the mod folder, so they fail if the test output folder moves relative to it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TailGrab.Tests;

public class TailGrabMetadataTests
{
    /// <summary>
    /// Goes five levels up from the test assembly's output folder. For example,
    /// Source/Tests/bin/Debug/net472 steps up through Debug, bin, Tests and Source to the folder
    /// that contains Source.
    /// </summary>
    private static string ModRoot => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", ".."));

    [Fact]
    public void AboutXml_ShouldDeclarePetTailMetadata()
    {
        var aboutPath = Path.Combine(ModRoot, "About", "About.xml");
        Assert.True(File.Exists(aboutPath), "Missing About/About.xml");

        var about = XDocument.Load(aboutPath);
        // A missing element yields null through ?., so Assert.Equal fails with a message instead
        // of throwing. The Enumerable.Empty fallbacks do the same for Assert.Contains.
        Assert.Equal("摸尾巴（Pet Tail）", about.Root?.Element("name")?.Value);
        Assert.Equal("fenvaza.tailgrab", about.Root?.Element("packageId")?.Value);
        Assert.Contains(about.Root?.Element("supportedVersions")?.Elements("li") ?? Enumerable.Empty<XElement>(), x => x.Value == "1.6");
        Assert.Contains(about.Root?.Element("modDependencies")?.Elements("li") ?? Enumerable.Empty<XElement>(), x => x.Element("packageId")?.Value == "brrainz.harmony");
        Assert.Contains(about.Root?.Element("loadAfter")?.Elements("li") ?? Enumerable.Empty<XElement>(), x => x.Value == "brrainz.harmony");
    }

    [Fact]
    public void CompileScript_ShouldBuildSolutionAndCopyAssemblies()
    {
        var compilePath = Path.Combine(ModRoot, "Source", "compile.bat");
        Assert.True(File.Exists(compilePath), "Missing Source/compile.bat");

        var content = File.ReadAllText(compilePath);
        // The text is split after turning CRLF into LF, so each line compares exactly after Trim
        // whichever line endings the script was saved with.
        var lines = ReadNormalizedLines(compilePath);

        Assert.Contains("dotnet restore", content);
        Assert.Contains("dotnet build", content);
        Assert.Contains("TailGrab.sln", content);
        Assert.Contains("TailGrab.dll", content);
        Assert.DoesNotContain("0Harmony.dll", content);
        // %~dp0 is the script's own folder. The test requires the fallback that looks for the game
        // three directories above it and rejects the two-level variant, which pins where the
        // script expects the mod to sit inside the game install.
        Assert.Contains(lines, line => line.Trim() == @"if not defined RimWorldDir if exist ""%~dp0..\..\..\RimWorldWin64_Data\Managed\Assembly-CSharp.dll"" set ""RimWorldDir=%~dp0..\..\..""");
        Assert.DoesNotContain(lines, line => line.Trim() == @"if not defined RimWorldDir if exist ""%~dp0..\..\RimWorldWin64_Data\Managed\Assembly-CSharp.dll"" set ""RimWorldDir=%~dp0..\..""");
    }

    [Fact]
    public void MetadataTestsProject_ShouldNotReferenceMainProject()
    {
        var projectPath = Path.Combine(ModRoot, "Source", "Tests", "TailGrab.Tests.csproj");
        Assert.True(File.Exists(projectPath), "Missing Source/Tests/TailGrab.Tests.csproj");

        var project = XDocument.Load(projectPath);
        // Searches every descendant by local name, so a ProjectReference in any ItemGroup fails
        // the test, with or without an XML namespace.
        Assert.DoesNotContain(project.Descendants(), x => x.Name.LocalName == "ProjectReference");
    }

    [Fact]
    public void PetTailInteractionAndJoyXml_ShouldBothExist()
    {
        var interactionPath = Path.Combine(ModRoot, "Defs", "InteractionDefs", "TailGrabInteractions.xml");
        Assert.True(File.Exists(interactionPath), "Missing Defs/InteractionDefs/TailGrabInteractions.xml");

        var interactionDoc = XDocument.Load(interactionPath);
        // Assert.Single also fails when the file declares more than one InteractionDef, and it
        // returns the element for the checks below.
        var interactionDef = Assert.Single(interactionDoc.Root?.Elements("InteractionDef") ?? Enumerable.Empty<XElement>());
        Assert.Equal("PetTail", interactionDef.Element("defName")?.Value);
        Assert.Equal("TailGrab.InteractionWorker_PetTail", interactionDef.Element("workerClass")?.Value);

        var joyPath = Path.Combine(ModRoot, "Defs", "Joy", "TailGrabJoy.xml");
        Assert.True(File.Exists(joyPath), "Missing Defs/Joy/TailGrabJoy.xml");

        var joyDoc = XDocument.Load(joyPath);
        var joyGiver = Assert.Single(joyDoc.Root?.Elements("JoyGiverDef") ?? Enumerable.Empty<XElement>());
        Assert.Equal("TailGrab_PetTail", joyGiver.Element("defName")?.Value);
        Assert.Equal("TailGrab.JoyGiver_PetTail", joyGiver.Element("giverClass")?.Value);
        // The job def and giver class are tied in by name only, so the test checks their spelling,
        // not that they exist.
        Assert.Equal("TailGrabPetTail", joyGiver.Element("jobDef")?.Value);
        Assert.Equal("Social", joyGiver.Element("joyKind")?.Value);
    }

    private static string[] ReadNormalizedLines(string path)
    {
        var content = File.ReadAllText(path).Replace("\r\n", "\n");
        return content.Split('\n');
    }
}
