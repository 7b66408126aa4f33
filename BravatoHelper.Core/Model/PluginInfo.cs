/*
 * Attribute that marks a class as a plug-in for DefaultCore's scan and tells where its link goes:
 * its group, its order, whether it is the default page, and its kind.
 */
using System;

namespace BravatoHelper.Core.Model
{
    /// <summary>
    /// Describes a plug-in class and where it stands in the menu.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginInfo : Attribute
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string GroupName { get; set; }

        public string GroupDisplayName { get; set; }

        /// <summary>
        /// Groups sort by the smallest GroupIndex among their members; links within a group sort by
        /// DisplayIndex.
        /// </summary>
        public int GroupIndex { get; set; }

        public int DisplayIndex { get; set; }

        public bool IsDefault { get; set; }

        public string Memo { get; set; }

        public PluginType Type { get; set; }

        public int MainVersion { get; set; }

        public int SubVersion { get; set; }

        public int BuildNumber { get; set; }
    }
}
