/*
 * Stand-in of the game's API (Verse.AI): targets, reach over the map grid, reservations, jobs and
 * a job tracker that runs a job's driver toil by toil on ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Verse.AI;

namespace Verse
{
    public struct LocalTargetInfo
    {
        private readonly Thing thingInt;
        private readonly IntVec3 cellInt;

        public LocalTargetInfo(Thing thing)
        {
            thingInt = thing;
            cellInt = IntVec3.Invalid;
        }

        public LocalTargetInfo(IntVec3 cell)
        {
            thingInt = null;
            cellInt = cell;
        }

        public Thing Thing => thingInt;

        public bool HasThing => thingInt != null;

        public IntVec3 Cell => thingInt?.Position ?? cellInt;

        public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo(thing);

        public static implicit operator LocalTargetInfo(IntVec3 cell) => new LocalTargetInfo(cell);
    }

    public enum ThingRequestGroup
    {
        Pawn
    }

    public struct ThingRequest
    {
        public ThingRequestGroup group;

        public static ThingRequest ForGroup(ThingRequestGroup group) => new ThingRequest { group = group };
    }

    public struct TraverseParms
    {
        public Pawn pawn;
        public Danger maxDanger;

        public static TraverseParms For(Pawn pawn, Danger maxDanger = Danger.Deadly) => new TraverseParms { pawn = pawn, maxDanger = maxDanger };
    }

    public static class GenClosest
    {
        public static Thing ClosestThingReachable(IntVec3 root, Map map, ThingRequest thingReq, PathEndMode peMode, TraverseParms traverseParams, float maxDistance = 9999f, Predicate<Thing> validator = null)
        {
            // thingReq is ignored and only spawned pawns are searched, whereas the game searches
            // the things of the requested group.
            return map.mapPawns.AllPawnsSpawned
                .Where(t => Distance(root, t.Position) <= maxDistance
                            && traverseParams.pawn.CanReach(t, peMode, traverseParams.maxDanger)
                            && (validator == null || validator(t)))
                .OrderBy(t => Distance(root, t.Position))
                .FirstOrDefault();
        }

        private static float Distance(IntVec3 a, IntVec3 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z));
    }
}

namespace Verse.AI
{
    public enum PathEndMode
    {
        OnCell,
        Touch,
        ClosestTouch
    }

    public enum Danger
    {
        None,
        Some,
        Deadly
    }

    public enum TargetIndex
    {
        None,
        A,
        B,
        C
    }

    public enum JobCondition
    {
        Ongoing,
        Succeeded,
        Incompletable,
        InterruptForced
    }

    public enum ToilCompleteMode
    {
        Instant,
        Delay,
        PatherArrival,
        Never
    }

    public enum JobTag
    {
        NoTag
    }

    public static class ReachabilityUtility
    {
        /// <summary>
        /// A spawned pawn reaches a spawned target or a cell when a walk over standable cells
        /// ends on the cell (OnCell) or beside it (touch modes).
        /// </summary>
        public static bool CanReach(this Pawn pawn, LocalTargetInfo dest, PathEndMode peMode, Danger maxDanger)
        {
            // maxDanger is ignored and the walk moves in four directions only, while the game's
            // pathing weighs danger and also takes diagonal steps.
            return pawn.Spawned && (!dest.HasThing || dest.Thing.Spawned) && NextStep(pawn.Map, pawn.Position, dest.Cell, peMode).IsValid;
        }

        public static bool Touches(IntVec3 cell, IntVec3 dest, PathEndMode peMode)
        {
            return peMode == PathEndMode.OnCell ? cell == dest : Math.Max(Math.Abs(cell.x - dest.x), Math.Abs(cell.z - dest.z)) <= 1;
        }

        /// <summary>
        /// The first step of a shortest walk from 'from' to a cell that ends the walk, 'from' itself
        /// when it already does, or Invalid when no walk exists.
        /// </summary>
        public static IntVec3 NextStep(Map map, IntVec3 from, IntVec3 dest, PathEndMode peMode)
        {
            var cameFrom = new Dictionary<IntVec3, IntVec3> { { from, from } };
            var open = new Queue<IntVec3>();
            open.Enqueue(from);
            while (open.Count > 0)
            {
                var cell = open.Dequeue();
                if (Touches(cell, dest, peMode))
                {
                    while (cameFrom[cell] != from && cell != from)
                    {
                        cell = cameFrom[cell];
                    }

                    return cell;
                }

                foreach (var next in new[] { new IntVec3(cell.x + 1, 0, cell.z), new IntVec3(cell.x - 1, 0, cell.z), new IntVec3(cell.x, 0, cell.z + 1), new IntVec3(cell.x, 0, cell.z - 1) })
                {
                    if (next.Standable(map) && !cameFrom.ContainsKey(next))
                    {
                        cameFrom[next] = cell;
                        open.Enqueue(next);
                    }
                }
            }

            return IntVec3.Invalid;
        }
    }

    public class ReservationManager
    {
        private readonly List<(Pawn claimant, Thing target)> reservations = new List<(Pawn, Thing)>();

        public bool ReservedByOther(Thing target, Pawn claimant) => reservations.Any(r => r.target == target && r.claimant != claimant);

        public bool CanReserve(Pawn claimant, LocalTargetInfo target, int maxPawns, bool ignoreOtherReservations)
        {
            return claimant.Spawned
                   && (!target.HasThing || (target.Thing.Spawned && target.Thing.Map == claimant.Map))
                   && (ignoreOtherReservations || !target.HasThing || reservations.Count(r => r.target == target.Thing && r.claimant != claimant) < maxPawns);
        }

        public bool Reserve(Pawn claimant, LocalTargetInfo target, int maxPawns, bool errorOnFailed)
        {
            if (!CanReserve(claimant, target, maxPawns, false))
            {
                if (errorOnFailed)
                {
                    Log.Error($"{claimant.LabelShort} could not reserve {target.Thing?.ToString() ?? target.Cell.ToString()}");
                }

                return false;
            }

            if (target.HasThing)
            {
                // A cell target is accepted but recorded nowhere, so cells are never reserved
                // here, unlike in the game.
                reservations.Add((claimant, target.Thing));
            }

            return true;
        }

        public void ReleaseAllClaimedBy(Pawn claimant) => reservations.RemoveAll(r => r.claimant == claimant);
    }

    public static class ReservationUtility
    {
        public static bool CanReserve(this Pawn p, LocalTargetInfo target, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool ignoreOtherReservations = false)
        {
            // stackCount and layer are ignored here, while the game reserves by stack count and by
            // layer.
            return p.Map != null && p.Map.reservationManager.CanReserve(p, target, maxPawns, ignoreOtherReservations);
        }

        public static bool Reserve(this Pawn p, LocalTargetInfo target, Job job, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool errorOnFailed = true)
        {
            return p.Map != null && p.Map.reservationManager.Reserve(p, target, maxPawns, errorOnFailed);
        }
    }

    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA;
        public int count = -1;

        /// <summary>
        /// Only targetA exists in this stub, and B and C give an empty target, whereas the game's
        /// Job also holds targetB and targetC.
        /// </summary>
        public LocalTargetInfo GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : default;
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA) => new Job { def = def, targetA = targetA };
    }

    public interface IJobEndable
    {
        Pawn GetActor();

        void AddEndCondition(Func<JobCondition> newEndCondition);
    }

    public class Toil : IJobEndable
    {
        public Pawn actor;
        public string debugName;
        public Action initAction;
        public Action tickAction;
        public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
        public int defaultDuration;
        public TargetIndex gotoIndex;
        public PathEndMode gotoMode;
        public readonly List<Func<JobCondition>> endConditions = new List<Func<JobCondition>>();

        public Pawn GetActor() => actor;

        public void AddEndCondition(Func<JobCondition> newEndCondition) => endConditions.Add(newEndCondition);
    }

    public static class ToilMaker
    {
        public static Toil MakeToil(string debugName = "MakeToil") => new Toil { debugName = debugName };
    }

    public static class Toils_Goto
    {
        public static Toil GotoThing(TargetIndex ind, PathEndMode peMode) => GotoCell(ind, peMode);

        public static Toil GotoCell(TargetIndex ind, PathEndMode peMode)
        {
            return new Toil { debugName = "Goto", defaultCompleteMode = ToilCompleteMode.PatherArrival, gotoIndex = ind, gotoMode = peMode };
        }
    }

    public static class Toils_General
    {
        public static Toil Wait(int ticks, TargetIndex face = TargetIndex.None)
        {
            // The face argument is ignored here; in the game the waiting pawn turns to face that
            // target.
            return new Toil { debugName = "Wait", defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = ticks };
        }

        public static Toil Do(Action action) => new Toil { debugName = "Do", initAction = action };
    }

    public static class ToilEffects
    {
        /// <summary>
        /// The progress bar is drawn by the game; the stand-in has no renderer for it.
        /// </summary>
        public static Toil WithProgressBarToilDelay(this Toil toil, TargetIndex ind, int toilDuration = -1) => toil;
    }

    public static class ToilFailConditions
    {
        public static T FailOn<T>(this T f, Func<bool> condition) where T : IJobEndable
        {
            f.AddEndCondition(() => condition() ? JobCondition.Incompletable : JobCondition.Ongoing);
            return f;
        }

        public static T FailOnDestroyedOrNull<T>(this T f, TargetIndex ind) where T : IJobEndable
        {
            return f.FailOn(() => Target(f, ind) is not { Destroyed: false });
        }

        public static T FailOnDespawnedOrNull<T>(this T f, TargetIndex ind) where T : IJobEndable
        {
            return f.FailOn(() => Target(f, ind) is not { Spawned: true });
        }

        public static T FailOnSomeonePhysicallyInteracting<T>(this T f, TargetIndex ind) where T : IJobEndable
        {
            return f.FailOn(() => Target(f, ind) is { Spawned: true } t && t.Map.reservationManager.ReservedByOther(t, f.GetActor()));
        }

        public static T FailOnCannotTouch<T>(this T f, TargetIndex ind, PathEndMode peMode) where T : IJobEndable
        {
            return f.FailOn(() => !ReachabilityUtility.Touches(f.GetActor().Position, f.GetActor().jobs.curJob.GetTarget(ind).Cell, peMode));
        }

        private static Thing Target(IJobEndable f, TargetIndex ind) => f.GetActor().jobs.curJob?.GetTarget(ind).Thing;
    }

    public abstract class JobDriver : IJobEndable
    {
        public Pawn pawn;
        public Job job;
        internal bool ended;
        private List<Toil> toils;
        private int curToilIndex = -1;
        private int ticksLeftThisToil;
        private readonly List<Func<JobCondition>> globalFailConditions = new List<Func<JobCondition>>();

        public Thing TargetThingA => job.targetA.Thing;

        public abstract bool TryMakePreToilReservations(bool errorOnFailed);

        protected abstract IEnumerable<Toil> MakeNewToils();

        public Pawn GetActor() => pawn;

        public void AddEndCondition(Func<JobCondition> newEndCondition) => globalFailConditions.Add(newEndCondition);

        public void EndJobWith(JobCondition condition)
        {
            if (!ended)
            {
                pawn.jobs.EndCurrentJob(condition);
            }
        }

        internal void SetupToils()
        {
            toils = MakeNewToils().ToList();
            toils.ForEach(t => t.actor = pawn);
        }

        /// <summary>
        /// Starts the next toil: past the last one the job has succeeded; otherwise the end
        /// conditions are checked, the init action runs and an instant or already-arrived toil
        /// moves straight on.
        /// </summary>
        internal void ReadyForNextToil()
        {
            if (ended)
            {
                return;
            }

            curToilIndex++;
            if (curToilIndex >= toils.Count)
            {
                EndJobWith(JobCondition.Succeeded);
                return;
            }

            if (CheckEndOrFail())
            {
                return;
            }

            var toil = toils[curToilIndex];
            ticksLeftThisToil = toil.defaultDuration;
            toil.initAction?.Invoke();
            if (!ended && (toil.defaultCompleteMode == ToilCompleteMode.Instant || (toil.defaultCompleteMode == ToilCompleteMode.PatherArrival && Arrived(toil))))
            {
                ReadyForNextToil();
            }
        }

        internal void DriverTick()
        {
            if (CheckEndOrFail())
            {
                return;
            }

            var toil = toils[curToilIndex];
            toil.tickAction?.Invoke();
            if (ended)
            {
                return;
            }

            if (toil.defaultCompleteMode == ToilCompleteMode.Delay && --ticksLeftThisToil <= 0)
            {
                ReadyForNextToil();
            }
            else if (toil.defaultCompleteMode == ToilCompleteMode.PatherArrival)
            {
                var step = ReachabilityUtility.NextStep(pawn.Map, pawn.Position, job.GetTarget(toil.gotoIndex).Cell, toil.gotoMode);
                if (!step.IsValid)
                {
                    EndJobWith(JobCondition.Incompletable);
                    return;
                }

                // The pawn moves one whole cell per tick here, while the game moves it at its move
                // speed over several ticks per cell.
                pawn.Position = step;
                if (Arrived(toil))
                {
                    ReadyForNextToil();
                }
            }
        }

        private bool Arrived(Toil toil) => ReachabilityUtility.Touches(pawn.Position, job.GetTarget(toil.gotoIndex).Cell, toil.gotoMode);

        private bool CheckEndOrFail()
        {
            foreach (var condition in globalFailConditions.Concat(toils[curToilIndex].endConditions))
            {
                var result = condition();
                if (result != JobCondition.Ongoing)
                {
                    EndJobWith(result);
                    return true;
                }
            }

            return false;
        }
    }

    public class Pawn_JobTracker
    {
        public Job curJob;
        public JobDriver curDriver;
        private readonly Pawn pawn;

        public Pawn_JobTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public bool TryTakeOrderedJob(Job job, JobTag tag = JobTag.NoTag)
        {
            EndCurrentJob(JobCondition.InterruptForced);
            curJob = job;
            curDriver = (JobDriver)Activator.CreateInstance(job.def.driverClass);
            curDriver.pawn = pawn;
            curDriver.job = job;
            // Starts and ends are written to the log here, which the game does not do; the host
            // tests read these lines.
            Log.Message($"{pawn.LabelShort} starts {job.def.defName}: {job.def.reportString.Replace("TargetA", (job.targetA.Thing as Pawn)?.LabelShort)}");
            if (!curDriver.TryMakePreToilReservations(true))
            {
                EndCurrentJob(JobCondition.Incompletable);
                return false;
            }

            curDriver.SetupToils();
            curDriver.ReadyForNextToil();
            return true;
        }

        /// <summary>
        /// Releases the pawn's reservations, and sets down what it carries unless the job's def
        /// keeps it carried afterwards.
        /// </summary>
        public void EndCurrentJob(JobCondition condition)
        {
            if (curJob == null)
            {
                return;
            }

            var job = curJob;
            curDriver.ended = true;
            // The pawn is left without a job afterwards, unlike the game, whose EndCurrentJob by
            // default looks for a new job.
            curJob = null;
            curDriver = null;
            pawn.Map?.reservationManager.ReleaseAllClaimedBy(pawn);
            if (!job.def.carryThingAfterJob && pawn.carryTracker.CarriedThing != null && pawn.Spawned)
            {
                pawn.carryTracker.TryDropCarriedThing(pawn.Position, ThingPlaceMode.Near, out _);
            }

            Log.Message($"{pawn.LabelShort} ends {job.def.defName}: {condition}");
        }

        public void JobTrackerTick() => curDriver?.DriverTick();
    }
}
