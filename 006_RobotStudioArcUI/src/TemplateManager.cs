/*
 * Keeps one lazily created TemplateManager and, through LoadTemplates, builds the ArcTemplates
 * project object for the active station. It then adds the template and generic-data nodes to the
 * workpiece tree, fills the collection with references to the ArcProcess objects named in the
 * active task's process-path document, and refreshes both nodes.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class TemplateManager
    {
        #region variables

        private static TemplateManager templateManager;
        #endregion

        #region properties
        /// <summary>
        /// Created on first read and reused after that; the private constructor keeps other code
        /// from making more instances.
        /// </summary>
        public static TemplateManager Instance
        {
            get
            {
                if (templateManager == null)
                {
                    templateManager = new TemplateManager();
                }
                return templateManager;
            }
        }

        /// <summary>
        /// Replaced by a new, empty collection on each LoadTemplates call.
        /// </summary>
        public ArcTemplates ArcTemplatesCollection;

        private TemplateManager()
        { }
        #endregion

        #region methods

        internal void LoadTemplates()
        {
            try
            {
                // The type is registered under this name before any instance is created and
                // parented to the station.
                CustomProjectObject.RegisterType<ArcTemplates>("ArcTemplates");
                ArcTemplatesCollection = new ArcTemplates() { Name = "ArcTemplates" };

                ArcTemplatesCollection.SetParent(Station.ActiveStation as ProjectObject);

                var rootNode = (WpfTreeNode)UIManager.Instance.PowerPacComponentsBrowser.ComponentsTreeView.WorkpieceTree.TreeModel.Root;
                // Checking membership first keeps repeated loads from adding a node twice.
                if (!rootNode.Children.Contains(NodeTemplates.Instance))
                {
                    rootNode.Children.Add(NodeTemplates.Instance);
                }
                if (!rootNode.Children.Contains(NodeGenericDataRoot.Instance))
                {
                    rootNode.Children.Add(NodeGenericDataRoot.Instance);
                }

                // Processes are loaded only when there is an active station with an active task;
                // otherwise the nodes are just refreshed.
                if (Station.ActiveStation is Station workCell && workCell.ActiveTask is RsTask task)
                {
                    var processPathList = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(workCell, AppSettings.GetPathProcessListDocName(task));

                    if (!(processPathList is null))
                    {
                        var pathProcessNames = processPathList.GetAllNamesAsList(true).ToArray();
                        foreach (var pathProcessName in pathProcessNames)
                        {
                            var _process = UIManager.Instance.PowerPacComponentsBrowser.LoadProcess(pathProcessName);
                            // Names that resolve to something other than an ArcProcess, or to
                            // null, are skipped.
                            if (_process is ArcProcess process)
                            {
                                ArcTemplatesCollection.AddProcessRef(process);
                            }
                        }
                    }
                }

                NodeTemplates.Instance.RefreshTreeNode();
                NodeGenericDataRoot.Instance.RefreshTreeNode();

            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the collection may be created but only
                // partly filled.
                Helper.ErrorLog(ex);
            }

        }

        #endregion



    }
}
