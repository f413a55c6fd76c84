using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces;

namespace DRAVEVIO.Robotics.PowerPacComponents.TreeView
{
    /// <summary>
    /// A context menu item of a tree node: its text, image, tooltip, enabled state, sub menus and the command run when it is clicked.
    /// </summary>
    public class ContextMenuViewModel : ViewModelBase, ITreeNodeContextMenu
    {
        private string _nodeId;
        private string _text;
        private Image _image;
        private ICommand _command;
        private bool _isEnabled = true;
        private string _toolTip;
        private ObservableCollection<ITreeNodeContextMenu> _subMenus = new ObservableCollection<ITreeNodeContextMenu>();

        /// <summary>A menu item that only holds sub menus.</summary>
        public ContextMenuViewModel(string nodeId, string text)
        {
            _nodeId = nodeId;
            _text = text;
        }

        public ContextMenuViewModel(string text, Action<object> execute) : this(text, execute, null) { }

        public ContextMenuViewModel(string text, Action<object> execute, Image image)
        {
            _nodeId = text;
            _text = text;
            _image = image;
            _command = new RelayCommand(execute);
        }

        public string NodeId { get { return _nodeId; } set { _nodeId = value; OnPropertyChanged(nameof(NodeId)); } }
        public string Text { get { return _text; } set { _text = value; OnPropertyChanged(nameof(Text)); } }
        public Image Image { get { return _image; } set { _image = value; OnPropertyChanged(nameof(Image)); } }
        public ICommand Command { get { return _command; } set { _command = value; OnPropertyChanged(nameof(Command)); } }
        public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; OnPropertyChanged(nameof(IsEnabled)); } }
        public string ToolTip { get { return _toolTip; } set { _toolTip = value; OnPropertyChanged(nameof(ToolTip)); } }
        public ObservableCollection<ITreeNodeContextMenu> SubMenus { get { return _subMenus; } set { _subMenus = value; OnPropertyChanged(nameof(SubMenus)); } }
    }
}
