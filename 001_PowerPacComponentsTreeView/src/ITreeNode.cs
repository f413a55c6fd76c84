using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DRAVEVIO.Robotics.PowerPacComponents.TreeView
{
    /// <summary>
    /// Node contract for data binding. It raises PropertyChanged, and ChildNodes is an
    /// ObservableCollection, so a bound tree view can follow changes to both node properties and
    /// the child list. Keeping NodeParent in step with the parent's ChildNodes is left to the
    /// implementation.
    /// </summary>
    public interface ITreeNode : INotifyPropertyChanged
    {
        /// <summary>
        /// get or set the Instance name
        /// </summary>
        string InstanceName { get; set; }

        /// <summary>
        /// get or set the GUID
        /// </summary>
        Guid GUID { get; set; }
        /// <summary>
        /// get or set the parent node
        /// </summary>
        ITreeNode NodeParent { get; set; }

        /// <summary>
        /// get or set the Node Image
        /// </summary>
        System.Windows.Media.ImageSource NodeImage { get; set; }

        /// <summary>
        /// Get or Set the Child nodes
        /// </summary>
        ObservableCollection<ITreeNode> ChildNodes { get; set; }

        /// <summary>
        /// Add or remove the child nodes to the respective nodes
        /// </summary>
        /// <param name="node"></param>
        void AddChild(ITreeNode node);
        void RemoveChild(ITreeNode node);

        /// <summary>
        /// Get or Set the selection status of the Node
        /// </summary>
        bool IsSelected { get; set; }






    }
}
