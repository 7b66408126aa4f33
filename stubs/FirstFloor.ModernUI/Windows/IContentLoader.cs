// Stand-in for Modern UI's content loading: how a ModernFrame turns a page URI into its content.
// The default loads the XAML component; a host may put its own loader on the ModernWindow.

using System;
using System.Windows;

namespace FirstFloor.ModernUI.Windows
{
    public interface IContentLoader
    {
        object LoadContent(Uri uri);
    }

    public class DefaultContentLoader : IContentLoader
    {
        public virtual object LoadContent(Uri uri)
        {
            return Application.LoadComponent(uri);
        }
    }
}
