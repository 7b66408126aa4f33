/*
 * Sets the app's large font, blue accent and light theme and gives the main window a short height.
 * When a startup argument was captured, it hands that argument to the download page, collapses the
 * loading panel and shrinks the window width to zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using System.Windows.Threading;


namespace SDKDownloader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ModernWindow
    {
        public MainWindow()
        {

            InitializeComponent();
            AppearanceManager.Current.FontSize = FirstFloor.ModernUI.Presentation.FontSize.Large;
            AppearanceManager.Current.AccentColor =Color.FromRgb(27,161,226);
            this.Height = 130;
            AppearanceManager.Current.ThemeSource = new Uri("/ModernUI.Light.xaml", UriKind.Relative);
            // Null or empty means no argument was stored, so the window keeps its default width
            // and loading panel.
            if(!string.IsNullOrEmpty(App.pamars))
            {
                Pages.DownloadPage.pamars = App.pamars;
                LoadingPanelVisable = Visibility.Collapsed;
                this.Width = 0;
            }
        }
    }
}
