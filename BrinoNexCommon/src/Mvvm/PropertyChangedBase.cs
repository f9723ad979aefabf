using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace BrinoNex.Common.Mvvm
{
    /// <summary>
    /// INotifyPropertyChanged for the view models. A change made on another thread is raised through
    /// UIDispatcher, which App.OnStartup sets.
    /// </summary>
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public static Dispatcher UIDispatcher { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            var dispatcher = UIDispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            else
            {
                dispatcher.BeginInvoke(new Action(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName))));
            }
        }
    }
}
