/*
 * Holds one finished download task for display and turns it to and from a single text record whose
 * fields are joined by "|chopper|". Both constructors pass through NotifyTask, which splits the
 * raw file list to derive FileCount and FileName. GetInfoString writes the six fields back in
 * constructor order, so its output can be passed to the string constructor.
 */
using System;
using System.ComponentModel;

namespace Downloader
{
    public class FinishedTask : INotifyPropertyChanged
    {
        private string _fileName;
        private string _fileCount;
        private string _romID;
        private string _callbackTitle;
        private string _callbackServiceName;
        private string _callbackFunctionName;
        private string _callbackArgs;
        private string _fileNames;

        /// <summary>
        /// Only FileName and FileCount raise PropertyChanged, and only when the new value differs,
        /// so bound views refresh just these two.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (value == _fileName) return;
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public string FileCount
        {
            get { return _fileCount; }
            set
            {
                if (value == _fileCount) return;
                _fileCount = value;
                OnPropertyChanged("FileCount");
            }
        }

        /// <summary>
        /// These setters raise no change event, so a view bound to them will not see later
        /// assignments.
        /// </summary>
        public string RomID
        {
            get { return _romID; }
            set { _romID = value; }
        }

        public string CallbackTitle
        {
            get { return _callbackTitle; }
            set { _callbackTitle = value; }
        }

        public string CallbackServiceName
        {
            get { return _callbackServiceName; }
            set { _callbackServiceName = value; }
        }

        public string CallbackFunctionName
        {
            get { return _callbackFunctionName; }
            set { _callbackFunctionName = value; }
        }

        public string CallbackArgs
        {
            get { return _callbackArgs; }
            set { _callbackArgs = value; }
        }

        /// <summary>
        /// Keeps the raw, unsplit file list so GetInfoString can write it back exactly as it was
        /// received.
        /// </summary>
        public string FileNames
        {
            get { return _fileNames; }
            set { _fileNames = value; }
        }

        public FinishedTask(string callbackTitle, string callbackServiceName, string callbackFunctionName, string callbackArgs, string files, string romID)
        {
            NotifyTask(callbackTitle, callbackServiceName, callbackFunctionName, callbackArgs, files, romID);
        }

        /// <summary>
        /// Expects at least five "|chopper|" fields; with fewer, indexing strings[4] throws, and a
        /// null infoString throws on Split.
        /// </summary>
        public FinishedTask(string infoString)
        {
            var strings = infoString.Split(new[] { "|chopper|" }, StringSplitOptions.None);

            // A five-field record has no RomID and gets an empty one; any fields past the sixth
            // are ignored.
            if (strings.Length > 5)
            {
                NotifyTask(strings[0], strings[1], strings[2], strings[3], strings[4], strings[5]);
            }
            else
            {
                NotifyTask(strings[0], strings[1], strings[2], strings[3], strings[4], "");
            }
        }

        private void NotifyTask(string title, string serviceName, string funcName, string funcArg, string files, string romID)
        {
            // Empty entries are dropped, so "a|60|x|70||70|b|60|y" gives two names and a count of
            // 2.
            var names = files.Split(new[] { "|70|" }, StringSplitOptions.RemoveEmptyEntries);
            FileCount = string.Format("共{0}个文件", names.Length);

            CallbackTitle = title;
            CallbackFunctionName = funcName;
            CallbackArgs = funcArg;
            FileNames = files;
            // Takes the part of the first entry before "|60|", e.g. "a" from "a|60|x"; throws if
            // files holds no non-empty entry.
            FileName = names[0].Split(new[] { "|60|" }, StringSplitOptions.RemoveEmptyEntries)[0];
            CallbackServiceName = serviceName;
            RomID = romID;
        }

        /// <summary>
        /// Field order matches the indexes read by the string constructor, so the output parses
        /// back into the same six values.
        /// </summary>
        public string GetInfoString()
        {
            return string.Format("{0}|chopper|{1}|chopper|{2}|chopper|{3}|chopper|{4}|chopper|{5}", CallbackTitle, CallbackServiceName, CallbackFunctionName, CallbackArgs, FileNames, RomID);
        }

        #region Basic Implements

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copies the handler to a local first, so a subscriber removed after the null check
            // cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
