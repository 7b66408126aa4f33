/*
 * Keeps the default startup. An unhandled exception on the UI dispatcher is logged by message,
 * shown in a dialog and marked handled, so the application keeps running.
 */
using System;
using System.Windows;

namespace BravatoHelper
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }
        /// <summary>
        /// 全局异常记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string msg = e.Exception.Message;
            BravatoHelper.Core.DefaultCore.Instance.Log.Info(msg);
            FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(String.Format("异常信息:{0}",msg), "全局异常", MessageBoxButton.OK);
            // Without this, WPF would treat the exception as unhandled and shut the application
            // down.
            e.Handled = true;
        }
    }
}
