/*
 * Stand-in of the game's API (RimWorld): factions, quest extra factions, thoughts and memories,
 * interactions, joy givers, the game's own defs the mod takes, and drop cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public enum FactionRelationKind
    {
        Hostile,
        Neutral,
        Ally
    }

    public class Faction
    {
        public static readonly Faction OfPlayer = new Faction("殖民地", FactionRelationKind.Ally);

        public readonly string Name;
        private readonly FactionRelationKind kindWithPlayer;

        public Faction(string name, FactionRelationKind kindWithPlayer)
        {
            Name = name;
            this.kindWithPlayer = kindWithPlayer;
        }

        public FactionRelationKind RelationKindWith(Faction other)
        {
            if (other == this)
            {
                return FactionRelationKind.Ally;
            }

            // Between two factions where neither is the player's, this stub always answers
            // Neutral, while the game looks up the relation those two factions hold.
            return other == OfPlayer || this == OfPlayer ? (other == OfPlayer ? kindWithPlayer : other.kindWithPlayer) : FactionRelationKind.Neutral;
        }

        public override string ToString() => Name;
    }

    public enum ExtraFactionType
    {
        HomeFaction,
        MiniFaction,
        VictimFaction
    }

    public static class QuestUtility
    {
        public static bool IsQuestLodger(Pawn p) => p.extraFactions.ContainsKey(ExtraFactionType.HomeFaction);

        public static bool InSameExtraFaction(Pawn p1, Pawn p2, ExtraFactionType type)
        {
            return p1.extraFactions.TryGetValue(type, out var f1) && p2.extraFactions.TryGetValue(type, out var f2) && f1 == f2;
        }
    }

    public class ThoughtStage
    {
        public string label;
        public string description;
        public float baseMoodEffect;
        public float baseOpinionOffset;
    }

    public class ThoughtDef : Def
    {
        public Type thoughtClass = typeof(Thought_Memory);
        public float durationDays;
        public int stackLimit = 1;
        public List<ThoughtStage> stages = new List<ThoughtStage>();
    }

    public class Thought_Memory
    {
        public ThoughtDef def;
        public Pawn otherPawn;
        public int age;

        public override string ToString()
        {
            var stage = def.stages.FirstOrDefault();
            var effect = stage == null ? "" : stage.baseOpinionOffset != 0f ? $" opinion {stage.baseOpinionOffset:+0;-0}" : $" mood {stage.baseMoodEffect:+0;-0}";
            return $"{stage?.label ?? def.label}{effect}{(otherPawn == null ? "" : $" (with {otherPawn.LabelShort})")}";
        }
    }

    public class Thought_MemorySocial : Thought_Memory
    {
    }

    public class Need_Mood
    {
        public readonly ThoughtHandler thoughts = new ThoughtHandler();
    }

    public class ThoughtHandler
    {
        public readonly MemoryThoughtHandler memories = new MemoryThoughtHandler();
    }

    public class MemoryThoughtHandler
    {
        public readonly List<Thought_Memory> Memories = new List<Thought_Memory>();

        /// <summary>
        /// Past the def's stack limit for the same other pawn, the oldest such memory goes.
        /// </summary>
        public void TryGainMemory(ThoughtDef def, Pawn otherPawn = null)
        {
            var same = Memories.Where(m => m.def == def && m.otherPawn == otherPawn).ToList();
            if (same.Count >= def.stackLimit)
            {
                Memories.Remove(same.OrderByDescending(m => m.age).First());
            }

            var memory = (Thought_Memory)Activator.CreateInstance(def.thoughtClass);
            memory.def = def;
            memory.otherPawn = otherPawn;
            Memories.Add(memory);
        }

        public void RemoveMemoriesOfDef(ThoughtDef def) => Memories.RemoveAll(m => m.def == def);

        public void MemoriesTick()
        {
            Memories.ForEach(m => m.age++);
            Memories.RemoveAll(m => m.age > m.def.durationDays * 60000f);
        }
    }

    public class InteractionDef : Def
    {
        public Type workerClass = typeof(InteractionWorker);
        private InteractionWorker workerInt;

        public InteractionWorker Worker => workerInt ??= (InteractionWorker)Activator.CreateInstance(workerClass);
    }

    public class InteractionWorker
    {
        public virtual float RandomSelectionWeight(Pawn initiator, Pawn recipient) => 0f;

        public virtual void Interacted(Pawn initiator, Pawn recipient, List<RulePackDef> extraSentencePacks, out string letterText, out string letterLabel, out LetterDef letterDef, out LookTargets lookTargets)
        {
            letterText = null;
            letterLabel = null;
            letterDef = null;
            lookTargets = null;
        }
    }

    public class LookTargets
    {
    }

    public static class SocialInteractionUtility
    {
        /// <summary>
        /// Only spawned, humanlike pawns that have a faction and are not in a mental state are
        /// checked here; the game also refuses downed or sleeping pawns.
        /// </summary>
        public static bool CanInitiateRandomInteraction(Pawn p) => p.Spawned && p.RaceProps.Humanlike && !p.InMentalState && p.Faction != null;

        public static bool CanReceiveRandomInteraction(Pawn p) => p.Spawned && p.RaceProps.Humanlike;
    }

    public class Pawn_InteractionsTracker
    {
        /// <summary>
        /// Ticks a pawn waits after one interaction before it starts another.
        /// </summary>
        private const int InteractionInterval = 120;
        private const float MaxInteractRange = 6f;

        private readonly Pawn pawn;
        private int lastInteractionTick = -9999;

        public Pawn_InteractionsTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        /// <summary>
        /// The game's own random interactions (chitchat and the like) are not part of the
        /// stand-in, so its own attempt never succeeds.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryInteractRandomly()
        {
            return false;
        }

        public bool CanInteractNowWith(Pawn recipient, InteractionDef interactionDef = null)
        {
            return recipient != pawn && pawn.Spawned && recipient.Spawned && recipient.Map == pawn.Map
                   && Math.Max(Math.Abs(recipient.Position.x - pawn.Position.x), Math.Abs(recipient.Position.z - pawn.Position.z)) <= MaxInteractRange;
        }

        public bool TryInteractWith(Pawn recipient, InteractionDef intDef)
        {
            if (!CanInteractNowWith(recipient, intDef) || Find.TickManager.TicksGame < lastInteractionTick + InteractionInterval)
            {
                return false;
            }

            lastInteractionTick = Find.TickManager.TicksGame;
            intDef.Worker.Interacted(pawn, recipient, new List<RulePackDef>(), out _, out _, out _, out _);
            Log.Message($"{pawn.LabelShort} -> {recipient.LabelShort}: {intDef.label}");
            return true;
        }
    }

    public class JoyKindDef : Def
    {
    }

    public class JoyGiverDef : Def
    {
        public Type giverClass;
        public JobDef jobDef;
        public JoyKindDef joyKind;
        public float baseChance;
        private JoyGiver workerInt;

        public JoyGiver Worker => workerInt ??= CreateWorker();

        private JoyGiver CreateWorker()
        {
            var worker = (JoyGiver)Activator.CreateInstance(giverClass);
            worker.def = this;
            return worker;
        }
    }

    public abstract class JoyGiver
    {
        public JoyGiverDef def;

        public abstract Job TryGiveJob(Pawn pawn);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefOfAttribute : Attribute
    {
    }

    public static class DefOfHelper
    {
        /// <summary>
        /// Set by the loader once it starts binding [DefOf] fields.
        /// </summary>
        public static bool BindingStarted;

        public static void EnsureInitializedInCtor(Type defOf)
        {
            if (!BindingStarted)
            {
                Log.Warning($"Tried to use an uninitialized DefOf of type {defOf.Name}");
            }
        }
    }

    /// <summary>
    /// These defs, like DamageDefOf's below, are built in code with only a defName and a label,
    /// while in the game such fields are bound to the defs loaded from XML.
    /// </summary>
    public static class HediffDefOf
    {
        public static readonly HediffDef MissingBodyPart = new HediffDef { defName = "MissingBodyPart", label = "缺失" };
    }

    public static class DamageDefOf
    {
        public static readonly DamageDef Cut = new DamageDef { defName = "Cut", label = "割伤", hediff = new HediffDef { defName = "Cut", label = "割伤" } };
        public static readonly DamageDef Blunt = new DamageDef { defName = "Blunt", label = "钝击", hediff = new HediffDef { defName = "Bruise", label = "挫伤" } };
    }

    public static class PawnCapacityDefOf
    {
        /// <summary>
        /// The stub ties manipulation to parts whose def is Arm; the game works the capacity out
        /// from body-part tags and their efficiency.
        /// </summary>
        public static readonly PawnCapacityDef Manipulation = new PawnCapacityDef { defName = "Manipulation", label = "操作", partDefName = "Arm" };
    }

    public static class DropCellFinder
    {
        private const int SearchRadius = 5;

        /// <summary>
        /// The nearest standable cell within a few cells of the center, or false.
        /// </summary>
        public static bool TryFindDropSpotNear(IntVec3 center, Map map, out IntVec3 result, bool allowFogged, bool canRoofPunch)
        {
            result = IntVec3.Invalid;
            var best = int.MaxValue;
            for (var x = center.x - SearchRadius; x <= center.x + SearchRadius; x++)
            {
                for (var z = center.z - SearchRadius; z <= center.z + SearchRadius; z++)
                {
                    var cell = new IntVec3(x, 0, z);
                    var distance = (x - center.x) * (x - center.x) + (z - center.z) * (z - center.z);
                    if (distance < best && cell.Standable(map))
                    {
                        best = distance;
                        result = cell;
                    }
                }
            }

            return result.IsValid;
        }
    }

    public static class ForbidUtility
    {
        /// <summary>
        /// Pawns carry no forbidden flag in the game either, so this leaves them as they are.
        /// </summary>
        public static void SetForbidden(this Thing t, bool value, bool warnOnFail = true)
        {
        }
    }
}
