// Stand-in for Modern UI's navigation event arguments, passed by ModernFrame to IContent pages.

using System;

namespace FirstFloor.ModernUI.Windows.Navigation
{
    public class FragmentNavigationEventArgs : EventArgs
    {
        public string Fragment { get; set; }
    }

    public class NavigationEventArgs : EventArgs
    {
        public Uri Source { get; set; }
    }

    public class NavigatingCancelEventArgs : EventArgs
    {
        public Uri Source { get; set; }

        /// <summary>A page that sets this keeps the frame where it is.</summary>
        public bool Cancel { get; set; }
    }
}
