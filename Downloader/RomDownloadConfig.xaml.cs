/*
 * Settings page plugin that shows and edits a download folder stored in plugin configuration under
 * RomDownloadConfig, Download, DownloadPath. Start fills the text box from that setting and
 * subscribes to configuration changes, and End detaches the handler. Picking a folder saves the
 * path with a trailing backslash. Each change event re-reads the setting on the UI thread, so the
 * box follows edits from any source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BravatoHelper.Core.Interface;
using BravatoHelper.Core.Model;
using System.Windows.Forms;

namespace Downloader
{
    /// <summary>
    /// RomDownloadConfig.xaml 的交互逻辑
    /// </summary>
    [PluginInfo(
        GroupDisplayName = "下载助手",
        GroupName = "RomFlasher",
        GroupIndex = 4,
        DisplayName = "ROM下载设置",
        Name = "RomDownloadConfig",
        DisplayIndex = 1,
        MainVersion = 1,
        SubVersion = 0,
        BuildNumber = 0,
        IsDefault = false,
        Memo = "ROM下载设置页",
        Type = PluginType.Use
    )]
    public partial class RomDownloadConfig : System.Windows.Controls.UserControl, IPlugin
    {
        public ICore CoreServices
        {
            get;
            set;
        }

        /// <summary>
        /// Must be assigned before Start, End or a folder pick, since all three use it without a
        /// null check.
        /// </summary>
        public IConfigurationManager ConfigurationManager
        {
            get;
            set;
        }

        private log4net.ILog _logger;

        public log4net.ILog Logger
        {
            get
            {
                return _logger;
            }
            set
            {
                _logger = value;
            }
        }

        public RomDownloadConfig()
        {
            InitializeComponent();
        }

        public void Start()
        {
            // Subscribe before the first read so a change made during startup is not missed; End
            // unsubscribes.
            ConfigurationManager.ConfigurationChanged += ConfigurationManager_ConfigurationChanged;
            // Falls back to an empty string when no path has been saved yet.
            this.txtDownloadPath.Text = ConfigurationManager.GetPluginConfiguration( "RomDownloadConfig", "Download", "DownloadPath", "" );
        }

        public void End()
        {
            ConfigurationManager.ConfigurationChanged -= ConfigurationManager_ConfigurationChanged;
        }

        private void btnSelectFolder_Click( object sender, RoutedEventArgs e )
        {
            var dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Normalises to a trailing separator, so "D:\Roms" is stored as "D:\Roms\" while
                // "D:\" is kept unchanged.
                this.txtDownloadPath.Text = dialog.SelectedPath.EndsWith( "\\" ) ? dialog.SelectedPath : dialog.SelectedPath + "\\";
                ConfigurationManager.SetPluginConfiguration( "RomDownloadConfig", "Download", "DownloadPath", this.txtDownloadPath.Text );
            }
        }

        private void ConfigurationManager_ConfigurationChanged( object sender, BravatoHelper.Core.Interface.ConfigurationChangedEventArgs e )
        {
            // The event may be raised off the UI thread. Dispatcher.Invoke runs the parameterless
            // overload on the UI thread and blocks the raiser until the text box is updated.
            this.Dispatcher.Invoke( new Action( ConfigurationManager_ConfigurationChanged ) );
        }

        private void ConfigurationManager_ConfigurationChanged()
        {
            // Reloads this one key on every change event, whichever setting changed, because the
            // event arguments are not examined.
            this.txtDownloadPath.Text = ConfigurationManager.GetPluginConfiguration( "RomDownloadConfig", "Download", "DownloadPath", "" );
        }
    }
}
