namespace TorriVex.ViewsModel
{
    /// <summary>
    /// The editable fields of a package's WMAppManifest.xml, as XAPInfoClassViewModel reads them and
    /// XAPInfoModify shows them.
    /// </summary>
    public class XAPInfo
    {
        public string APPName { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string ProductID { get; set; }
        public string PublisherID { get; set; }
        public string DefaultLanguage { get; set; }

        public bool BitsPerPixel_16 { get; set; }
        public bool BitsPerPixel_32 { get; set; }
        public bool HubType_Default { get; set; }
        public bool HubType_Setting { get; set; }
        public bool RESOLUTION_WVGA { get; set; }
        public bool RESOLUTION_WXGA { get; set; }
        public bool RESOLUTION_HD720P { get; set; }
        public bool APPType_Soft { get; set; }
        public bool APPType_Game { get; set; }
        public bool ISWP8 { get; set; }
    }
}
