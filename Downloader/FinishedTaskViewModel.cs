/*
 * Exposes an observable list of FinishedTask items for binding, starting empty, and raises
 * PropertyChanged when the whole list is replaced.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Downloader
{
    public class FinishedTaskViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<FinishedTask> _tasks;

        public ObservableCollection<FinishedTask> Tasks
        {
            get { return _tasks; }
            set
            {
                // Assigning the same list instance, or null when already null, raises no event;
                // changes to items inside the list are reported by the collection itself.
                if (object.Equals(value, _tasks)) return;
                _tasks = value;
                OnPropertyChanged("Tasks");
            }
        }

        public FinishedTaskViewModel()
        {
            Tasks = new ObservableCollection<FinishedTask>
            {
            };
        }

        #region Basic Implements

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        
        private void OnPropertyChanged(String propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
