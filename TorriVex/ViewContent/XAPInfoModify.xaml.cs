/*
 * Edits the WMAppManifest.xml of an app package through a form. The constructor fills the view
 * model from the static xap, and the save button writes the form back. SaveToFile reads the
 * manifest from the package's extracted folder and overwrites attributes of the first App element.
 * For platform 8.1 it also rebuilds the screen resolution list, then saves the file and replaces
 * the copy inside the package archive. The static xap and xapinfopage are shared state that the
 * caller sets before the control is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Ionic.Zip;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using TorriVex.ViewsModel;

namespace TorriVex.ViewContent
{
    /// <summary>
    /// XAPInfoModify.xaml 的交互逻辑
    /// </summary>
    public partial class XAPInfoModify: UserControl
    {
        /// <summary>
        /// The window hosting this control; it is closed after a save, so it must be set before the
        /// save button is clicked.
        /// </summary>
        public static XapInfoPage xapinfopage { get; set; }
        private XAPInfoClassViewModel vm;
        public XAPInfoModify()
        {
            vm = new XAPInfoClassViewModel();
            InitializeComponent();
            // The static xap must be assigned before this control is constructed, because the
            // manifest is loaded here from it, before the fields bind to the loaded values.
            vm.LoadFileInfo(xap);
            DataContext = vm;
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            SaveToFile();
            // Closing only runs after SaveToFile returns, so a failed read or write leaves the
            // window open with the edits still in place.
            xapinfopage.Close();
        }

        #region Props
        public static XAPClass xap { get; set; } 
        public static string XMLPath { get; set; } 
        
        #endregion

        /// <summary>
        /// Linear scan comparing the Name attribute exactly and case-sensitively; an empty list
        /// gives false, and every element must carry a Name attribute for .Value to be read.
        /// </summary>
        public static bool CheckNode(List<XElement> nodes, string nodevalue) 
        {
            foreach (var node in nodes)
            {
                if (node.Attribute("Name").Value==nodevalue)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Changes and returns the same list, removing only the first element whose Name matches; a
        /// name that is absent leaves the list unchanged.
        /// </summary>
        public static List<XElement> RemoveNode(List<XElement> nodes, string nodevalue)
        {
            foreach (var node in nodes)
            {
                if (node.Attribute("Name").Value==nodevalue)
                {
                    nodes.Remove(node);
                    // The break is required, because changing a List<T> and then continuing a
                    // foreach over it throws InvalidOperationException.
                    break;
                }
            }

            return nodes;
        }
        /// <summary>
        /// With IsExists false, a new ScreenResolution element named nodevalue is appended at the
        /// end; with IsExists true, the matching element stays where it is, so a name already
        /// present is not added again. Example: [WVGA] with WXGA absent becomes [WVGA, WXGA].
        /// </summary>
        public static List<XElement> SetAttributeValue(List<XElement> nodes, string nodevalue,bool IsExists)
        {
            if (IsExists)
            {
                foreach (var node in nodes)
                {
                    if (node.Attribute("Name").Value==nodevalue)
                    {
                        node.SetAttributeValue("Name",nodevalue);
                        break;
                    }
                }
            }
            else
            {
                var node=new XElement("ScreenResolution");
                node.SetAttributeValue("Name",nodevalue);
                nodes.Add(node);
            }

            return nodes;
        }

        /// <summary>
        /// The manifest must already be extracted to CacheFolder/&lt;package name without
        /// extension&gt;/WMAppManifest.xml; that same path is read, saved and then packed.
        /// </summary>
        private void SaveToFile()
        {
            XDocument doc;
            // DTDs are ignored and no resolver is set, so external resources referenced by the
            // manifest are not fetched while loading.
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                IgnoreWhitespace = true
            };
            using (var reader = XmlReader.Create(Path.Combine(xap.CacheFolder, Path.GetFileNameWithoutExtension(xap.FileName),
                                     "WMAppManifest.xml"), settings))
            {
                doc = XDocument.Load(reader);
            }
            // Only the first App element is edited; indexing throws if the manifest has none.
            var apps = doc.Descendants("App").ToList();
            // Title is assigned through its existing attribute, which must be present, whereas
            // SetAttributeValue below adds any attribute that is missing.
            apps[0].Attribute("Title").Value = (txt_appname.Text);
            apps[0].SetAttributeValue("Author", txt_Author.Text);
            apps[0].SetAttributeValue("Publisher", txt_Publisher.Text);
            apps[0].SetAttributeValue("Version", txt_Version.Text);
            // Any state other than 16 being checked, including neither, saves "32"; in the same
            // way Genre saves "apps.games" unless Soft is checked.
            apps[0].SetAttributeValue("BitsPerPixel", rb_BitsPerPixel_16.IsChecked == true ? "16" : "32");
            // Setting maps to "1", as the manifest is read; any other choice, including none, maps to "0".
            apps[0].SetAttributeValue("HubType", rb_HubType_Setting.IsChecked == true ? "1" : "0");
            apps[0].SetAttributeValue("Genre", rb_APPType_Soft.IsChecked == true ? "apps.normal" : "apps.games");
            apps[0].SetAttributeValue("ProductID", txt_ProductID.Text);
            apps[0].SetAttributeValue("Description", txt_Description.Text);
            // PublisherID and the resolution list are written only when the platform version is
            // exactly "8.1"; otherwise those parts stay as read.
            if (xap.PlatformVersion=="8.1")
            {
                apps[0].SetAttributeValue("PublisherID", txt_PublisherID.Text);

                // Only the first ScreenResolutions element is used, and its ScreenResolution
                // elements, the ones the manifest is read from, are collected. This throws if no
                // such element exists.
                var resolutions = doc.Descendants("ScreenResolutions").ToList()[0];
                var resolutionNodes = resolutions.Elements("ScreenResolution").ToList();

                // The three checks run in a fixed order and newly checked names are appended. So
                // with WVGA and HD720P present, checking WXGA and unchecking 720P yields WVGA,
                // then WXGA.
                if (cb_WVGA.IsChecked == true)
                {
                    resolutionNodes = SetAttributeValue(resolutionNodes, "ID_RESOLUTION_WVGA", CheckNode(resolutionNodes, "ID_RESOLUTION_WVGA"));
                }
                else
                {
                    resolutionNodes = RemoveNode(resolutionNodes, "ID_RESOLUTION_WVGA");
                }
                
                if (cb_WXGA.IsChecked==true)
                {
                    resolutionNodes = SetAttributeValue(resolutionNodes, "ID_RESOLUTION_WXGA", CheckNode(resolutionNodes, "ID_RESOLUTION_WXGA"));
                }
                else
                {
                    resolutionNodes = RemoveNode(resolutionNodes, "ID_RESOLUTION_WXGA");
                }

                if (cb_720P.IsChecked==true)
                {
                    resolutionNodes = SetAttributeValue(resolutionNodes, "ID_RESOLUTION_HD720P", CheckNode(resolutionNodes, "ID_RESOLUTION_HD720P"));
                }
                else
                {
                    resolutionNodes = RemoveNode(resolutionNodes, "ID_RESOLUTION_HD720P");
                }


                // All resolutions are dropped, then the edited list is added in their place, so
                // unchecked ones leave the document and checked ones are added.
                resolutions.RemoveNodes();
                resolutions.Add(resolutionNodes);
            }
            // The document is saved over the extracted copy first, because UpdateFile reads the
            // file from disk.
            doc.Save(Path.Combine(xap.CacheFolder, Path.GetFileNameWithoutExtension(xap.FileName), "WMAppManifest.xml"));

            using (var zip=new ZipFile(xap.FileName))
            {

                // The empty archive directory puts the entry at the archive root, replacing the
                // entry of the same name; Save then rewrites the package in place.
                zip.UpdateFile(Path.Combine(xap.CacheFolder, Path.GetFileNameWithoutExtension(xap.FileName), "WMAppManifest.xml"), "");
                zip.Save(xap.FileName);
                zip.Dispose();
            }
        

        }

        /// <summary>
        /// A game cannot choose the settings hub: the default hub is forced and both choices are
        /// locked, so a game always saves HubType "0".
        /// </summary>
        private void rb_APPType_Game_Checked(object sender, RoutedEventArgs e)
        {
            rb_HubType_Default.IsChecked = true;
            rb_HubType_Setting.IsEnabled = false;
            rb_HubType_Default.IsEnabled = false;
        }

        /// <summary>
        /// Both hub choices are unlocked again, but the default that was forced while Game was
        /// checked stays selected.
        /// </summary>
        private void rb_APPType_Game_Unchecked(object sender, RoutedEventArgs e)
        {
            rb_HubType_Setting.IsEnabled = true;
            rb_HubType_Default.IsEnabled = true;
        }
    }
}
