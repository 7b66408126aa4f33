// Stand-in for Modern UI's ModernWindow: a window laid out in code with the menu (groups and their links,
// title links on the right), a ModernFrame showing ContentSource through ContentLoader, a loading panel
// (text, visibility, progress bar) over the frame, and two banners (LeftAd, RightAd) at the bottom.

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using FirstFloor.ModernUI.Presentation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// Unlike Modern UI's ModernWindow, which draws its own chrome from a template and navigates
    /// through its LinkNavigator, this stub builds its layout in code inside the standard window
    /// frame, with no back button or logo.
    /// </summary>
    public class ModernWindow : Window
    {
        public static readonly DependencyProperty ContentSourceProperty = DependencyProperty.Register("ContentSource", typeof(Uri), typeof(ModernWindow),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (o, e) => ((ModernWindow)o).BuildMenu()));
        public static readonly DependencyProperty ContentLoaderProperty = DependencyProperty.Register("ContentLoader", typeof(IContentLoader), typeof(ModernWindow),
            new PropertyMetadata(new DefaultContentLoader()));
        public static readonly DependencyProperty LoadingPanelTextProperty = DependencyProperty.Register("LoadingPanelText", typeof(string), typeof(ModernWindow));
        public static readonly DependencyProperty LoadingPanelVisableProperty = DependencyProperty.Register("LoadingPanelVisable", typeof(Visibility), typeof(ModernWindow),
            new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty LoadingProgressBarVisableProperty = DependencyProperty.Register("LoadingProgressBarVisable", typeof(Visibility), typeof(ModernWindow),
            new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty LeftAdProperty = DependencyProperty.Register("LeftAd", typeof(object), typeof(ModernWindow),
            new PropertyMetadata(null, (o, e) => ((ModernWindow)o).ShowAds()));
        public static readonly DependencyProperty RightAdProperty = DependencyProperty.Register("RightAd", typeof(object), typeof(ModernWindow),
            new PropertyMetadata(null, (o, e) => ((ModernWindow)o).ShowAds()));

        private readonly StackPanel groupsPanel = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly StackPanel linksPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
        private readonly StackPanel titleLinksPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top };
        private readonly ContentControl leftAd = new ContentControl { Margin = new Thickness(0, 0, 8, 0) };
        private readonly ContentControl rightAd = new ContentControl { Margin = new Thickness(8, 0, 0, 0) };
        private LinkGroup selectedGroup;

        public ModernWindow()
        {
            this.MenuLinkGroups = new LinkGroupCollection();
            this.TitleLinks = new LinkCollection();
            this.MenuLinkGroups.CollectionChanged += (o, e) => this.BuildMenu();
            this.TitleLinks.CollectionChanged += (o, e) => this.BuildMenu();
            this.SetResourceReference(BackgroundProperty, "WindowBackground");
            this.SetResourceReference(ForegroundProperty, "WindowText");
            this.SetResourceReference(FontSizeProperty, AppearanceManager.KeyDefaultFontSize);

            // Menu: groups, the chosen group's links below them, title links on the right.
            var menu = new DockPanel { Margin = new Thickness(16, 8, 16, 8) };
            DockPanel.SetDock(this.titleLinksPanel, Dock.Right);
            menu.Children.Add(this.titleLinksPanel);
            var groups = new StackPanel();
            groups.Children.Add(this.groupsPanel);
            groups.Children.Add(this.linksPanel);
            menu.Children.Add(groups);

            var frame = new ModernFrame { Margin = new Thickness(16, 0, 16, 8) };
            frame.SetBinding(ModernFrame.SourceProperty, new Binding("ContentSource") { Source = this, Mode = BindingMode.TwoWay });

            var loadingText = new TextBlock { Margin = new Thickness(0, 0, 0, 8), HorizontalAlignment = HorizontalAlignment.Center };
            loadingText.SetBinding(TextBlock.TextProperty, new Binding("LoadingPanelText") { Source = this });
            var progressBar = new ProgressBar { IsIndeterminate = true, Width = 200, Height = 8 };
            progressBar.SetBinding(VisibilityProperty, new Binding("LoadingProgressBarVisable") { Source = this });
            progressBar.SetResourceReference(ForegroundProperty, AppearanceManager.KeyAccent);
            var loadingContent = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            loadingContent.Children.Add(loadingText);
            loadingContent.Children.Add(progressBar);
            var loadingPanel = new Border { Child = loadingContent };
            loadingPanel.SetResourceReference(Border.BackgroundProperty, "WindowBackground");
            loadingPanel.SetBinding(VisibilityProperty, new Binding("LoadingPanelVisable") { Source = this });

            var body = new Grid();
            body.Children.Add(frame);
            body.Children.Add(loadingPanel);

            var banners = new Grid { Margin = new Thickness(16, 0, 16, 8) };
            banners.ColumnDefinitions.Add(new ColumnDefinition());
            banners.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(this.rightAd, 1);
            banners.Children.Add(this.leftAd);
            banners.Children.Add(this.rightAd);

            var root = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            DockPanel.SetDock(banners, Dock.Bottom);
            root.Children.Add(menu);
            root.Children.Add(banners);
            root.Children.Add(body);
            this.Content = root;
        }

        public LinkGroupCollection MenuLinkGroups { get; private set; }

        public LinkCollection TitleLinks { get; private set; }

        public Uri ContentSource
        {
            get { return (Uri)GetValue(ContentSourceProperty); }
            set { SetValue(ContentSourceProperty, value); }
        }

        public IContentLoader ContentLoader
        {
            get { return (IContentLoader)GetValue(ContentLoaderProperty); }
            set { SetValue(ContentLoaderProperty, value); }
        }

        public string LoadingPanelText
        {
            get { return (string)GetValue(LoadingPanelTextProperty); }
            set { SetValue(LoadingPanelTextProperty, value); }
        }

        public Visibility LoadingPanelVisable
        {
            get { return (Visibility)GetValue(LoadingPanelVisableProperty); }
            set { SetValue(LoadingPanelVisableProperty, value); }
        }

        public Visibility LoadingProgressBarVisable
        {
            get { return (Visibility)GetValue(LoadingProgressBarVisableProperty); }
            set { SetValue(LoadingProgressBarVisableProperty, value); }
        }

        public object LeftAd
        {
            get { return GetValue(LeftAdProperty); }
            set { SetValue(LeftAdProperty, value); }
        }

        public object RightAd
        {
            get { return GetValue(RightAdProperty); }
            set { SetValue(RightAdProperty, value); }
        }

        /// <summary>Rebuilds the menu; the group holding the shown page is the chosen one, its links below.</summary>
        private void BuildMenu()
        {
            var shown = this.MenuLinkGroups.FirstOrDefault(g => g.Links.Any(l => IsShown(l)));
            if (shown != null || !this.MenuLinkGroups.Contains(this.selectedGroup))
            {
                this.selectedGroup = shown ?? this.MenuLinkGroups.FirstOrDefault();
            }

            this.groupsPanel.Children.Clear();
            // Modern UI's menu shows only the groups whose GroupKey matches the chosen group's;
            // this stub shows every group and ignores GroupKey.
            foreach (var group in this.MenuLinkGroups)
            {
                var chosen = group;
                var button = this.CreateMenuButton((group.DisplayName ?? string.Empty).ToUpperInvariant(), group == this.selectedGroup);
                button.Click += (o, e) =>
                {
                    this.selectedGroup = chosen;
                    if (chosen.Links.Count > 0)
                    {
                        this.ContentSource = chosen.Links[0].Source;
                    }
                    this.BuildMenu();
                };
                this.groupsPanel.Children.Add(button);
            }

            this.linksPanel.Children.Clear();
            if (this.selectedGroup != null)
            {
                foreach (var link in this.selectedGroup.Links)
                {
                    this.linksPanel.Children.Add(this.CreateLinkButton(link));
                }
            }

            this.titleLinksPanel.Children.Clear();
            foreach (var link in this.TitleLinks)
            {
                this.titleLinksPanel.Children.Add(this.CreateLinkButton(link));
            }
        }

        private Button CreateLinkButton(Link link)
        {
            var button = this.CreateMenuButton(link.DisplayName, IsShown(link));
            button.Click += (o, e) => this.ContentSource = link.Source;
            return button;
        }

        private Button CreateMenuButton(string caption, bool selected)
        {
            var button = new Button { Content = caption, Margin = new Thickness(0, 0, 12, 0), Padding = new Thickness(2) };
            button.SetResourceReference(StyleProperty, ToolBar.ButtonStyleKey);
            if (selected)
            {
                button.FontWeight = FontWeights.Bold;
                button.SetResourceReference(ForegroundProperty, AppearanceManager.KeyAccent);
            }
            return button;
        }

        private bool IsShown(Link link)
        {
            return link.Source != null && this.ContentSource != null && link.Source.OriginalString == this.ContentSource.OriginalString;
        }

        /// <summary>
        /// Puts the ads into the banners. One element can sit in only one place, so when both banners
        /// are given the same one, the right banner shows a picture of it.
        /// </summary>
        private void ShowAds()
        {
            this.leftAd.Content = null;
            this.rightAd.Content = null;
            this.leftAd.Content = this.LeftAd;
            var element = this.RightAd as FrameworkElement;
            if (element != null && ReferenceEquals(element, this.LeftAd))
            {
                var picture = new Rectangle { Fill = new VisualBrush(element) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top } };
                picture.SetBinding(HeightProperty, new Binding("ActualHeight") { Source = element });
                this.rightAd.Content = picture;
            }
            else
            {
                this.rightAd.Content = this.RightAd;
            }
        }
    }
}
