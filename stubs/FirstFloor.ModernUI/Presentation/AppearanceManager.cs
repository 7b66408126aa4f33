// Stand-in for Modern UI's AppearanceManager: puts the theme dictionary, the accent colour and the
// font size into the application's resources, where the stub's controls read them.

using System;
using System.Windows;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Presentation
{
    public class AppearanceManager
    {
        /// <summary>Resource keys the stub's controls take their look from.</summary>
        public const string KeyAccentColor = "AccentColor";
        public const string KeyAccent = "Accent";
        public const string KeyDefaultFontSize = "DefaultFontSize";

        private static readonly AppearanceManager current = new AppearanceManager();

        private Uri themeSource = new Uri("/FirstFloor.ModernUI;component/Assets/ModernUI.Light.xaml", UriKind.Relative);
        private ResourceDictionary appliedTheme;
        private Color accentColor = Color.FromRgb(27, 161, 226);
        private FontSize fontSize = FontSize.Large;

        public static AppearanceManager Current
        {
            get { return current; }
        }

        /// <summary>The theme dictionary; setting it replaces the one applied before.</summary>
        public Uri ThemeSource
        {
            get { return this.themeSource; }
            set
            {
                var resources = Application.Current.Resources;
                var theme = new ResourceDictionary { Source = value };
                if (this.appliedTheme != null)
                {
                    resources.MergedDictionaries.Remove(this.appliedTheme);
                }
                resources.MergedDictionaries.Add(theme);
                this.appliedTheme = theme;
                this.themeSource = value;
            }
        }

        public Color AccentColor
        {
            get { return this.accentColor; }
            set
            {
                this.accentColor = value;
                Application.Current.Resources[KeyAccentColor] = value;
                Application.Current.Resources[KeyAccent] = new SolidColorBrush(value);
            }
        }

        public FontSize FontSize
        {
            get { return this.fontSize; }
            set
            {
                this.fontSize = value;
                Application.Current.Resources[KeyDefaultFontSize] = value == FontSize.Large ? 14D : 12D;
            }
        }
    }
}
