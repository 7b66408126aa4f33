/*
 * A single action that a caller runs through DoAction.
 */
namespace BravatoHelper.Core.Interface
{
    public interface IAction
    {
        void DoAction();
    }
}
