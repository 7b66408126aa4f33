/*
 * Holds the download tasks in an observable collection, so a bound view sees tasks as they are
 * added or removed.
 */
using System.Collections.ObjectModel;

namespace Downloader
{
    public class DownloadViewModel
    {
        private readonly ObservableCollection<DownloadTask> _tasks = new ObservableCollection<DownloadTask>();

        public ObservableCollection<DownloadTask> Tasks
        {
            get { return _tasks; }
        }
    }
}
