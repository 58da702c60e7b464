/*
 * Expresses the tail-grab checks as plain data: an enum naming the first check that failed, a
 * readonly struct of precomputed yes/no answers, and Evaluate, which walks those answers in a
 * fixed order. The order is the same as in GetTailGrabBlocker in TailGrabUtility, so equal answers
 * produce the same blocker. Nothing here reads game objects; the caller must compute every flag
 * before building the context.
 */
namespace TailGrab.Core
{
    /// <summary>
    /// None is 0, so a default TailGrabBlocker means no blocker.
    /// </summary>
    public enum TailGrabBlocker
    {
        None = 0,
        ActorNotDrafted = 1,
        ActorNotHumanlike = 2,
        ActorCannotManipulate = 3,
        ActorAlreadyCarrying = 4,
        TargetNotHumanlike = 5,
        TargetSelf = 6,
        TargetNoTail = 7,
        TargetCarriedByOther = 8,
        TargetUnreachable = 9,
        TargetUnreservable = 10
    }

    /// <summary>
    /// Every value is set once in the constructor and cannot change. A default-constructed context
    /// has all flags false, and Evaluate returns ActorNotDrafted for it.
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
        /// The in modifier passes the struct by read-only reference. The first failing flag wins: a
        /// drafted, humanlike actor that can manipulate, is not carrying, and picks itself as a
        /// humanlike target gets TargetSelf, even if the target is also unreachable.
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

            // Reservation is checked last, so it is reported only when the target is reachable and
            // every earlier check has passed.
            if (!context.TargetReservable)
            {
                return TailGrabBlocker.TargetUnreservable;
            }

            return TailGrabBlocker.None;
        }
    }
}
