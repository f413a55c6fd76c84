namespace DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces
{
    using System.Collections.ObjectModel;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// The interface which should be implemented to add the context menu item.
    /// </summary>
    public interface ITreeNodeContextMenu
    {
        /// <summary>
        /// Id of the menu item. This should be unique in nature.
        /// </summary>
        string NodeId { get; set; }

        /// <summary>
        /// Name of the item to be shown in menu checkbox.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// image of the menu item
        /// </summary>
        Image Image { get; set; }

        /// <summary>
        /// command to be invoked when the menuitem is clicked.
        /// </summary>
        ICommand Command { get; set; }

        /// <summary>
        /// Need to be set in order to enable or disable the menu item.
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Name of the item to be shown in tooltip..
        /// </summary>
        string ToolTip { get; set; }

        /// <summary>
        /// collection of sub menu items.
        /// </summary>
        ObservableCollection<ITreeNodeContextMenu> SubMenus { get; set; }
    }
}
