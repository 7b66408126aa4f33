/*
 * Settings page for appearance, bound to SettingsAppearanceViewModel. On its first Loaded event it
 * reads a comma-separated RGB string from plugin configuration, or the default, and applies it as
 * the accent colour. Later Loaded events leave the current accent untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FirstFloor.ModernUI.Presentation;
using System.Windows.Media.Effects;
using BravatoHelper.Core.Interface;
using BravatoHelper.Core.Services;
using BravatoHelper.Core;

namespace FirstFloor.ModernUI.App.Content
{
    /// <summary>
    /// Interaction logic for SettingsAppearance.xaml
    /// </summary>
    public partial class SettingsAppearance : UserControl
    {
        private IConfigurationManager configManager;
        //定义一个标识位
        private bool isFirstLoad = true;

        public SettingsAppearance()
        {
            configManager = new ConfigurationManager();

            InitializeComponent();

            // define the view model
            DataContext = new SettingsAppearanceViewModel();

            Loaded += new RoutedEventHandler(SettingsAppearance_Loaded);
        }

        /// <summary>
        /// 当该页被数次加载时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingsAppearance_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again each time the control is shown. This guard applies the stored
            // colour only once.
            if (isFirstLoad)
            {
                // For example, "0,122,204" splits into "0", "122" and "204". Empty pieces from
                // doubled commas are dropped.
                string[] elementColor = configManager.GetPluginConfiguration<string>(DefConfigurationKey.P_elementColor, DefConfigurationKey.P_elementColorDefValue).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Only the first three parts are used. Fewer parts, or values that are not numbers
                // from 0 to 255, make this line throw.
                AppearanceManager.Current.AccentColor = Color.FromRgb(Convert.ToByte(elementColor[0]), Convert.ToByte(elementColor[1]), Convert.ToByte(elementColor[2]));
                isFirstLoad = false;
            }
        }
    }
}
