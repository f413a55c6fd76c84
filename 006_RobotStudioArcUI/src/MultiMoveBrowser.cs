using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces;
using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// The multi-move browser: the chosen task nodes side by side, one tree each (view of MultiMoveBrowserViewModel).
    /// </summary>
    public class MultiMoveBrowser : UserControl
    {
        public MultiMoveBrowser(ObservableCollection<ITreeNode> selectedTaskNodes, ObservableCollection<ITreeNode> allTaskNodes)
        {
            MultiMoveBrowserViewModel.SelectedTaskNodes = selectedTaskNodes ?? new ObservableCollection<ITreeNode>();
            MultiMoveBrowserViewModel.AllTaskNodes = allTaskNodes ?? new ObservableCollection<ITreeNode>();

            Width = 360;
            Height = 560;

            // each node's image (the program pointer after Move To), name in its font weight and colour (the active task
            // and path in bold) and tool tip
            var itemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding("ChildNodes") };
            var item = new FrameworkElementFactory(typeof(StackPanel));
            item.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            item.SetBinding(FrameworkElement.ToolTipProperty, new Binding("ToolTipText"));
            item.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(Node_MouseDown));
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding("NodeImage"));
            image.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 3, 0));
            item.AppendChild(image);
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("InstanceName"));
            text.SetBinding(TextBlock.FontWeightProperty, new Binding("ItemFontWeight"));
            text.SetBinding(TextBlock.ForegroundProperty, new Binding("ItemForeGround"));
            item.AppendChild(text);
            itemTemplate.VisualTree = item;

            // each node's own context menu (ContextMenus: text, icon, command, sub menus), selection and expansion
            var menuTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding("SubMenus") };
            var menuText = new FrameworkElementFactory(typeof(TextBlock));
            menuText.SetBinding(TextBlock.TextProperty, new Binding("Text"));
            menuTemplate.VisualTree = menuText;
            var menuItemStyle = new Style(typeof(MenuItem));
            menuItemStyle.Setters.Add(new Setter(MenuItem.CommandProperty, new Binding("Command")));
            menuItemStyle.Setters.Add(new Setter(MenuItem.IconProperty, new Binding("Image")));
            menuItemStyle.Setters.Add(new Setter(UIElement.IsEnabledProperty, new Binding("IsEnabled")));
            menuItemStyle.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, new Binding("ToolTip")));
            var contextMenu = new ContextMenu { ItemTemplate = menuTemplate, ItemContainerStyle = menuItemStyle };
            contextMenu.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ContextMenus"));
            var nodeStyle = new Style(typeof(TreeViewItem));
            nodeStyle.Setters.Add(new Setter(TreeViewItem.IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay }));
            nodeStyle.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay }));
            nodeStyle.Setters.Add(new Setter(FrameworkElement.ContextMenuProperty, contextMenu));

            var panes = new UniformGrid { Rows = 1 };
            List<ITreeNode> allTasks = MultiMoveBrowserViewModel.AllTaskNodes.ToList();
            foreach (ITreeNode taskNode in MultiMoveBrowserViewModel.SelectedTaskNodes)
            {
                var viewModel = new MultiMoveBrowserViewModel(taskNode, allTasks);
                var tree = new System.Windows.Controls.TreeView { DataContext = viewModel, ItemTemplate = itemTemplate, ItemContainerStyle = nodeStyle };
                tree.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("BrowserItemSource"));
                // drag and drop of a node, within a pane or to another: over a node, the node checks the drop
                tree.AllowDrop = true;
                tree.MouseMove += (sender, e) => DragNode(tree, e, taskNode);
                tree.DragOver += (sender, e) =>
                {
                    if (NodeAt(e) is IDragDrop target)
                        target.DragOverItemCommand.Execute(GenericTreeViewModel.SourceNode, target);
                };
                tree.Drop += (sender, e) => DropNode(e, taskNode);
                panes.Children.Add(tree);
            }
            Content = panes;
            // the multi-selection, shared by the panes, exists while SelectedTaskNodes does, even with no pane
            GenericTreeViewModel.MultiSelectedElements = new ObservableCollection<ITreeNode>();
            GenericTreeViewModel.MultiSelectedElements.CollectionChanged += (sender, e) =>
            {
                foreach (System.Windows.Controls.TreeView tree in panes.Children)
                {
                    ((GenericTreeViewModel)tree.DataContext).SelectedNodes.Clear();
                    ShowSelection(tree, (GenericTreeViewModel)tree.DataContext);
                }
            };
        }

        /// <summary>
        /// A click on a node selects it alone; with Ctrl it adds the node to the selection of all panes or takes it out.
        /// A right click on a selected node keeps the selection, so that the node's menu acts on it. Handled here, the
        /// click does not reach the host's handler that clears the selection (a click beside the nodes).
        /// </summary>
        private static void Node_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
                return; // a double click expands the node, as in any tree
            var node = (ITreeNode)((FrameworkElement)sender).DataContext;
            ObservableCollection<ITreeNode> selected = GenericTreeViewModel.MultiSelectedElements;
            e.Handled = true;
            if (e.ChangedButton == MouseButton.Right && selected.Contains(node))
                return;
            List<ITreeNode> nodes = Keyboard.Modifiers.HasFlag(ModifierKeys.Control) ? selected.ToList() : new List<ITreeNode>();
            if (!nodes.Remove(node))
                nodes.Add(node);

            // selected again one by one: the first one goes to the station's selection, the next ones make the multi-selection
            selected.Clear();
            Selection.SelectedObjects.Clear();
            foreach (ITreeNode selectedNode in nodes)
            {
                selected.Add(selectedNode);
                selectedNode.IsSelected = true;
            }
        }

        /// <summary>
        /// Dragging a node with the left button held makes it the source node, its pane's task node the source root.
        /// </summary>
        private static void DragNode(System.Windows.Controls.TreeView tree, MouseEventArgs e, ITreeNode paneRoot)
        {
            if (e.LeftButton != MouseButtonState.Pressed || !(NodeAt(e) is IDragDrop node))
                return;
            GenericTreeViewModel.SourceNode = (ITreeNode)node;
            GenericTreeViewModel.SourceRootNode = paneRoot;
            DragDrop.DoDragDrop(tree, node, DragDropEffects.Move);
        }

        /// <summary>
        /// Dropping on a node makes it the target node, its pane's task node the target root, runs the dragged node's drop
        /// (which moves the instruction in the station) and builds the panes' nodes again from the station. A node dropped on
        /// itself (a click that moved a little) changes nothing.
        /// </summary>
        private static void DropNode(DragEventArgs e, ITreeNode paneRoot)
        {
            ITreeNode target = NodeAt(e);
            if (target == null || target == GenericTreeViewModel.SourceNode || !(GenericTreeViewModel.SourceNode is IDragDrop dragged))
                return;
            GenericTreeViewModel.TargetNode = target;
            GenericTreeViewModel.TargetRootNode = paneRoot;
            dragged.DropItemCommand.Execute(dragged, target);
            UIManager.Instance.RefreshProjectBrowser();
        }

        /// <summary>The node under the pointer, or null beside the nodes.</summary>
        private static ITreeNode NodeAt(RoutedEventArgs e) => (e.OriginalSource as FrameworkElement)?.DataContext as ITreeNode;

        /// <summary>
        /// Shows the nodes of the multi-selection in a pane and puts them in the pane's SelectedNodes.
        /// </summary>
        private static void ShowSelection(ItemsControl parent, GenericTreeViewModel viewModel)
        {
            foreach (ITreeNode node in parent.Items)
            {
                if (!(parent.ItemContainerGenerator.ContainerFromItem(node) is TreeViewItem item))
                    continue;
                if (GenericTreeViewModel.MultiSelectedElements.Contains(node))
                {
                    viewModel.SelectedNodes.Add(node);
                    item.Background = new SolidColorBrush(GenericTreeViewModel.SelectedItemBackColor);
                }
                else
                    item.ClearValue(Control.BackgroundProperty);
                ShowSelection(item, viewModel);
            }
        }
    }
}
