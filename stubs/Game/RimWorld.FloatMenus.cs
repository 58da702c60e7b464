/*
 * Stand-in of the game's API (Verse, RimWorld): right-click float-menu options, their context and
 * the providers the game asks on a right-click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace Verse
{
    public enum MenuOptionPriority
    {
        Low = 1,
        Default = 4,
        High = 8
    }

    public class FloatMenuOption
    {
        public string Label;
        public Action action;
        public MenuOptionPriority Priority;

        public FloatMenuOption(string label, Action action, MenuOptionPriority priority = MenuOptionPriority.Default)
        {
            Label = label;
            this.action = action;
            Priority = priority;
        }

        /// <summary>
        /// An option with no action is shown greyed out and cannot be chosen.
        /// </summary>
        public bool Disabled => action == null;
    }
}

namespace RimWorld
{
    public class FloatMenuContext
    {
        public readonly List<Pawn> allSelectedPawns;
        public readonly Map map;
        public readonly IntVec3 ClickedCell;

        public FloatMenuContext(List<Pawn> selectedPawns, IntVec3 clickedCell, Map map)
        {
            allSelectedPawns = selectedPawns;
            ClickedCell = clickedCell;
            this.map = map;
        }

        public Pawn FirstSelectedPawn => allSelectedPawns.FirstOrDefault();

        public bool IsMultiselect => allSelectedPawns.Count > 1;

        public IEnumerable<Pawn> ClickedPawns => map.mapPawns.AllPawnsSpawned.Where(p => p.Position == ClickedCell);
    }

    public abstract class FloatMenuOptionProvider
    {
        protected abstract bool Drafted { get; }

        protected abstract bool Undrafted { get; }

        protected abstract bool Multiselect { get; }

        protected virtual bool RequiresManipulation => false;

        public bool Applies(FloatMenuContext context)
        {
            var pawn = context.FirstSelectedPawn;
            return pawn != null
                   && (Multiselect || !context.IsMultiselect)
                   && (pawn.Drafted ? Drafted : Undrafted)
                   && (!RequiresManipulation || pawn.health.capacities.CapableOf(PawnCapacityDefOf.Manipulation))
                   && AppliesInt(context);
        }

        protected virtual bool AppliesInt(FloatMenuContext context) => true;

        public IEnumerable<FloatMenuOption> GetOptions(FloatMenuContext context)
        {
            var single = GetSingleOption(context);
            if (single != null)
            {
                yield return single;
            }

            foreach (var pawn in context.ClickedPawns.ToList())
            {
                var option = GetSingleOptionFor(pawn, context);
                if (option != null)
                {
                    yield return option;
                }
            }
        }

        protected virtual FloatMenuOption GetSingleOption(FloatMenuContext context) => null;

        protected virtual FloatMenuOption GetSingleOptionFor(Pawn clickedPawn, FloatMenuContext context) => null;
    }

    public static class FloatMenuMakerMap
    {
        /// <summary>
        /// One of each provider class found in the loaded assemblies.
        /// </summary>
        public static readonly List<FloatMenuOptionProvider> providers = new List<FloatMenuOptionProvider>();

        public static List<FloatMenuOption> GetOptions(List<Pawn> selectedPawns, IntVec3 clickedCell)
        {
            var context = new FloatMenuContext(selectedPawns, clickedCell, selectedPawns[0].Map);
            return providers.Where(p => p.Applies(context)).SelectMany(p => p.GetOptions(context))
                .OrderByDescending(o => o.Priority).ToList();
        }
    }

    public static class FloatMenuUtility
    {
        /// <summary>
        /// The game marks the option as an ordered task here; the stand-in has nothing to mark.
        /// </summary>
        public static FloatMenuOption DecoratePrioritizedTask(FloatMenuOption option, Pawn pawn, LocalTargetInfo target, string reservedText = "ReservedBy") => option;
    }
}
