/*
 * Shows a pop-up window with three actions: close it, record whether the tip should appear again,
 * and open an update address. Each click handler works on its own. The checkbox setting is written
 * through a configuration manager that the constructor creates.
 */
using FirstFloor.ModernUI.Windows;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Navigation;
using BravatoHelper.Core.Interface;
using BravatoHelper.Core.Services;
using BravatoHelper.Core;

namespace BravatoHelper
{
    /// <summary>
    /// AdShowPage.xaml 的交互逻辑
    /// </summary>
    public partial class AdShowPage : Window
    {
        private IConfigurationManager configManager;

        public AdShowPage()
        {
            // Created before InitializeComponent, so the manager already exists when any handler
            // wired up in the XAML runs.
            configManager = new ConfigurationManager();
            InitializeComponent();
        }

        /// <summary>
        /// Close方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 再也不显示专用单击事件
        /// 可直接在这里设置专用编程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cb_tipShow_Click(object sender, RoutedEventArgs e)
        {
            // Stores the inverse of the checkbox: checked means "don't show again", so D_isTipShow
            // becomes false. The cast requires IsChecked to be non-null.
            configManager.SetCoreConfiguration<bool>(DefConfigurationKey.D_isTipShow, !(bool)cb_tipShow.IsChecked);
        }

        /// <summary>
        /// 检查更新用单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_check_Click(object sender, RoutedEventArgs e)
        {
            // Hands the stored address to Process.Start so the system opens it with its default
            // handler.
            System.Diagnostics.Process.Start(DefConfigurationKey.D_UpdateForceUrl);
        }
    }
}
