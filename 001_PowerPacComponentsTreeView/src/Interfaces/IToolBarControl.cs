namespace DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces
{
    using System;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Describes one toolbar entry: its image, its tooltip and the command it runs. Command is
    /// typed as a plain ICommand, unlike the RelayCommand properties of IDragDrop, so any ICommand
    /// implementation fits.
    /// </summary>
    public interface IToolBarControl
    {
        /// <summary>
        /// property which sets and return an object of ImageSource Type.
        /// </summary>
        ImageSource Imagesource { get; set; }

        /// <summary>
        /// property which stores the Instance name.
        /// </summary>
        string InstanceName { get; set; }

        /// <summary>
        /// Property which sets and returns the Guid
        /// </summary>
        Guid GUID { get; set; }

        /// <summary>
        /// property which sets and return an object of ICommand type. 
        /// </summary>
        ICommand Command { get; set; }

        /// <summary>
        /// Property which sets and returns a string value.
        /// </summary>
        string TBToolTip { get; set; }
    }
}
