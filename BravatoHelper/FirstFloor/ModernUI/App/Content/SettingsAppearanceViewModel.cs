/*
 * Backs the appearance page. Each setter applies the choice at once, writes it through its own
 * ConfigurationManager and raises PropertyChanged. The getters read the state back from
 * AppearanceManager.Current, not from the file, so the page shows what is applied even before
 * anything is saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using FirstFloor.ModernUI.Presentation;
using BravatoHelper.Core;
using BravatoHelper.Core.Interface;
using BravatoHelper.Core.Services;

namespace FirstFloor.ModernUI.App.Content
{
    /// <summary>
    /// 外观设置: the themes, accent colours and font sizes the appearance page offers. A choice is
    /// applied through AppearanceManager and saved where MainWindow reads it at start.
    /// </summary>
    public class SettingsAppearanceViewModel : INotifyPropertyChanged
    {
        private const string FontLarge = "大";

        private const string FontSmall = "小";

        /// <summary>
        /// This is a separate instance from the core's. The static lock in ConfigurationManager
        /// keeps their saves apart, and each Set rereads the file, so neither overwrites the values
        /// the other saved.
        /// </summary>
        private readonly IConfigurationManager configManager = new ConfigurationManager();

        public SettingsAppearanceViewModel()
        {
            // Only the light theme is offered, so SelectedTheme is null whenever another theme is
            // applied.
            this.Themes = new List<Link>
            {
                new Link { DisplayName = "浅色", Source = new Uri("/FirstFloor.ModernUI;component/Assets/ModernUI.Light.xaml", UriKind.Relative) }
            };
            // The accent choices in display order. The setter saves whatever colour it is given,
            // so a colour outside this list is stored too.
            this.AccentColors = new[]
            {
                Color.FromRgb(27, 161, 226), Color.FromRgb(160, 80, 0), Color.FromRgb(51, 153, 51), Color.FromRgb(162, 193, 57),
                Color.FromRgb(216, 0, 115), Color.FromRgb(240, 150, 9), Color.FromRgb(230, 113, 184), Color.FromRgb(162, 0, 255),
                Color.FromRgb(229, 20, 0), Color.FromRgb(0, 171, 169)
            };
            this.FontSizes = new[] { FontLarge, FontSmall };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<Link> Themes { get; private set; }

        public Color[] AccentColors { get; private set; }

        public string[] FontSizes { get; private set; }

        public Link SelectedTheme
        {
            // Uri equality compares the relative paths, so the entry matches only when ThemeSource
            // holds this same path.
            get { return this.Themes.FirstOrDefault(t => t.Source == AppearanceManager.Current.ThemeSource); }
            set
            {
                AppearanceManager.Current.ThemeSource = value.Source;
                // Saved as the path text under plug-in FirstFloor.ModernUI, section Appearance.
                this.configManager.SetPluginConfiguration("FirstFloor.ModernUI", "Appearance", "ThemeSource", value.Source.OriginalString);
                this.OnPropertyChanged("SelectedTheme");
            }
        }

        public Color SelectedAccentColor
        {
            get { return AppearanceManager.Current.AccentColor; }
            set
            {
                // The colour is stored as decimal R,G,B text, so Color.FromRgb(27, 161, 226) is
                // saved as 27,161,226; alpha is not kept.
                AppearanceManager.Current.AccentColor = value;
                // Read back by GetPluginConfiguration(key, default): no plug-in, no section.
                this.configManager.SetPluginConfiguration(string.Empty, string.Empty, DefConfigurationKey.P_elementColor, string.Format("{0},{1},{2}", value.R, value.G, value.B));
                this.OnPropertyChanged("SelectedAccentColor");
            }
        }

        public string SelectedFontSize
        {
            // Any size other than Large shows as the small label.
            get { return AppearanceManager.Current.FontSize == FontSize.Large ? FontLarge : FontSmall; }
            set
            {
                // Any label other than FontLarge selects Small. The file stores Normal for the
                // large label and Small otherwise, under the long plug-in name given here.
                AppearanceManager.Current.FontSize = value == FontLarge ? FontSize.Large : FontSize.Small;
                this.configManager.SetPluginConfiguration("FirstFloor.ModernUI.FirstFloor.ModernUI.Presentation.AppearanceManager", "Appearance", "FontSize", value == FontLarge ? "Normal" : "Small");
                this.OnPropertyChanged("SelectedFontSize");
            }
        }

        /// <summary>
        /// Raised only after the value is applied and saved, so a handler reading the property back
        /// sees the new choice.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
