/*
 * Plug-in kinds. DefaultCore treats only Use (settings pages) and Horizontal (title links)
 * differently from the rest.
 */
namespace BravatoHelper.Core.Model
{
    public enum PluginType
    {
        UI,
        UserPlugin,
        Use,
        Tool,
        Other,
        Group,
        Horizontal,
        Normal,
        Plugin
    }
}
