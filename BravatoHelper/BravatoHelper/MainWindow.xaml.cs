namespace BravatoHelper
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using FirstFloor.ModernUI.Presentation;
    using FirstFloor.ModernUI.Windows.Controls;
    using BravatoHelper.Core;
    using BravatoHelper.Core.Interface;
    using BravatoHelper.Core.Services;

    /// <summary>
    /// The main window of the application.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The configuration manager
        /// </summary>
        private IConfigurationManager configManager;

        /// <summary>
        /// The core
        /// </summary>
        private ICore core;

        /// <summary>
        /// The timer
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// The notifications
        /// </summary>
        private List<BBCodeBlock> _notifications;

        /// <summary>
        /// The current notication
        /// </summary>
        private int _currentNotication;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            this.configManager = new ConfigurationManager();
            this.core = DefaultCore.Instance;
            this.timer = new DispatcherTimer();
            this.timer.Interval = TimeSpan.FromMilliseconds(5000);
            this.timer.Tick += this.PluginNotificationTimer;
            this._notifications = new List<BBCodeBlock>();

            this.InitializeComponent();

            // The handlers must be attached before LoadPlugins below, or events raised during
            // loading are missed. InitializeComponent must run first because PluginsLoaded fills
            // MenuLinkGroups and TitleLinks.
            this.core.PluginsLoaded += this.PluginsLoaded;
            this.core.StartWorking += this.StartWorking;
            this.core.WorkFinished += this.WorkFinished;
            this.core.PluginNotify += this.PluginNotification;
            this.core.PluginAndLibDownloaded += this.PluginAndLibDownloaded;

            this.core.LoadPlugins();

            this.Loaded += this.MainWindow_Loaded;

            // This constructor starts the timer at once, and the dispatcher keeps it alive while
            // it runs, so no field is needed. Tick runs on the UI thread every 5 seconds.
            new DispatcherTimer(
                TimeSpan.FromSeconds(5),
                DispatcherPriority.Normal,
                this.Tick,
                this.Dispatcher);

            // If the setting is missing, the page is shown.
            if (this.configManager.GetCoreConfiguration(DefConfigurationKey.D_isTipShow, true))
            {
                new AdShowPage().Show();
            }
        }

        /// <summary>
        /// The tick event. 
        /// </summary>
        /// <param name="sender">
        /// The sender of the object. 
        /// </param>
        /// <param name="e">
        /// The arguments of the event.
        /// </param>
        private void Tick(object sender, EventArgs e)
        {
            // Each tick moves two places, one for each banner, and wraps around. With 3
            // notifications, index 0 gives left 0 and right 1, leaving the index at 2. The next
            // tick gives left 2 and right 0, leaving the index at 1. With one notification both
            // banners show it. With none, the banners stay as they are.
            if (this._notifications.Count > 0)
            {
                // The last tick's final increment can leave the index equal to Count, so it is
                // wrapped here before it is read.
                if (this._currentNotication >= this._notifications.Count)
                {
                    this._currentNotication = 0;
                }

                LeftAd = this._notifications[this._currentNotication];
                this._currentNotication++;

                if (this._currentNotication >= this._notifications.Count)
                {
                    this._currentNotication = 0;
                }

                RightAd = this._notifications[this._currentNotication];
                this._currentNotication++;
            }
        }

        /// <summary>
        /// Event handling of the loaded window event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            AppearanceManager.Current.ThemeSource = new Uri(this.configManager.GetPluginConfiguration("FirstFloor.ModernUI", "Appearance", "ThemeSource", AppearanceManager.Current.ThemeSource.ToString()), UriKind.Relative);

            string[] color;
            // The stored value must hold at least three comma-separated entries, each a number
            // from 0 to 255. Fewer entries make color[2] throw, and other values make
            // Convert.ToByte throw.
            color = this.configManager.GetPluginConfiguration(DefConfigurationKey.P_elementColor, DefConfigurationKey.P_elementColorDefValue).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            AppearanceManager.Current.AccentColor = Color.FromRgb(Convert.ToByte(color[0]), Convert.ToByte(color[1]), Convert.ToByte(color[2]));

            // A stored "Normal" selects FontSize.Large, and any other value selects
            // FontSize.Small.
            AppearanceManager.Current.FontSize = this.configManager.GetPluginConfiguration("FirstFloor.ModernUI.FirstFloor.ModernUI.Presentation.AppearanceManager", "Appearance", "FontSize", "Normal") == "Normal" ? FirstFloor.ModernUI.Presentation.FontSize.Large : FirstFloor.ModernUI.Presentation.FontSize.Small;
       }

       /// <summary>
       /// The plugin has been loaded.
       /// </summary>
       /// <param name="sender">
       /// The sender of the event.
       /// </param>
       /// <param name="e">
       /// The e.
       /// </param>
       private void PluginsLoaded(object sender, PluginsLoadedEventArgs e)
       {
           // AddPluginsPages clears the menu and title links, so the default pages must be added
           // after it or they would be removed.
           this.AddPluginsPages();
           this.AddDefaultPages();
           this.core.LoadNotifications();
           foreach (var notification in this.core.Notifications)
           {
               this._notifications.Add(new BBCodeBlock { BBCode = notification, SnapsToDevicePixels = true });
           }
       }

        /// <summary>
        /// All pluginw and libarys are downloaded.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The arguments of the event.
        /// </param>
        private void PluginAndLibDownloaded(object sender, EventArgs e)
        {
            // These events may come from another thread. Invoke at Send priority runs the action
            // on the UI thread and blocks the caller until it ends.
            this.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() => this.core.LoadPluginsFromList()));
        }

        /// <summary>
        /// Start to work
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The information about the event.
        /// </param>
        private void StartWorking(object sender, StartWorkingEventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
            {
                this.LoadingPanelText = e.Message;
                this.LoadingPanelVisable = Visibility.Visible;
                this.LoadingProgressBarVisable = Visibility.Visible;
            }));
        }

        /// <summary>
        /// End the work.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The arguments of the event.
        /// </param>
        private void WorkFinished(object sender, WorkFinishedEventArgs e)
        {
            // Only the panel is collapsed, and the progress bar keeps the visibility it had.
            this.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() => this.LoadingPanelVisable = Visibility.Collapsed));
        }

        /// <summary>
        /// Change the UI in the notification panel.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The information about the event.
        /// </param>
        private void PluginNotification(object sender, PluginNotificationEventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
            {
                // The message is shown without a progress bar and is hidden by the 5000 ms timer.
                this.LoadingPanelText = e.Message;
                this.LoadingPanelVisable = Visibility.Visible;
                this.LoadingProgressBarVisable = Visibility.Collapsed;
                this.timer.Start();
            }));
        }

        /// <summary>
        /// A plugin notification has arrive.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="eventArgs">
        /// The information about the event.
        /// </param>
        private void PluginNotificationTimer(object sender, EventArgs eventArgs)
        {
            // Stopping the timer makes it fire once for each Start.
            this.LoadingPanelVisable = Visibility.Collapsed;
            ((DispatcherTimer)sender).Stop();
        }

        /// <summary>
        /// Add the default page to the menu in the application.
        /// </summary>
        public void AddDefaultPages()
        {
            LinkGroup settingsGroup;

            settingsGroup = new LinkGroup
            {
                DisplayName = "Default",
                GroupName = "SETTINGS"
            };

            // The menu and the title bar point to the same page source.
            settingsGroup.Links.Add(new Link { DisplayName = "settings", Source = new Uri("/BravatoHelper;component/FirstFloor/ModernUI/App/Pages/Settings.xaml", UriKind.RelativeOrAbsolute) });

            this.MenuLinkGroups.Add(settingsGroup);

            this.TitleLinks.Add(new Link { DisplayName = "settings", Source = new Uri("/BravatoHelper;component/FirstFloor/ModernUI/App/Pages/Settings.xaml", UriKind.RelativeOrAbsolute) }); 
        }

        /// <summary>
        /// Add the plugins page to the menu in the application.
        /// </summary>
        public void AddPluginsPages()
        {
            ICore core;
            core = DefaultCore.Instance;
            this.MenuLinkGroups.Clear();
            this.TitleLinks.Clear();

            foreach (var linkGroup in core.LinkGroups)
            {
                var group = new LinkGroup { DisplayName = linkGroup.DisplayName };

                foreach (var link in linkGroup.Links)
                {
                    var source = new Link
                    {
                        DisplayName = link.DisplayName,
                        Source = link.Source
                    };
                    group.Links.Add(source);

                    // A title link takes the group's display name, not the link's. GroupName is
                    // set only on groups that hold a title link.
                    if (link.IsTitleLink)
                    {
                        this.TitleLinks.Add(new Link { DisplayName = linkGroup.DisplayName, Source = source.Source });
                        group.GroupName = linkGroup.GroupName;
                    }
                }

                this.MenuLinkGroups.Add(group);
            }

            // The page shown first is the one the core gives as its default link.
            this.ContentSource = core.DefaultLink; 
        }

        /// <summary>
        /// When the window closing event is trigged.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The arguments of the event.
        /// </param>
        private void MainWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ICore core;
            core = DefaultCore.Instance;
            // Plugins are unloaded before Shutdown, which ends the application even while other
            // windows, such as AdShowPage, are open.
            core.UnloadPlugins();

            Application.Current.Shutdown();
        }
    }
}
