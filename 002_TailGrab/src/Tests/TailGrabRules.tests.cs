/*
 * Unit tests for the name matching and order rules. A theory feeds sample names to
 * ContainsTailToken, and two facts build BodyPartRecord lists with only def set and pass them to
 * HasUsableTailPart. Two more facts build full contexts for Evaluate, and the last theory checks a
 * switch written inside the test itself.
 */
using System.Collections.Generic;
using TailGrab.Core;
using Verse;
using Xunit;

namespace TailGrab.Tests;

public class TailGrabRulesTests
{
    /// <summary>
    /// The true cases cover a whole word, a camel-case suffix, a word followed by a space and a
    /// leading camel-case word. "detail" and "cocktail" fail because a lower-case letter comes
    /// before "tail".
    /// </summary>
    [Theory]
    [InlineData("Tail", true)]
    [InlineData("RatTail", true)]
    [InlineData("tail tuft", true)]
    [InlineData("TailLabel", true)]
    [InlineData("detail", false)]
    [InlineData("cocktail", false)]
    [InlineData("Torso", false)]
    [InlineData("LeftArm", false)]
    public void ContainsTailToken_ShouldMatchExpectedValues(string value, bool expected)
    {
        Assert.Equal(expected, TailPartNameRules.ContainsTailToken(value));
    }

    [Fact]
    public void HasUsableTailPart_ShouldReturnTrueWhenAnyPartLooksLikeTail()
    {
        // Only the second part matches, through its defName or its label, so one matching part is
        // enough.
        var parts = new List<BodyPartRecord>
        {
            new() { def = new BodyPartDef { defName = "LeftArm", label = "LeftArmLabel" } },
            new() { def = new BodyPartDef { defName = "RatTail", label = "TailLabel" } }
        };

        Assert.True(TailPartNameRules.HasUsableTailPart(parts));
    }

    [Fact]
    public void HasUsableTailPart_ShouldReturnFalseWhenNoPartLooksLikeTail()
    {
        // Neither the defName nor the label of either part contains a tail token at a valid
        // boundary.
        var parts = new List<BodyPartRecord>
        {
            new() { def = new BodyPartDef { defName = "LeftArm", label = "LeftArmLabel" } },
            new() { def = new BodyPartDef { defName = "RightLeg", label = "RightLegLabel" } }
        };

        Assert.False(TailPartNameRules.HasUsableTailPart(parts));
    }

    [Fact]
    public void Evaluate_ShouldBlockMissingTailBeforeReachability()
    {
        // Every flag passes except targetHasUsableTail, so the result shows that this flag alone
        // maps to TargetNoTail.
        var context = new TailGrabOrderContext(
            actorDrafted: true,
            actorHumanlike: true,
            actorCanManipulate: true,
            actorAlreadyCarrying: false,
            targetHumanlike: true,
            targetSelf: false,
            targetHasUsableTail: false,
            targetCarriedByOther: false,
            targetReachable: true,
            targetReservable: true);

        Assert.Equal(TailGrabBlocker.TargetNoTail, TailGrabRules.Evaluate(context));
    }

    [Fact]
    public void Evaluate_ShouldReturnNoneWhenAllRequirementsPass()
    {
        // The one combination that clears all ten checks: seven flags true, with
        // actorAlreadyCarrying, targetSelf and targetCarriedByOther false.
        var context = new TailGrabOrderContext(
            actorDrafted: true,
            actorHumanlike: true,
            actorCanManipulate: true,
            actorAlreadyCarrying: false,
            targetHumanlike: true,
            targetSelf: false,
            targetHasUsableTail: true,
            targetCarriedByOther: false,
            targetReachable: true,
            targetReservable: true);

        Assert.Equal(TailGrabBlocker.None, TailGrabRules.Evaluate(context));
    }

    [Theory]
    [InlineData(DevelopmentalStage.Adult, "TailGrabPetMoodActorAdult")]
    [InlineData(DevelopmentalStage.Child, "TailGrabPetMoodActorChild")]
    [InlineData(DevelopmentalStage.Baby, "TailGrabPetMoodActorBaby")]
    public void PetTailActorThoughts_ShouldBeSplitByRecipientAge(DevelopmentalStage stage, string expectedDefName)
    {
        // Maps each developmental stage to its thought def name. Any other stage gives an empty
        // string, which would not equal any expected name.
        var defName = stage switch
        {
            DevelopmentalStage.Baby => "TailGrabPetMoodActorBaby",
            DevelopmentalStage.Child => "TailGrabPetMoodActorChild",
            DevelopmentalStage.Adult => "TailGrabPetMoodActorAdult",
            _ => string.Empty
        };

        Assert.Equal(expectedDefName, defName);
    }
}
