// Stand-in for the uneX.Hurricane framework: the view-model base of the rule sets.
using System.ComponentModel;

namespace uneX.Hurricane.Xaml
{
    public abstract class ViewModel<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
