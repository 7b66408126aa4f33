/*
 * Menu entries: a Link is one page address with its caption, and a LinkGroup gathers links under a
 * group name. DefaultCore builds both from PluginInfo.
 */
using System;
using System.Collections.Generic;

namespace BravatoHelper.Core.Model
{
    public class Link
    {
        public string DisplayName { get; set; }

        public Uri Source { get; set; }

        public bool IsTitleLink { get; set; }
    }

    public class LinkGroup
    {
        public LinkGroup()
        {
            this.Links = new List<Link>();
        }

        public string DisplayName { get; set; }

        public string GroupName { get; set; }

        public List<Link> Links { get; private set; }
    }
}
