namespace DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces
{
    /// <summary>
    /// Drag-and-drop handlers exposed as RelayCommand properties so a view can bind to them. Both
    /// have setters, so handlers can be replaced after construction.
    /// </summary>
    public interface IDragDrop
    {
        /// <summary>
        /// Property which stores the dropitemcommand
        /// </summary>
        RelayCommand DropItemCommand
        {
            get;
            set;
        }
        /// <summary>
        /// Property which stores the DragOverItemCommand
        /// </summary>
        RelayCommand DragOverItemCommand
        {
            get;
            set;
        }
    }
}
