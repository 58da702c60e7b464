/*
 * Decides whether a tail-grab order may go ahead. Callers record ten yes/no facts about the actor
 * and the target in a TailGrabOrderContext. TailGrabRules.Evaluate checks those facts in a fixed
 * order and returns the first TailGrabBlocker that applies, or None when every check passes.
 * Evaluate reads nothing but the context, so the same facts always give the same answer.
 */
namespace TailGrab.Core;

/// <summary>
/// Immutable snapshot of the order's conditions, with each value set once in the constructor. A
/// default(TailGrabOrderContext) has every flag false, so Evaluate reports ActorNotDrafted for it.
/// </summary>
public readonly struct TailGrabOrderContext
{
    public TailGrabOrderContext(
        bool actorDrafted,
        bool actorHumanlike,
        bool actorCanManipulate,
        bool actorAlreadyCarrying,
        bool targetHumanlike,
        bool targetSelf,
        bool targetHasUsableTail,
        bool targetCarriedByOther,
        bool targetReachable,
        bool targetReservable)
    {
        ActorDrafted = actorDrafted;
        ActorHumanlike = actorHumanlike;
        ActorCanManipulate = actorCanManipulate;
        ActorAlreadyCarrying = actorAlreadyCarrying;
        TargetHumanlike = targetHumanlike;
        TargetSelf = targetSelf;
        TargetHasUsableTail = targetHasUsableTail;
        TargetCarriedByOther = targetCarriedByOther;
        TargetReachable = targetReachable;
        TargetReservable = targetReservable;
    }

    public bool ActorDrafted { get; }

    public bool ActorHumanlike { get; }

    public bool ActorCanManipulate { get; }

    public bool ActorAlreadyCarrying { get; }

    public bool TargetHumanlike { get; }

    public bool TargetSelf { get; }

    public bool TargetHasUsableTail { get; }

    public bool TargetCarriedByOther { get; }

    public bool TargetReachable { get; }

    public bool TargetReservable { get; }
}

public static class TailGrabRules
{
    /// <summary>
    /// Checks the actor's conditions first and the target's after, ending with reachability and
    /// reservation, and reports only the first failure. For example, a target with no usable tail
    /// that is also unreachable yields TargetNoTail, because the tail check comes earlier.
    /// Reordering the checks changes which blocker callers see. The in modifier passes the struct
    /// by read-only reference.
    /// </summary>
    public static TailGrabBlocker Evaluate(in TailGrabOrderContext context)
    {
        if (!context.ActorDrafted)
        {
            return TailGrabBlocker.ActorNotDrafted;
        }

        if (!context.ActorHumanlike)
        {
            return TailGrabBlocker.ActorNotHumanlike;
        }

        if (!context.ActorCanManipulate)
        {
            return TailGrabBlocker.ActorCannotManipulate;
        }

        // ActorAlreadyCarrying, TargetSelf and TargetCarriedByOther block when true, while the
        // other seven flags block when false.
        if (context.ActorAlreadyCarrying)
        {
            return TailGrabBlocker.ActorAlreadyCarrying;
        }

        if (!context.TargetHumanlike)
        {
            return TailGrabBlocker.TargetNotHumanlike;
        }

        if (context.TargetSelf)
        {
            return TailGrabBlocker.TargetSelf;
        }

        if (!context.TargetHasUsableTail)
        {
            return TailGrabBlocker.TargetNoTail;
        }

        if (context.TargetCarriedByOther)
        {
            return TailGrabBlocker.TargetCarriedByOther;
        }

        if (!context.TargetReachable)
        {
            return TailGrabBlocker.TargetUnreachable;
        }

        if (!context.TargetReservable)
        {
            return TailGrabBlocker.TargetUnreservable;
        }

        return TailGrabBlocker.None;
    }
}
