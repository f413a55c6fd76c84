// Stand-in for the RobotStudio host: a node of the host's WPF tree (text, image, children), raising PropertyChanged.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Media;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    public enum DisplayOrder
    {
        Alphabetical,
        Sorted
    }

    /// <summary>The children of a node, in the order added; DisplayOrder tells the view how to order them.</summary>
    public partial class WpfTreeNodeCollection : ObservableCollection<WpfTreeNode>
    {
        public DisplayOrder DisplayOrder { get; set; }
    }

    public partial class WpfTreeNode : INotifyPropertyChanged
    {
        private string _text;
        private string _toolTip;
        private ImageSource _image;
        private bool _isExpanded;
        private bool _isSelected;

        public WpfTreeNode()
        {
            Children = new WpfTreeNodeCollection();
            Children.CollectionChanged += Children_CollectionChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public WpfTreeNodeCollection Children { get; }
        public WpfTreeNode Parent { get; private set; }
        public object Tag { get; set; }
        public WpfTreeHeader Header { get; set; }
        public bool StartExpanded { get; set; }

        /// <summary>The model of the tree this node is in (the root's model), null while outside a tree.</summary>
        public WpfTreeModel Model => Parent != null ? Parent.Model : OwnerModel;

        internal WpfTreeModel OwnerModel { get; set; }

        public string Text
        {
            get => _text;
            set { _text = value; OnPropertyChanged("Text"); }
        }

        public string ToolTip
        {
            get => _toolTip;
            set { _toolTip = value; OnPropertyChanged("ToolTip"); }
        }

        public ImageSource Image
        {
            get => _image;
            set { _image = value; OnPropertyChanged("Image"); }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
                Model?.RefreshExpandedNodes();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>Takes the node out of its parent's children.</summary>
        public void Remove() => Parent?.Children.Remove(this);

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            Model?.RaiseNodePropertyChanged(this, propertyName);
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (WpfTreeNode node in e.OldItems)
                    if (node.Parent == this)
                        node.Parent = null;
            if (e.NewItems != null)
                foreach (WpfTreeNode node in e.NewItems)
                {
                    node.Parent = this;
                    if (node.StartExpanded)
                        node._isExpanded = true;
                }
            Model?.RefreshExpandedNodes();
        }

        public override string ToString() => Text;
    }
}
