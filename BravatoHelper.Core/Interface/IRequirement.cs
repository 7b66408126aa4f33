/*
 * A condition that a caller tests through Check, which returns a bool.
 */
namespace BravatoHelper.Core.Interface
{
    public interface IRequirement
    {
        bool Check();
    }
}
