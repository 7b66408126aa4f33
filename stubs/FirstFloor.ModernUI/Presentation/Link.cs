// Stand-in for Modern UI's Link, LinkGroup and their collections: the pages a ModernWindow's menu
// and title bar, or a ModernTab, offer.

using System;
using System.Collections.ObjectModel;

namespace FirstFloor.ModernUI.Presentation
{
    public class Link
    {
        public string DisplayName { get; set; }
        public Uri Source { get; set; }
    }

    public class LinkGroup
    {
        public LinkGroup()
        {
            this.Links = new LinkCollection();
        }

        public string DisplayName { get; set; }
        public string GroupName { get; set; }
        public LinkCollection Links { get; private set; }
    }

    public class LinkCollection : ObservableCollection<Link>
    {
    }

    public class LinkGroupCollection : ObservableCollection<LinkGroup>
    {
    }
}
