/*
 * Builds the settings tab's link list when the control is created: one fixed entry whose name and
 * source come from StringTable lookups, followed by one entry per configuration page that the core
 * singleton exposes.
 */
using System;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;
using BravatoHelper.Core;
using BravatoHelper.Core.Interface;

namespace FirstFloor.ModernUI.App.Pages
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Settings()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which is what assigns the XAML-named MainTab field
            // used here.
            AddPluginsPages();
        }

        /// <summary>
        /// Adds the ConfigurationPages offered by BravatoHelper.Core.DefaultCore.Instance to MainTab.Links.
        /// </summary>
        public void AddPluginsPages()
        {
            // Clearing first lets repeated calls rebuild the list instead of appending duplicate
            // entries.
            MainTab.Links.Clear();
            ICore _core = DefaultCore.Instance;
            Link _coreLink = new Link();
            _coreLink.DisplayName = StringTable.Get(1914);
            // RelativeOrAbsolute accepts the looked-up string whether or not it is an absolute
            // URI.
            _coreLink.Source = new Uri(StringTable.Get(1928), UriKind.RelativeOrAbsolute);
            MainTab.Links.Add(_coreLink);
            // Each core model link is copied into a presentation Link, keeping the core's order
            // after the fixed first entry.
            foreach (BravatoHelper.Core.Model.Link _link in _core.ConfigurationPages)
            {
                Link link = new Link();
                link.DisplayName = _link.DisplayName;
                link.Source = _link.Source;
                MainTab.Links.Add(link);
            }
        }
    }
}
