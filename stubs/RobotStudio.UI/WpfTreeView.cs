// Stand-in for the RobotStudio host: the WPF tree view of the host's UI library, showing a WpfTreeModel.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    public partial class WpfTreeView : System.Windows.Controls.TreeView
    {
        private WpfTreeModel _treeModel;
        private TextBox _editBox;
        private Point _dragStart;

        public WpfTreeView()
        {
            AllowDrop = true;
            // each node shows its image and text over its children; the item follows the node's selection and expansion
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding("Image"));
            row.AppendChild(image);
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Text"));
            row.AppendChild(text);
            ItemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding("Children"), VisualTree = row };
            var item = new Style(typeof(TreeViewItem));
            item.Setters.Add(new Setter(TreeViewItem.IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay }));
            item.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay }));
            item.Setters.Add(new Setter(ToolTipProperty, new Binding("ToolTip")));
            ItemContainerStyle = item;
        }

        public WpfTreeModel TreeModel
        {
            get => _treeModel;
            set
            {
                _treeModel = value;
                ItemsSource = value?.Root.Children;
            }
        }

        /// <summary>Starts the label edit of the selected node: a text box in its item's header; Enter or leaving the box
        /// sets the node's Text, Escape cancels.</summary>
        public void RenameSelectedNode()
        {
            WpfTreeNode node = TreeModel?.SelectedNode;
            if (!(ItemOf(node) is TreeViewItem item))
                return;
            object header = item.Header;
            DataTemplate template = item.HeaderTemplate;
            TextBox box = _editBox = new TextBox { Text = node.Text };
            void End(bool commit)
            {
                if (_editBox != box)
                    return;
                _editBox = null;
                if (commit && box.Text != node.Text)
                    node.Text = box.Text;
                item.Header = header;
                item.HeaderTemplate = template;
                item.Focus();
            }
            box.KeyUp += (s, e) =>
            {
                e.Handled = true;
                if (e.Key == Key.Return || e.Key == Key.Escape)
                    End(e.Key == Key.Return);
            };
            box.LostKeyboardFocus += (s, e) => End(true);
            box.Loaded += (s, e) => { box.Focus(); box.SelectAll(); };
            item.HeaderTemplate = null;
            item.Header = box;
        }

        /// <summary>Rebuilds the shown items from the model.</summary>
        public void Refresh(bool keepExpanded)
        {
            TreeModel?.RefreshExpandedNodes();
            Items.Refresh();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _dragStart = e.GetPosition(this);
        }

        /// <summary>Drags the selected nodes when the left button is held down and moved over one of them.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Vector moved = e.GetPosition(this) - _dragStart;
            if (e.LeftButton != MouseButtonState.Pressed || _editBox != null || NodeAt(e.OriginalSource)?.IsSelected != true
                || Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            DragDrop.DoDragDrop(this, TreeModel.SelectedNodes.Cast<object>().ToArray(), DragDropEffects.Move | DragDropEffects.Copy);
        }

        /// <summary>Shows the model's feedback for a drop on the node under the pointer.</summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            DropTargetFeedback feedback = Feedback(e);
            e.Effects = feedback == DropTargetFeedback.Move ? DragDropEffects.Move
                : feedback == DropTargetFeedback.Copy ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            DropTargetFeedback feedback = Feedback(e);
            if (feedback == DropTargetFeedback.Move || feedback == DropTargetFeedback.Copy)
                TreeModel.Drop(NodeAt(e.OriginalSource), Dragged(e), IsCopy(e));
            e.Handled = true;
        }

        private DropTargetFeedback Feedback(DragEventArgs e)
            => TreeModel?.GetDropTargetFeedback(NodeAt(e.OriginalSource), Dragged(e), IsCopy(e)) ?? DropTargetFeedback.None;

        private static object[] Dragged(DragEventArgs e) => e.Data.GetData(typeof(object[])) as object[];

        private static bool IsCopy(DragEventArgs e) => (e.KeyStates & DragDropKeyStates.ControlKey) != 0;

        /// <summary>The node shown by the element under the pointer.</summary>
        private static WpfTreeNode NodeAt(object element) => (element as FrameworkElement)?.DataContext as WpfTreeNode;

        /// <summary>The shown item of a node: the tree for the root, else the item in its parent's item.</summary>
        private ItemsControl ItemOf(WpfTreeNode node)
            => node == null ? null
                : node == TreeModel.Root ? this
                : ItemOf(node.Parent)?.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;
    }
}
