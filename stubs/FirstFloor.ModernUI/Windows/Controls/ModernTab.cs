// Stand-in for Modern UI's ModernTab: a list of its Links beside a ModernFrame showing the chosen one.

using System;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// Modern UI's ModernTab also has SelectedSource and Layout properties; this stub has neither
    /// and always lists its links at the left.
    /// </summary>
    public class ModernTab : ContentControl
    {
        private readonly ListBox list = new ListBox { DisplayMemberPath = "DisplayName", MinWidth = 120, Margin = new Thickness(0, 0, 16, 0) };
        private readonly ModernFrame frame = new ModernFrame();

        public ModernTab()
        {
            this.Links = new LinkCollection();
            this.list.ItemsSource = this.Links;
            this.list.SelectionChanged += (o, e) =>
            {
                var link = this.list.SelectedItem as Link;
                this.frame.Source = link == null ? null : link.Source;
            };
            // The first link is shown until another is chosen.
            this.Links.CollectionChanged += (o, e) => this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.list.SelectedItem == null && this.Links.Count > 0)
                {
                    this.list.SelectedIndex = 0;
                }
            }));

            var panel = new DockPanel();
            DockPanel.SetDock(this.list, Dock.Left);
            panel.Children.Add(this.list);
            panel.Children.Add(this.frame);
            this.Content = panel;
        }

        public LinkCollection Links { get; private set; }
    }
}
