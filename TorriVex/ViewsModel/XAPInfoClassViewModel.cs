/*
 * Reads the WMAppManifest.xml from a per-package folder under the XAP's cache folder and copies
 * the first App element's attributes, its screen resolutions and its default language into a fresh
 * XAPInfo exposed through XAPInfoItems. LoadFileInfo builds the manifest path from the XAPClass's
 * CacheFolder and FileName, so the package must already be extracted there before it is called.
 * Several manifest fields become pairs of mutually exclusive boolean flags for binding.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.ComponentModel;
using System.Windows;

namespace TorriVex.ViewsModel
{
    /// <summary>
    /// XAP包文件信息类相关模型(包含了XAP中APP信息、XAP包本身信息及XAP包的路径和名称)
    /// </summary>
    public class XAPInfoClassViewModel : INotifyPropertyChanged
    {

        public XAPInfoClassViewModel() 
        {
        }

        /// <summary>
        /// Backing field, replaced by a new XAPInfo on every LoadFileInfo call, so no values carry
        /// over from an earlier package.
        /// </summary>
        private XAPInfo XAPInfo;

        public XAPInfo XAPInfoItems
        {
            get 
            {
                return XAPInfo ;
            }
            set
            {
                XAPInfo = value;
            }
        }

        public void LoadFileInfo(XAPClass xap)
        {
            XAPInfoItems = new XAPInfo();

            // For a FileName of "demo.xap" the path becomes CacheFolder\demo\WMAppManifest.xml.
            string XDocumentPath =Path.Combine(xap.CacheFolder, Path.GetFileNameWithoutExtension(xap.FileName), "WMAppManifest.xml");

            XDocument Document = XDocument.Load(XDocumentPath);

           
            // Only the first App element is read; if the manifest has none, apps[0] throws
            // ArgumentOutOfRangeException.
            var apps = Document.Descendants("App").ToList();

            XAPInfoItems.APPName = apps[0].Attribute("Title") != null ? apps[0].Attribute("Title").Value : "";
            XAPInfoItems.Publisher = apps[0].Attribute("Publisher") != null ? apps[0].Attribute("Publisher").Value : "";
            XAPInfoItems.Version = apps[0].Attribute("Version") != null ? apps[0].Attribute("Version").Value : "";
            XAPInfoItems.Description = apps[0].Attribute("Description") != null ? apps[0].Attribute("Description").Value : "";
            XAPInfoItems.Author = apps[0].Attribute("Author") != null ? apps[0].Attribute("Author").Value : "";
            XAPInfoItems.ProductID = apps[0].Attribute("ProductID") != null ? apps[0].Attribute("ProductID").Value : "";

            // A missing BitsPerPixel counts as 16, and any value other than "16" selects 32.
            bool bitsPerPixel16 = apps[0].Attribute("BitsPerPixel") == null || apps[0].Attribute("BitsPerPixel").Value == "16";
            XAPInfoItems.BitsPerPixel_16 = bitsPerPixel16;
            XAPInfoItems.BitsPerPixel_32 = !bitsPerPixel16;

            string hubType = apps[0].Attribute("HubType") != null ? apps[0].Attribute("HubType").Value : "0";
            // A missing or empty HubType means default; a value other than "0" or "1" leaves both
            // hub flags as the new XAPInfo had them.
            if (hubType == "" || hubType == "0")
            {
                XAPInfoItems.HubType_Default = true;
                XAPInfoItems.HubType_Setting = false;
            }
            else if (hubType == "1")
            {
                XAPInfoItems.HubType_Setting = true;
                XAPInfoItems.HubType_Default = false;
            }

            // Flags are only ever set to true, so a manifest listing both WVGA and WXGA marks
            // both; any other resolution name sets HD720P, and an element without a Name attribute
            // throws.
            var resolutions = Document.Descendants("ScreenResolution").ToList();
            foreach (var resolution in resolutions)
            {
                if (resolution.Attribute("Name").Value == "ID_RESOLUTION_WVGA")
                {
                    XAPInfoItems.RESOLUTION_WVGA = true;
                }
                else if (resolution.Attribute("Name").Value == "ID_RESOLUTION_WXGA")
                {
                    XAPInfoItems.RESOLUTION_WXGA = true;
                }
                else
                {
                    XAPInfoItems.RESOLUTION_HD720P = true;
                }
            }

            // Only a missing Genre or "apps.normal" counts as an app; any other genre value marks
            // the package as a game.
            bool isSoft = apps[0].Attribute("Genre") == null || apps[0].Attribute("Genre").Value == "apps.normal";
            XAPInfoItems.APPType_Soft = isSoft;
            XAPInfoItems.APPType_Game = !isSoft;

          // The package counts as WP8 only when the root's RuntimeType, in the 2012 deployment
          // namespace, is exactly "Silverlight"; a root without it is not WP8.
          if (((string)Document.Root.Attribute("{http://schemas.microsoft.com/windowsphone/2012/deployment}RuntimeType") == "Silverlight") == true)
            {
                XAPInfoItems.ISWP8 = true;
            }
          else
            {
                XAPInfoItems.ISWP8 = false;
            }

           // PublisherID and DefaultLanguage are read only for WP8 manifests; otherwise they keep
           // the new XAPInfo's values.
           if (XAPInfoItems.ISWP8)
           {
               XAPInfoItems.PublisherID = apps[0].Attribute("PublisherID") != null ? apps[0].Attribute("PublisherID").Value : "";
               // At least one DefaultLanguage element must exist or the indexing throws; only its
               // Code attribute is optional.
               XAPInfoItems.DefaultLanguage = Document.Descendants("DefaultLanguage").ToList()[0].Attribute("Code") != null ? Document.Descendants("DefaultLanguage").ToList()[0].Attribute("Code").Value : "";
           }
        }





        /// <summary>
        /// 接口规定的事件，使功能可以用XAMLbinding实现，即实现了Notify功能
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name, copying the handler first so an unsubscribe
        /// between the null check and the call cannot leave it null.
        /// </summary>
        private void Notify(string prop)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
