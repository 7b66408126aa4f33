/*
 * Holds the descriptive data of one XAP package as bindable properties: its name, identity, paths,
 * size, version, images, and text fields such as title, author, genre and platform version. Every
 * setter follows one pattern. It compares the incoming value with the backing field and returns at
 * once if they are equal. Otherwise it stores the value and calls NotifyPropertyChanged with the
 * property's name so bound views refresh. No property reads another, so they can be set in any
 * order, and each real change raises one event when a handler is attached.
 */
using log4net.Repository.Hierarchy;
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows;
using Ionic.Zip;
using BravatoHelper.Core;
using log4net;


namespace TorriVex.ViewsModel
{
    /// <summary>
    /// Implements INotifyPropertyChanged so WPF bindings can observe changes. The class does no
    /// file or archive work itself; it only keeps the values that other code assigns.
    /// </summary>
    public class XAPClass : INotifyPropertyChanged
    {

        /// <summary>
        /// Backing field for Name. The field's name differs from the property's, but the setter
        /// raises the event with "Name", which is the name bindings listen for.
        /// </summary>
        private string _XAPRealName;
        /// <summary>
        /// Nested enum with two named states; outside code refers to it as XAPClass.XAPStatus.
        /// </summary>
        public enum XAPStatus
        {
            Done,
            Runing
        }

        //XAP 文件名
        public string Name
        {
            get
            {
                return this._XAPRealName;
            }
            set
            {
                // String == is ordinal and case-sensitive, so changing "a.xap" to "A.xap" counts
                // as a change and notifies, while assigning identical text again raises nothing.
                if (value == this._XAPRealName)
                    return;

                this._XAPRealName = value;
                this.NotifyPropertyChanged("Name");
            }
        }

        private Guid _guid;
        public Guid Guid
        {
            get
            {
                return this._guid;
            }
            set
            {
                // Guid is a value type, so this compares the 128-bit values rather than
                // references; two separately parsed copies of the same GUID are equal and raise no
                // event.
                if(value == this._guid)
                    return;

                this._guid = value;
                this.NotifyPropertyChanged("Guid");
            }
        }

        //XAP 完整路径
        private string _fileName;
        public string FileName
        {
            get
            {
                return this._fileName;
            }
            set
            {
                if(value == this._fileName)
                    return;
                this._fileName = value;
                this.NotifyPropertyChanged("FileName");
            }
        }

        //XAP 缓存路径
        private string _cacheFolder;
        public string CacheFolder
        {
            get
            {
                return this._cacheFolder;
            }
            set
            {
                if(value == this._cacheFolder)
                    return;
                this._cacheFolder = value;
                this.NotifyPropertyChanged("CacheFolder");
            }
        }
        
        private string _fileSize;
        /// <summary>
        /// The size is kept as text, so any units or digit grouping come from whoever sets it.
        /// Comparison is on the formatted string: "1 MB" and "1MB" count as different values.
        /// </summary>
        public string FileSize
        {
            get
            {
                return this._fileSize;
            }
            set
            {
                if(value == this._fileSize)
                    return;
                this._fileSize = value;
                this.NotifyPropertyChanged("FileSize");
            }
        }

        private string _version;
        public string Version
        {
            get
            {
                return this._version;
            }
            set
            {
                if(value == this._version)
                    return;
                this._version = value;
                this.NotifyPropertyChanged("Version");
            }
        }

        private BitmapImage _icon;
        public BitmapImage Icon
        {
            get
            {
                return this._icon;
            }
            set
            {
                // BitmapImage does not overload ==, so this is a reference check. Assigning a new
                // BitmapImage loaded from the same file still counts as a change and notifies.
                if(value == this._icon)
                    return;
                this._icon = value;
                this.NotifyPropertyChanged("Icon");
            }
        }

        private string _iconPath;
        public string IconPath
        {
            get
            {
                return this._iconPath;
            }
            set
            {
                if(value == this._iconPath)
                    return;
                this._iconPath = value;
                this.NotifyPropertyChanged("IconPath");
            }
        }

        private string _xmlPath;
        /// <summary>
        /// The event must carry "XMLPath", the name bindings use.
        /// </summary>
        public string XMLPath
        {
            get
            {
                return this._xmlPath;
            }
            set
            {
                if(value == this._xmlPath)
                    return;
                this._xmlPath = value;
                this.NotifyPropertyChanged("XMLPath");
            }
        }

        private BitmapImage _backgroundImage;
        public BitmapImage BackgroundImage
        {
            get
            {
                return this._backgroundImage;
            }
            set
            {
                // Same reference comparison as Icon: only assigning the very same BitmapImage
                // object is skipped.
                if(value == this._backgroundImage)
                    return;
                this._backgroundImage = value;
                this.NotifyPropertyChanged("BackgroundImage");
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                if(value == this._description)
                    return;
                this._description = value;
                this.NotifyPropertyChanged("Description");
            }
        }

        private string _author;
        public string Author
        {
            get
            {
                return this._author;
            }
            set
            {
                if(value == this._author)
                    return;
                this._author = value;
                this.NotifyPropertyChanged("Author");
            }
        }

        private string _title;
        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                if(value == this._title)
                    return;
                this._title = value;
                this.NotifyPropertyChanged("Title");
            }
        }

        private string _subTitle;
        public string SubTitle
        {
            get
            {
                return this._subTitle;
            }
            set
            {
                if(value == this._subTitle)
                    return;
                this._subTitle = value;
                this.NotifyPropertyChanged("SubTitle");
            }
        }

        private string _genre;
        public string Genre
        {
            get
            {
                return this._genre;
            }
            set
            {
                if(value == this._genre)
                    return;
                this._genre = value;
                this.NotifyPropertyChanged("Genre");
            }
        }

        private string _publish;
        public string Publish
        {
            get
            {
                return this._publish;
            }
            set
            {
                if(value == this._publish)
                    return;
                this._publish = value;
                this.NotifyPropertyChanged("Publish");
            }
        }

        private string _platformVersion;
        public string PlatformVersion
        {
            get
            {
                return this._platformVersion;
            }
            set
            {
                if(value == this._platformVersion)
                    return;
                this._platformVersion = value;
                this.NotifyPropertyChanged("PlatformVersion");
            }
        }

        /// <summary>
        /// The setter accepts any string, including null, and does not check it against XAPStatus
        /// or any other list of values.
        /// </summary>
        private string _status;
        public string Status
        {
            get
            {
                return this._status;
            }
            set
            {
                if(value == this._status)
                    return;
                this._status = value;
                this.NotifyPropertyChanged("Status");
            }
        }

        private string _hubType;
        public string HubType
        {
            get
            {
                return this._hubType;
            }
            set
            {
                if(value == this._hubType)
                    return;
                this._hubType = value;
                this.NotifyPropertyChanged("HubType");
            }
        }

        /// <summary>
        /// Kept as a string, so "True" and "true" are different values, and switching between them
        /// raises an event.
        /// </summary>
        private string _isResumable;
        public string IsResumable
        {
            get
            {
                return this._isResumable;
            }
            set
            {
                if(value == this._isResumable)
                    return;
                this._isResumable = value;
                this.NotifyPropertyChanged("IsResumable");
            }
        }

        /// <summary>
        /// Also kept as a string: "32" and "032" compare unequal, so a change between them notifies
        /// even though the numbers match.
        /// </summary>
        private string _bitsPerPixel;
        public string BitsPerPixel
        {
            get
            {
                return this._bitsPerPixel;
            }
            set
            {
                if(value == this._bitsPerPixel)
                    return;
                this._bitsPerPixel = value;
                this.NotifyPropertyChanged("BitsPerPixel");
            }
        }

        /// <summary>
        /// Raised by every setter with the property's own name as PropertyName and this instance as
        /// sender.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            // Copies the delegate into a local first, so a handler removed on another thread
            // between the null check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            // With no subscribers the event field is null; the setter has already stored the new
            // value, so the change is kept without any notification.
            if(null != handler)
            {
                // Handlers run synchronously on the thread that called the setter, so a setter
                // returns only after every subscribed listener has handled the change.
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
