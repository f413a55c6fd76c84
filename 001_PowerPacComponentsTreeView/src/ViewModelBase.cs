using System.ComponentModel;

namespace DRAVEVIO.Robotics.PowerPacComponents.TreeView
{
    /// <summary>
    /// Base of the tree view models: raises PropertyChanged for the bound views.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
