/*
 * Decides whether one pawn may grab another's tail, records the grabbed state as a TailGrabbed
 * hediff on the target, and supplies the numbers the render patches use to place and tilt a
 * carried target. That hediff is the shared state: TryAddTailGrabState and ClearTailGrabState
 * change it, and IsTailGrabbed and the TryGet helpers, here and in the patches, test for it.
 * CanTailGrab turns away friendly targets first, then runs the ordered blocker checks and turns
 * the first failure into a translated reason. The mood choosers put baby and child targets in one
 * group and every other target, including null, in the other.
 */
using RimWorld;
using TailGrab.Core;
using UnityEngine;
using Verse;
using Verse.AI;

namespace TailGrab
{
    public static class TailGrabUtility
    {
        public const string HarmonyId = "fenvaza.tailgrab";
        /// <summary>
        /// Degrees that GetVictimVisualRoll hands to the body-angle patch: 45 for babies and 180
        /// for everyone else.
        /// </summary>
        private const float BabyCarryAngle = 45f;
        private const float UprightCarryAngle = 180f;
        /// <summary>
        /// Added to the draw position's y by the offset patch to raise the carried pawn's altitude
        /// above the carrier's.
        /// </summary>
        private const float CarryFrontLayerOffset = 0.16666667f;
        private const float ChildTailGrabOffsetZ = 0.03f;
        /// <summary>
        /// Indexed by Rot4.AsInt (0 north, 1 east, 2 south, 3 west) for the carrier's facing; x
        /// moves sideways and z moves up or down on the map plane. Facing east, the carried pawn
        /// sits 0.24 to the right and 0.08 lower.
        /// </summary>
        private static readonly Vector3[] TailGrabOffsetsByRotation = new Vector3[]
        {
            new Vector3(0f, 0f, -0.22f),
            new Vector3(0.24f, 0f, -0.08f),
            new Vector3(0f, 0f, 0.18f),
            new Vector3(-0.24f, 0f, -0.08f)
        };
        /// <summary>
        /// Used only when the rotation index falls outside the four table entries.
        /// </summary>
        private static readonly Vector3 DefaultTailGrabOffset = new Vector3(0f, 0f, -0.08f);

        /// <summary>
        /// Only parts that are not missing count, so a pawn whose tail part was removed fails. A
        /// null pawn, health or hediff set gives false.
        /// </summary>
        public static bool HasUsableTail(Pawn pawn)
        {
            return pawn != null
                   && pawn.health?.hediffSet != null
                   && TailPartNameRules.HasUsableTailPart(pawn.health.hediffSet.GetNotMissingParts());
        }

        /// <summary>
        /// Any null along the chain gives false, because null compared with true is false.
        /// </summary>
        public static bool IsTailGrabbed(Pawn pawn)
        {
            return pawn?.health?.hediffSet?.HasHediff(TailGrabDefOf.TailGrabbed) == true;
        }

        /// <summary>
        /// Friendly means a guest of the player, a quest lodger, a member of an allied faction, or
        /// a pawn sharing a home or victim extra faction with the actor. Colony slaves and
        /// prisoners are excluded.
        /// </summary>
        public static bool IsFriendlyTailTarget(Pawn actor, Pawn target)
        {
            if (actor == null || target == null)
            {
                return false;
            }

            // Checked before every other test, so a colony slave or prisoner is never friendly,
            // even if a later test would pass.
            if (target.IsSlaveOfColony || target.IsPrisonerOfColony)
            {
                return false;
            }

            if (target.IsColonist
                || target.HostFaction == Faction.OfPlayer
                || QuestUtility.IsQuestLodger(target))
            {
                return true;
            }

            if (target.Faction != null && target.Faction.RelationKindWith(Faction.OfPlayer) == FactionRelationKind.Ally)
            {
                return true;
            }

            return QuestUtility.InSameExtraFaction(actor, target, ExtraFactionType.HomeFaction)
                   || QuestUtility.InSameExtraFaction(actor, target, ExtraFactionType.VictimFaction);
        }

        /// <summary>
        /// Petting needs a friendly target. CanTailGrab refuses exactly those targets, so for one
        /// actor and target at most one of the two can succeed on the friendly test.
        /// </summary>
        public static bool CanPetTailDirectly(Pawn actor, Pawn target)
        {
            return CanPetTailSocially(actor, target)
                   && actor.CanReach(target, PathEndMode.ClosestTouch, Danger.Deadly);
        }

        /// <summary>
        /// The same checks as CanPetTailDirectly but for reach, since a social interaction only runs
        /// between pawns that are already near each other.
        /// </summary>
        public static bool CanPetTailSocially(Pawn actor, Pawn target)
        {
            return actor != null
                   && target != null
                   && target.RaceProps?.Humanlike == true
                   && actor != target
                   && HasUsableTail(target)
                   && IsFriendlyTailTarget(actor, target);
        }

        /// <summary>
        /// The carried pawn must be grabbed by the tail and must also be the very pawn in this
        /// actor's carry tracker. Any other pawn fails, even one that is grabbed by the tail.
        /// </summary>
        public static bool CanRipTailWhileCarrying(Pawn actor, Pawn carriedPawn)
        {
            return actor?.Drafted == true
                   && (actor.health?.capacities?.CapableOf(PawnCapacityDefOf.Manipulation) ?? false)
                   && carriedPawn != null
                   && IsTailGrabbed(carriedPawn)
                   && TryGetTailGrabbedCarriedPawn(actor, out var heldPawn)
                   && heldPawn == carriedPawn;
        }

        public static bool TryGetTailGrabbedPawn(Thing thing, out Pawn pawn)
        {
            pawn = thing as Pawn;
            return pawn != null && IsTailGrabbed(pawn);
        }

        /// <summary>
        /// A null carrier or an empty carry tracker yields a null thing, so the result is false and
        /// the out value is null.
        /// </summary>
        public static bool TryGetTailGrabbedCarriedPawn(Pawn carrier, out Pawn carriedPawn)
        {
            return TryGetTailGrabbedPawn(carrier?.carryTracker?.CarriedThing, out carriedPawn);
        }

        /// <summary>
        /// Returns false and adds nothing if the hediff is already there, so this path never stacks
        /// a second TailGrabbed hediff.
        /// </summary>
        public static bool TryAddTailGrabState(Pawn pawn)
        {
            if (pawn?.health == null || IsTailGrabbed(pawn))
            {
                return false;
            }

            pawn.health.AddHediff(TailGrabDefOf.TailGrabbed);
            return true;
        }

        public static void ClearTailGrabState(Pawn pawn)
        {
            if (pawn?.health?.hediffSet == null)
            {
                return;
            }

            // The loop runs backward because RemoveHediff shrinks the list; going forward would
            // skip the entry after each removed one. Every matching hediff is removed, not just
            // the first.
            for (var i = pawn.health.hediffSet.hediffs.Count - 1; i >= 0; i--)
            {
                var hediff = pawn.health.hediffSet.hediffs[i];
                if (hediff.def == TailGrabDefOf.TailGrabbed)
                {
                    pawn.health.RemoveHediff(hediff);
                }
            }
        }

        /// <summary>
        /// A friendly target returns false with an empty reason, without looking at any blocker.
        /// For any other target, the result is true only when no blocker is found, and then the
        /// reason is also empty.
        /// </summary>
        public static bool CanTailGrab(Pawn actor, Pawn target, out string reason)
        {
            if (IsFriendlyTailTarget(actor, target))
            {
                reason = string.Empty;
                Log.Message($"[TailGrab] CanTailGrab actor={actor?.LabelShort ?? "null"} target={target?.LabelShort ?? "null"} blocker=FriendlyOnlyPet");
                return false;
            }

            var blocker = GetTailGrabBlocker(actor, target);
            reason = GetTailGrabReason(blocker);
            Log.Message($"[TailGrab] CanTailGrab actor={actor?.LabelShort ?? "null"} target={target?.LabelShort ?? "null"} blocker={blocker}");
            return blocker == TailGrabBlocker.None;
        }

        /// <summary>
        /// Logging only. The success value is whatever the caller passes in.
        /// </summary>
        public static void DebugLogCarryAttempt(Pawn actor, Pawn target, bool success)
        {
            var holderText = target?.holdingOwner?.Owner?.ToStringSafe() ?? "null";
            Log.Message($"[TailGrab] TryStartCarry actor={actor?.LabelShort ?? "null"} target={target?.LabelShort ?? "null"} success={success} spawned={target?.Spawned.ToString() ?? "null"} carriedBy={target?.CarriedBy?.LabelShort ?? "null"} holder={holderText}");
        }

        /// <summary>
        /// If the clicked cell is valid, on the map and standable, it is used as is. Otherwise
        /// DropCellFinder searches nearby. A null map, or a search that finds nothing, gives
        /// IntVec3.Invalid, which callers must check.
        /// </summary>
        public static IntVec3 ResolveDropCell(Map map, IntVec3 clickedCell)
        {
            if (map == null)
            {
                return IntVec3.Invalid;
            }

            if (clickedCell.IsValid && clickedCell.InBounds(map) && clickedCell.Standable(map))
            {
                return clickedCell;
            }

            return DropCellFinder.TryFindDropSpotNear(clickedCell, map, out var spot, false, false)
                ? spot
                : IntVec3.Invalid;
        }

        /// <summary>
        /// Example: facing east (AsInt 1) with a child gives (0.24, 0, -0.08), and z then drops by
        /// 0.03 to -0.11.
        /// </summary>
        public static Vector3 GetTailGrabOffset(Rot4 rotation, bool isChild)
        {
            var index = rotation.AsInt;
            var offset = index >= 0 && index < TailGrabOffsetsByRotation.Length
                ? TailGrabOffsetsByRotation[index]
                : DefaultTailGrabOffset;
            if (isChild)
            {
                // Vector3 is a struct, so offset is a copy and this change leaves the shared table
                // untouched.
                offset.z -= ChildTailGrabOffsetZ;
            }

            return offset;
        }

        /// <summary>
        /// A null pawn is not a baby, so it gets the upright 180.
        /// </summary>
        public static float GetVictimVisualRoll(Pawn pawn)
        {
            if (pawn?.DevelopmentalStage.Baby() == true)
            {
                return BabyCarryAngle;
            }

            return UprightCarryAngle;
        }

        public static float GetVictimVisualFrontLayerOffset()
        {
            return CarryFrontLayerOffset;
        }

        /// <summary>
        /// Baby or Child stage gives the young thought. Adults, other stages and a null target all
        /// get the adult one. The release and pet-victim choosers below use the same split.
        /// </summary>
        public static ThoughtDef GetTailGrabMoodThought(Pawn target)
        {
            return target != null && target.DevelopmentalStage.Baby()
                   || (target != null && target.DevelopmentalStage == DevelopmentalStage.Child)
                ? TailGrabDefOf.TailGrabMoodYoung
                : TailGrabDefOf.TailGrabMoodAdult;
        }

        public static ThoughtDef GetTailGrabReleaseMoodThought(Pawn target)
        {
            return target != null && target.DevelopmentalStage.Baby()
                   || (target != null && target.DevelopmentalStage == DevelopmentalStage.Child)
                ? TailGrabDefOf.TailGrabMoodYoungRelease
                : TailGrabDefOf.TailGrabMoodAdultRelease;
        }

        public static ThoughtDef GetPetTailVictimMoodThought(Pawn target)
        {
            return target != null && target.DevelopmentalStage.Baby()
                   || (target != null && target.DevelopmentalStage == DevelopmentalStage.Child)
                ? TailGrabDefOf.TailGrabPetMoodVictimYoung
                : TailGrabDefOf.TailGrabPetMoodVictimAdult;
        }

        /// <summary>
        /// Checks actor conditions, then target conditions, and returns the first one that fails. A
        /// null actor reports ActorNotDrafted, and a null target reports TargetNotHumanlike. Reach
        /// and reservation run last, only when every other check has passed.
        /// </summary>
        private static TailGrabBlocker GetTailGrabBlocker(Pawn actor, Pawn target)
        {
            if (actor?.Drafted != true)
            {
                return TailGrabBlocker.ActorNotDrafted;
            }

            if (actor.RaceProps?.Humanlike != true)
            {
                return TailGrabBlocker.ActorNotHumanlike;
            }

            if (actor.health?.capacities?.CapableOf(PawnCapacityDefOf.Manipulation) != true)
            {
                return TailGrabBlocker.ActorCannotManipulate;
            }

            if (actor.carryTracker?.CarriedThing != null)
            {
                return TailGrabBlocker.ActorAlreadyCarrying;
            }

            if (target?.RaceProps?.Humanlike != true)
            {
                return TailGrabBlocker.TargetNotHumanlike;
            }

            if (actor == target)
            {
                return TailGrabBlocker.TargetSelf;
            }

            if (!HasUsableTail(target))
            {
                return TailGrabBlocker.TargetNoTail;
            }

            if (target.CarriedBy != null)
            {
                return TailGrabBlocker.TargetCarriedByOther;
            }

            if (!actor.CanReach(target, PathEndMode.ClosestTouch, Danger.Deadly))
            {
                return TailGrabBlocker.TargetUnreachable;
            }

            if (!actor.CanReserve(target, 1, -1, null, true))
            {
                return TailGrabBlocker.TargetUnreservable;
            }

            return TailGrabBlocker.None;
        }

        /// <summary>
        /// Maps each blocker to its translation key. None, or any value not listed, gives an empty
        /// string.
        /// </summary>
        private static string GetTailGrabReason(TailGrabBlocker blocker)
        {
            return blocker switch
            {
                TailGrabBlocker.ActorNotDrafted => "TailGrab_ActorNotDrafted".Translate(),
                TailGrabBlocker.ActorNotHumanlike => "TailGrab_ActorNotHumanlike".Translate(),
                TailGrabBlocker.ActorCannotManipulate => "TailGrab_ActorCannotManipulate".Translate(),
                TailGrabBlocker.ActorAlreadyCarrying => "TailGrab_ActorAlreadyCarrying".Translate(),
                TailGrabBlocker.TargetNotHumanlike => "TailGrab_TargetNotHumanlike".Translate(),
                TailGrabBlocker.TargetSelf => "TailGrab_TargetSelf".Translate(),
                TailGrabBlocker.TargetNoTail => "TailGrab_NoTail".Translate(),
                TailGrabBlocker.TargetCarriedByOther => "TailGrab_TargetCarriedByOther".Translate(),
                TailGrabBlocker.TargetUnreachable => "TailGrab_TargetUnreachable".Translate(),
                TailGrabBlocker.TargetUnreservable => "TailGrab_TargetUnreservable".Translate(),
                _ => string.Empty
            };
        }
    }
}
