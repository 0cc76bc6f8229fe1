using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalmeVia.Common
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the name given, or for the calling
    /// property when none is given.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
