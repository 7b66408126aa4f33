/*
 * Keeps the first command-line argument in a static property for other windows to read; any later
 * arguments are ignored.
 */
using System.Windows;

namespace SDKDownloader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string pamars { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // With no arguments, this method leaves pamars untouched.
            if (e.Args.Length > 0)
            {
                pamars = e.Args[0];
            }
        }
    }
}
