/*
 * Fills an observable list of region entries from an embedded XML resource, optionally filtered by
 * area code or Chinese name. LoadLocaInfo clears the list, reads every Loca element, and adds
 * either all entries or only the matching ones. Each entry takes its code from the Code child and
 * its other fields from the second, third and fourth child elements by position. Bound views see
 * additions through the collection's own change notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace PelroRia.ViewModel
{
    /// <summary>
    /// LOCA ViewModel
    /// </summary>
    public class LocaViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<LocaInfo> _LocaItems; //LOCA列表

        /// <summary>
        /// LOCA列表
        /// </summary>
        public ObservableCollection<LocaInfo> LocaItems
        {
            get { return _LocaItems; }
            set { _LocaItems = value; }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public LocaViewModel()
        {
            // No initializer sets the field, so this check always passes and the list is created
            // here.
            if (LocaItems == null)
            {
                LocaItems = new ObservableCollection<LocaInfo>();
            }
        }

        /// <summary>
        /// 创建列表
        /// </summary>
        /// <param name="loca">LOCA信息</param>
        public void LoadLocaInfo(LocaInfo loca)
        {
            // Clearing the collection instead of replacing it keeps bound views attached to the
            // same instance.
            if (LocaItems != null) LocaItems.Clear();

            // The name must match the embedded resource exactly. If it does not, the stream is
            // null and XDocument.Load throws.
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PelroRia.Loca.xml");

            var document = XDocument.Load(stream);
            stream.Dispose();

            // Loca elements are found at any depth. Each needs at least four child elements (index
            // 1 English name, 2 Chinese name, 3 continent), or the positional indexing below
            // throws.
            List<XElement> elements = document.Descendants((XName)"Loca").ToList();

            // A null filter, or one whose code and Chinese name are both empty, lists every entry.
            if (loca == null || (string.IsNullOrEmpty(loca.AreaCode) && string.IsNullOrEmpty(loca.AreaNameZH)))
            {
                foreach (XElement el in elements)
                {
                    //Code和中文名为空显示所有语言
                    LocaItems.Add(new LocaInfo()
                    {
                        AreaCode = el.Element((XName)"Code").Value,
                        AreaNameEN = el.Elements().ToList()[1].Value,
                        AreaNameZH = el.Elements().ToList()[2].Value,
                        Continent = el.Elements().ToList()[3].Value
                    });
                }
                return;
            }

            foreach (XElement el in elements)
            {
                // Only the input is uppercased, so the XML codes must already be uppercase: input
                // "ab" matches Code "AB", but Code "ab" is never matched.
                if (!string.IsNullOrEmpty(loca.AreaCode) && el.Element((XName)"Code").Value == loca.AreaCode.ToUpper())
                {
                    LocaItems.Add(new LocaInfo()
                    {
                        AreaCode = el.Element((XName)"Code").Value,
                        AreaNameEN = el.Elements().ToList()[1].Value,
                        AreaNameZH = el.Elements().ToList()[2].Value,
                        Continent = el.Elements().ToList()[3].Value
                    });
                    // This skips the name check, so an element that matches both criteria is added
                    // only once.
                    continue;
                }

                // The Chinese name comparison is exact and case-sensitive. An element matching
                // either criterion is included.
                if (!string.IsNullOrEmpty(loca.AreaNameZH) && el.Elements().ToList()[2].Value == loca.AreaNameZH)
                {
                    LocaItems.Add(new LocaInfo()
                    {
                        AreaCode = el.Element((XName)"Code").Value,
                        AreaNameEN = el.Elements().ToList()[1].Value,
                        AreaNameZH = el.Elements().ToList()[2].Value,
                        Continent = el.Elements().ToList()[3].Value
                    });
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
