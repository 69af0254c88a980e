// Stand-in for MvvmFoundation.Wpf (not served here): ObservableObject, the base of the bound view models and data classes.
using System.ComponentModel;

namespace MvvmFoundation.Wpf
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
