/*
 * Stand-in of the game's API (Verse): a grid map, things and pawns with race, stage, faction,
 * guest status, health with body parts and hediffs, needs, a carry tracker and the renderer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse
{
    public interface IThingHolder
    {
    }

    /// <summary>
    /// Only Vanish exists in this stub, while RimWorld's DestroyMode also has other modes such as
    /// KillFinalize and Deconstruct.
    /// </summary>
    public enum DestroyMode
    {
        Vanish
    }

    public enum ThingPlaceMode
    {
        Direct,
        Near
    }

    public enum DevelopmentalStage
    {
        None = 0,
        Newborn = 1,
        Baby = 2,
        Child = 4,
        Adult = 8
    }

    public static class DevelopmentalStageExtensions
    {
        public static bool Baby(this DevelopmentalStage stage) => stage == DevelopmentalStage.Newborn || stage == DevelopmentalStage.Baby;
    }

    public class Map
    {
        public readonly IntVec3 Size;
        public readonly HashSet<IntVec3> walls = new HashSet<IntVec3>();
        public readonly MapPawns mapPawns = new MapPawns();
        public readonly ReservationManager reservationManager = new ReservationManager();

        public Map(int width, int height)
        {
            Size = new IntVec3(width, 1, height);
        }
    }

    public class MapPawns
    {
        public readonly List<Pawn> AllPawnsSpawned = new List<Pawn>();
    }

    public class ThingOwner
    {
        private readonly List<Thing> things = new List<Thing>();

        public ThingOwner(IThingHolder owner)
        {
            Owner = owner;
        }

        public IThingHolder Owner { get; }

        public Thing First => things.FirstOrDefault();

        public bool TryAdd(Thing thing)
        {
            if (thing.holdingOwner != null || thing.Spawned)
            {
                return false;
            }

            things.Add(thing);
            thing.holdingOwner = this;
            return true;
        }

        public bool Remove(Thing thing)
        {
            if (!things.Remove(thing))
            {
                return false;
            }

            thing.holdingOwner = null;
            return true;
        }
    }

    public class Thing
    {
        public ThingOwner holdingOwner;
        private IntVec3 positionInt = IntVec3.Invalid;
        private Map mapInt;

        public bool Spawned => mapInt != null;

        public Map Map => mapInt;

        /// <summary>
        /// Only a carry tracker is followed to find the held map here, whereas RimWorld walks the
        /// whole chain of parent holders up to the root map.
        /// </summary>
        public Map MapHeld => mapInt ?? (ParentHolder as Pawn_CarryTracker)?.pawn.MapHeld;

        public bool Destroyed { get; set; }

        public IThingHolder ParentHolder => holdingOwner?.Owner;

        /// <summary>
        /// A carried thing stands where its carrier stands.
        /// </summary>
        public IntVec3 Position
        {
            get => ParentHolder is Pawn_CarryTracker carrier ? carrier.pawn.Position : positionInt;
            set => positionInt = value;
        }

        public virtual void SpawnSetup(Map map, IntVec3 cell)
        {
            mapInt = map;
            positionInt = cell;
        }

        public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            mapInt = null;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 cell, Map map)
        {
            thing.SpawnSetup(map, cell);
            return thing;
        }
    }

    public class RaceProperties
    {
        public bool Humanlike;
        public readonly List<BodyPartRecord> body = new List<BodyPartRecord>();
    }

    public class Pawn : Thing
    {
        public string Name;
        public RaceProperties RaceProps = new RaceProperties();
        public DevelopmentalStage DevelopmentalStage = DevelopmentalStage.Adult;
        public Faction Faction;
        public Faction HostFaction;
        public bool IsPrisoner;
        public bool IsSlave;
        public bool Drafted;
        public Rot4 Rotation = Rot4.South;
        public readonly Dictionary<ExtraFactionType, Faction> extraFactions = new Dictionary<ExtraFactionType, Faction>();
        public readonly Pawn_HealthTracker health;
        public readonly Pawn_NeedsTracker needs;
        public readonly Pawn_CarryTracker carryTracker;
        public readonly Pawn_JobTracker jobs;
        public readonly Pawn_RotationTracker rotationTracker;
        public readonly Pawn_DrawTracker Drawer;
        public readonly Pawn_InteractionsTracker interactions;

        public Pawn(string name, bool humanlike)
        {
            Name = name;
            RaceProps.Humanlike = humanlike;
            health = new Pawn_HealthTracker(this);
            needs = new Pawn_NeedsTracker { mood = humanlike ? new Need_Mood() : null };
            carryTracker = new Pawn_CarryTracker(this);
            jobs = new Pawn_JobTracker(this);
            rotationTracker = new Pawn_RotationTracker(this);
            Drawer = new Pawn_DrawTracker(this);
            interactions = humanlike ? new Pawn_InteractionsTracker(this) : null;
        }

        public string LabelShort => Name;

        /// <summary>
        /// Always false in this stub, unlike RimWorld, where it reflects the pawn's mental state
        /// handler.
        /// </summary>
        public bool InMentalState => false;

        public bool IsColonist => Faction == Faction.OfPlayer && RaceProps.Humanlike && !IsSlave;

        public bool IsPrisonerOfColony => IsPrisoner && HostFaction == Faction.OfPlayer;

        public bool IsSlaveOfColony => IsSlave && Faction == Faction.OfPlayer;

        public Pawn CarriedBy => (ParentHolder as Pawn_CarryTracker)?.pawn;

        public Vector3 DrawPos => Position.ToVector3Shifted();

        public override void SpawnSetup(Map map, IntVec3 cell)
        {
            base.SpawnSetup(map, cell);
            map.mapPawns.AllPawnsSpawned.Add(this);
        }

        public override void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            var map = Map;
            jobs.EndCurrentJob(JobCondition.InterruptForced);
            map.mapPawns.AllPawnsSpawned.Remove(this);
            base.DeSpawn(mode);
        }

        public void Tick()
        {
            jobs.JobTrackerTick();
            needs.mood?.thoughts.memories.MemoriesTick();
            interactions?.TryInteractRandomly();
        }

        /// <summary>
        /// The damage's own injury lands on the part hit, with the damage amount as its severity.
        /// </summary>
        public void TakeDamage(DamageInfo dinfo)
        {
            // Armor penetration, angle and instigator are ignored here, whereas RimWorld sends
            // damage through the damage def's worker, with armor and body-part choice.
            health.AddHediff(dinfo.Def.hediff, dinfo.HitPart).Severity = dinfo.Amount;
        }

        public override string ToString() => Name;
    }

    public static class PawnUtility
    {
        public static bool IsCarryingPawn(this Pawn pawn, Pawn carryPawn = null)
        {
            return pawn.carryTracker.CarriedThing is Pawn carried && (carryPawn == null || carried == carryPawn);
        }
    }

    public struct DamageInfo
    {
        public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f, Thing instigator = null, BodyPartRecord hitPart = null)
        {
            Def = def;
            Amount = amount;
            ArmorPenetration = armorPenetration;
            Angle = angle;
            Instigator = instigator;
            HitPart = hitPart;
        }

        public DamageDef Def { get; }
        public float Amount { get; }
        public float ArmorPenetration { get; }
        public float Angle { get; }
        public Thing Instigator { get; }
        public BodyPartRecord HitPart { get; }
    }

    public class BodyPartRecord
    {
        public BodyPartDef def;
        public string customLabel;

        public string Label => customLabel ?? def?.label;

        public string LabelCap => Label?.CapitalizeFirst();
    }

    public class Hediff
    {
        public HediffDef def;
        public BodyPartRecord Part;
        public float Severity = 1f;

        public override string ToString() => Part == null ? def.label : $"{def.label} ({Part.Label}, {Severity:0.##})";
    }

    public class HediffSet
    {
        public readonly List<Hediff> hediffs = new List<Hediff>();
        private readonly Pawn pawn;

        public HediffSet(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public bool HasHediff(HediffDef def) => hediffs.Any(h => h.def == def);

        public IEnumerable<BodyPartRecord> GetNotMissingParts()
        {
            return pawn.RaceProps.body.Where(part => !hediffs.Any(h => h.def == HediffDefOf.MissingBodyPart && h.Part == part));
        }
    }

    public class PawnCapacitiesHandler
    {
        private readonly Pawn pawn;

        public PawnCapacitiesHandler(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public bool CapableOf(PawnCapacityDef capacity)
        {
            // Being capable means only that a body part with the capacity's partDefName is not
            // missing; RimWorld instead computes a capacity level from part efficiencies and
            // hediffs.
            return capacity.partDefName == null || pawn.health.hediffSet.GetNotMissingParts().Any(p => p.def.defName == capacity.partDefName);
        }
    }

    public class Pawn_HealthTracker
    {
        public readonly HediffSet hediffSet;
        public readonly PawnCapacitiesHandler capacities;

        public Pawn_HealthTracker(Pawn pawn)
        {
            hediffSet = new HediffSet(pawn);
            capacities = new PawnCapacitiesHandler(pawn);
        }

        public Hediff AddHediff(HediffDef def, BodyPartRecord part = null)
        {
            var hediff = new Hediff { def = def, Part = part };
            hediffSet.hediffs.Add(hediff);
            return hediff;
        }

        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);
    }

    public class Pawn_NeedsTracker
    {
        public Need_Mood mood;
    }

    public class Pawn_CarryTracker : IThingHolder
    {
        public readonly Pawn pawn;
        public readonly ThingOwner innerContainer;

        public Pawn_CarryTracker(Pawn pawn)
        {
            this.pawn = pawn;
            innerContainer = new ThingOwner(this);
        }

        public Thing CarriedThing => innerContainer.First;

        public bool TryStartCarry(Thing item) => CarriedThing == null && innerContainer.TryAdd(item);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryDropCarriedThing(IntVec3 dropLoc, ThingPlaceMode mode, out Thing resultingThing, Action<Thing, int> placedAction = null)
        {
            return TryDropCarriedThing(dropLoc, 1, mode, out resultingThing, placedAction);
        }

        /// <summary>
        /// Direct puts the thing on the cell itself; Near takes the closest standable cell.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryDropCarriedThing(IntVec3 dropLoc, int count, ThingPlaceMode mode, out Thing resultingThing, Action<Thing, int> placedAction = null)
        {
            resultingThing = CarriedThing;
            var map = pawn.Map;
            IntVec3 cell = dropLoc;
            if (resultingThing == null || map == null
                || (mode == ThingPlaceMode.Direct ? !dropLoc.Standable(map) : !RimWorld.DropCellFinder.TryFindDropSpotNear(dropLoc, map, out cell, false, false)))
            {
                return false;
            }

            // Whatever count is, the whole carried thing leaves the container and count only
            // reaches placedAction; RimWorld's carry tracker drops just count items of a stack and
            // keeps the rest carried.
            innerContainer.Remove(resultingThing);
            GenSpawn.Spawn(resultingThing, cell, map);
            placedAction?.Invoke(resultingThing, count);
            return true;
        }

        public override string ToString() => $"{pawn.LabelShort}'s carry tracker";
    }

    public class Pawn_RotationTracker
    {
        private readonly Pawn pawn;

        public Pawn_RotationTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public void FaceTarget(LocalTargetInfo target)
        {
            var dx = target.Cell.x - pawn.Position.x;
            var dz = target.Cell.z - pawn.Position.z;
            if (dx == 0 && dz == 0)
            {
                return;
            }

            pawn.Rotation = Math.Abs(dx) > Math.Abs(dz) ? (dx > 0 ? Rot4.East : Rot4.West) : (dz > 0 ? Rot4.North : Rot4.South);
        }
    }

    public class Pawn_DrawTracker
    {
        public readonly PawnRenderer renderer;

        public Pawn_DrawTracker(Pawn pawn)
        {
            renderer = new PawnRenderer(pawn);
        }
    }

    [Flags]
    public enum PawnRenderFlags
    {
        None = 0
    }

    public class PawnRenderer
    {
        private readonly Pawn pawn;

        public PawnRenderer(Pawn pawn)
        {
            this.pawn = pawn;
        }

        /// <summary>
        /// The stand-in has no downed or lying pawns, so every body is drawn upright.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float BodyAngle(PawnRenderFlags flags)
        {
            return 0f;
        }
    }

    public static class PawnRenderUtility
    {
        /// <summary>
        /// Puts a carried thing just behind the carrier when it faces north, else just in front.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CalculateCarriedDrawPos(Pawn pawn, Thing carriedThing, ref Vector3 carryDrawPos)
        {
            carryDrawPos.y += pawn.Rotation == Rot4.North ? -0.05f : 0.05f;
        }
    }
}
