using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;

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

            var itemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding("ChildNodes") };
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("InstanceName"));
            itemTemplate.VisualTree = text;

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
                panes.Children.Add(tree);
            }
            Content = panes;
            // the multi-selection, shared by the panes, exists while SelectedTaskNodes does, even with no pane
            GenericTreeViewModel.MultiSelectedElements = new ObservableCollection<ITreeNode>();
        }
    }
}
