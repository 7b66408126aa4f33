/*
 * A WPF control that, when built while the static pamars holds a recognised key, replaces its own
 * content with the matching download view. Its radio-button handlers change which controls stay
 * enabled.
 */
using System.Windows;
using System.Windows.Controls;

namespace SDKDownloader.Pages
{
    public partial class DownloadPage : UserControl
    {
        /// <summary>
        /// Being static, it is shared by every instance and must be set before construction to have
        /// any effect.
        /// </summary>
        public static string pamars { get; set; }

        public DownloadPage()
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(pamars))
                GoToPage();
        }
        private void GoToPage()
        {
            if (pamars == null)
                return;
            // Matching is exact; any other value, such as "SDK9.0", leaves the loaded layout in
            // place.
            if (pamars == "SDK8.0")
            {
                this.Content = new DownloadSDK8();
            }
            else if (pamars == "SDK7.1")
            {
                this.Content = new DownloadSDK7();
            }
            else if (pamars == ".NETFramework4.0")
            {
                this.Content = new DownLoadDotNet("4.0");
            }
            else if (pamars == ".NETFramework4.5")
            {
                this.Content = new DownLoadDotNet("4.5");
            }
        }

        private void RadioButton_NET_Click(object sender, RoutedEventArgs e)
        {
            // Checking the 4.0 button disables rb_sdk8.
            this.rb_sdk8.IsEnabled = !this.rb_dotnet_4_0.IsChecked.Value;
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the control itself also disables every child in it.
            this.IsEnabled = false;
        }
    }
}
