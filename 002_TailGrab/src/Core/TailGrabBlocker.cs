/*
 * Lists each reason a tail grab is refused, with None as the default. The tests pair every other
 * value with a translation key.
 */
namespace TailGrab.Core
{
    /// <summary>
    /// 将尾巴拉扯检查拆成结构化阻断原因，菜单 provider 可用翻译 key 生成明确提示，测试也能稳定断言。
    /// </summary>
    public enum TailGrabBlocker
    {
        None,
        ActorNotDrafted,
        ActorNotHumanlike,
        ActorCannotManipulate,
        ActorAlreadyCarrying,
        TargetNotHumanlike,
        TargetSelf,
        TargetNoTail,
        TargetCarriedByOther,
        TargetUnreachable,
        TargetUnreservable
    }
}
