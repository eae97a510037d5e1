using System.ComponentModel;

namespace Core.Setting
{
    /// <summary>
    /// Base of the settings forms' view models: raises PropertyChanged for data binding.
    /// </summary>
    public abstract class AViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
