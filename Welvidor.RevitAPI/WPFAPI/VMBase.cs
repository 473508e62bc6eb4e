using System.ComponentModel;

namespace Welvidor.WPFAPI.ViewModels
{
    /// <summary>
    /// Base of the view models a WPF view binds to: they tell the view when a property changes.
    /// </summary>
    public abstract class VMBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
