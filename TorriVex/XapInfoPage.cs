using System.Windows;
using TorriVex.ViewContent;
using TorriVex.ViewsModel;

namespace TorriVex
{
    /// <summary>
    /// 应用信息修改窗口: hosts XAPInfoModify for one package; its Save closes this window.
    /// </summary>
    public class XapInfoPage : Window
    {
        public XapInfoPage(XAPClass xap)
        {
            this.Title = "应用信息";
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // XAPInfoModify loads the manifest in its constructor from these statics.
            XAPInfoModify.xap = xap;
            XAPInfoModify.xapinfopage = this;
            this.Content = new XAPInfoModify();
        }
    }
}
