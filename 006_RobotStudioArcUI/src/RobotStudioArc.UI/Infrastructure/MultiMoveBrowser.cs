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

            var panes = new UniformGrid { Rows = 1 };
            List<ITreeNode> allTasks = MultiMoveBrowserViewModel.AllTaskNodes.ToList();
            foreach (ITreeNode taskNode in MultiMoveBrowserViewModel.SelectedTaskNodes)
            {
                var viewModel = new MultiMoveBrowserViewModel(taskNode, allTasks);
                var tree = new System.Windows.Controls.TreeView { DataContext = viewModel, ItemTemplate = itemTemplate };
                tree.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("BrowserItemSource"));
                panes.Children.Add(tree);
            }
            Content = panes;
        }
    }
}
