/*
 * Wraps a WinForms control that hosts the WPF workpiece tree in a RobotStudio tool window, which
 * the constructor creates and Show docks on the left. LoadComponentsBrowser and
 * CreateWorkpieceNode turn a station graphic component into an ArcWorkpiece. Along the way they
 * may swap a grouped Part for its parent group, fill in missing "ArcWorkpiece"/"MarkUpInfo"
 * attributes and make sure a sibling "Markup" group exists. Clear empties the tree and calls
 * ClearInstance on NodeWorkpieces and NodeTemplates. DeleteWorkpiece drops the matching reference
 * from WorkPieceManager. The selection and property-change subscriptions are forwarded to the tree
 * and are meant to be used as a Subscribe/Unsubscribe pair.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Windows.Media;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.Business;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public partial class UCComponentsBrowser : UCBase
    {
        /// <summary>
        /// Identifier passed as the first argument when the tool window is constructed in
        /// InitToolWindow.
        /// </summary>
        private const string _components_Browser_PropertyTW_ID = "Components_BrowserTW_ID";
        /// <summary>
        /// Set in CreateWorkpieceNode to the station object whose unique id matches the newly
        /// created workpiece's WorkPieceUniqueId, or null if that lookup is not a GraphicComponent.
        /// </summary>
        private DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent _workPieceGraphicalComponent;
        /// <summary>
        /// Public field that the ComponentsBrowserToolWindow property also returns; it stays null
        /// until InitToolWindow runs in the constructor.
        /// </summary>
        public DRAVEVIO.Robotics.RobotStudio.Environment.ToolWindow _componentsBrowserToolWindow;
        /// <summary>
        /// Field initializers run before the constructor body, so this resource title is already
        /// set when InitToolWindow uses it as the window caption.
        /// </summary>
        string STRCOMPONENTS_BROWSER = ResManager.GetString("TITLE_BROWSER_NON_PROGRAMMING");

        /// <summary>
        /// Method to Initialize
        /// </summary>
        public UCComponentsBrowser()
        {
            // InitializeComponent has to run before InitToolWindow, because the tool window takes
            // this.Size (348 x 683 from the designer) as its PreferredSize.
            InitializeComponent();
            InitToolWindow();
            // Keeps BackColor in step with the RobotStudio theme; the handler repeats the initial
            // colour assignment on every theme change.
            DRAVEVIO.Robotics.RobotStudio.Environment.UIEnvironment.VisualStyle.ThemeChanged += new EventHandler(VisualStyle_ThemeChanged);
            this.BackColor = UIHelper.GetBackGroundColor();
        }

        /// <summary>
        /// Gets the WorkpieceTree Instance control
        /// </summary>
        public UCWorkpieceTreeHost ComponentsTreeView
        {
            get { return componentsTreeView; }
        }

        /// <summary>
        /// Gets the selected Workpieces
        /// </summary>
        public List<ComponentsBrowserNode> ComponentsWorkpieceObjects
        {
            get
            {
                // The tree model is cast to the internal TreeModel type to reach
                // GetSelectedObjects; selected nodes that are not ComponentsBrowserNode become
                // null entries in the list rather than being left out.
                var res = ((global::RobotStudio.API.Internal.TreeModel)componentsTreeView.WorkpieceTree.TreeModel).GetSelectedObjects().Select(node => node as ComponentsBrowserNode);
                return res.ToList();
            }
        }

        /// <summary>
        /// Gets the ComponentsBrowser Instance control
        /// </summary>
        public DRAVEVIO.Robotics.RobotStudio.Environment.ToolWindow ComponentsBrowserToolWindow
        {
            get { return _componentsBrowserToolWindow; }
        }

        /// <summary>
        /// Method to Loaded the Components Browser
        /// </summary>
        /// <param name="workpiece">GraphicComponent</param>
        /// <returns>ArcWorkpiece</returns>
        internal ArcWorkpiece LoadComponentsBrowser(DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent workpiece)
        {
            ArcWorkpiece arcWorkpiece = null;
            try
            {
                var part = workpiece as DRAVEVIO.Robotics.RobotStudio.Stations.Part;
                if (part != null)
                {
                    // A Part directly under a "Group" stands for the whole group, so the group is
                    // loaded instead and flagged as an arc workpiece.
                    if (part.Parent.TypeDisplayName == "Group")
                    {
                        // If the parent is not a GraphicComponent, workpiece becomes null and
                        // CreateWorkpieceNode then throws, which the catch below logs before null
                        // is returned.
                        workpiece = (part.Parent) as DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent;
                        if (workpiece != null)
                        {
                            // Remove then Add overwrites any earlier "ArcWorkpiece" value with
                            // true.
                            workpiece.Attributes.Remove("ArcWorkpiece");
                            workpiece.Attributes.Add("ArcWorkpiece", true);
                        }
                    }
                }
                // Can return null even when a workpiece object was built; see the Part case in
                // CreateWorkpieceNode.
                arcWorkpiece = CreateWorkpieceNode(workpiece);
                // Expands the first top-level node so the loaded workpiece's children are shown;
                // an empty tree is left unchanged.
                if (componentsTreeView.WorkpieceTree.TreeModel.Root.Children.Count > 0)
                {
                    componentsTreeView.WorkpieceTree.ExpandNode(componentsTreeView.WorkpieceTree.TreeModel.Root.Children.First());
                }
                return arcWorkpiece;
            }
            catch (Exception ex)
            {
                Common.Helper.ErrorLog(ex);
            }
            // Reached only after an exception; returns whatever arcWorkpiece held when it was
            // thrown, which is non-null if the failure came after CreateWorkpieceNode returned,
            // for example in ExpandNode.
            return arcWorkpiece;
        }

        /// <summary>
        /// Builds an ArcWorkpiece only for components carrying an "ArcWorkpiece" or "MarkUpInfo"
        /// attribute; any other component gives null and is left untouched.
        /// </summary>
        internal ArcWorkpiece CreateWorkpieceNode(DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent workpiece)
        {
            ArcWorkpiece arcWorkpiece = null;
            if (workpiece.Attributes.ContainsAttributeKey("ArcWorkpiece") || workpiece.Attributes.ContainsAttributeKey("MarkUpInfo"))
            {
                // Makes the workpiece the only selected station object before anything else runs.
                DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Clear();
                DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Add(workpiece);
                // Missing attributes get defaults ("" and false) so the indexed reads below always
                // find a key, and the component keeps both attributes afterwards.
                if (!workpiece.Attributes.ContainsAttributeKey("MarkUpInfo"))
                {
                    workpiece.Attributes.Add("MarkUpInfo", string.Empty);
                }
                var markUpValue = workpiece.Attributes["MarkUpInfo"].ToString();
                if (!workpiece.Attributes.ContainsAttributeKey("ArcWorkpiece"))
                {
                    workpiece.Attributes.Add("ArcWorkpiece", false);
                }
                // bool.Parse accepts "True"/"False" in any letter case, which a stored bool
                // produces through ToString; any other text throws FormatException to the caller.
                var isArcWorkpiece = bool.Parse(workpiece.Attributes["ArcWorkpiece"].ToString());
                // Example: with only MarkUpInfo = "" present, ArcWorkpiece is added as false, both
                // tests fail and the library command is not executed; a non-empty markup or a true
                // flag triggers it.
                if (!string.IsNullOrEmpty(markUpValue) || isArcWorkpiece)
                {
                    UIHelper.GetCmdBarViewDisconnectLibrary().Execute();
                }
                arcWorkpiece = WorkpieceHelper.CreateWorkpieces(workpiece, isArcWorkpiece);
                if (arcWorkpiece != null)
                {
                    _workPieceGraphicalComponent = RobotStudio.Stations.Station.ActiveStation.GetObjectFromUniqueId(arcWorkpiece.WorkPieceUniqueId) as DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent;
                }
                // A Part returns null even when CreateWorkpieces produced a workpiece, and no
                // Markup group is created for it.
                if (workpiece is DRAVEVIO.Robotics.RobotStudio.Stations.Part)
                {
                    return null;
                }
                CreateMarkupGCG(workpiece);
            }
            return arcWorkpiece;
        }

        /// <summary>
        /// Method to create markup gcg
        /// </summary>
        ///<param name="workpiece">DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent</param>
        private void CreateMarkupGCG(DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent workpiece)
        {
            // Acts only when the workpiece sits inside a GraphicComponentGroup; other parents get
            // no Markup group.
            bool containsMarkup = false;
            var workpieceGroup = (workpiece.Parent as DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponentGroup);
            if (workpieceGroup != null)
            {
                foreach (DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponentGroup iGCG in workpiece.Parent.Children.OfType<DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponentGroup>())
                {
                    // The name test is an exact, case-sensitive comparison, so an existing group
                    // named "markup" would not count and a second group would be added.
                    if (iGCG.Name == "Markup")
                    {
                        containsMarkup = true;
                    }
                }
                // Adds at most one "Markup" group per call, and none if a sibling group with that
                // name already exists, so repeated loads of the same workpiece do not duplicate
                // it.
                if (!containsMarkup)
                {
                    DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponentGroup markupGCG = new DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponentGroup();
                    markupGCG.Name = "Markup";
                    workpieceGroup.GraphicComponents.Add(markupGCG);
                }
            }
        }

        /// <summary>
        /// Method to create a process from its template name
        /// </summary>
        internal ArcProcess LoadProcess(string name)
        {
            // Delegates entirely to TemplateHelper; the browser keeps no reference to the created
            // process.
            return TemplateHelper.CreateArcProcess(name);
        }

        /// <summary>
        /// Method to Restore Parent Attachments
        /// </summary>
        /// <param name="childLstUniqueId">List of id</param>
        /// <param name="part">Part</param>
        private void RestoreParentAttachments(List<string> childLstUniqueId, DRAVEVIO.Robotics.RobotStudio.Stations.Part part)
        {
            foreach (var id in childLstUniqueId)
            {
                var obj = StationHelper.GetObjectFromUniqueId(id)?.FirstOrDefault();
                if (obj is DRAVEVIO.Robotics.RobotStudio.Stations.Part)
                {
                    (obj as DRAVEVIO.Robotics.RobotStudio.Stations.Part).Attach(part, true, part.Transform.GlobalMatrix);
                }
                else if (obj is DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponentGroup)
                {
                    (obj as DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponentGroup).Attach(part, true, part.Transform.GlobalMatrix);
                }
            }
        }

        /// <summary>
        /// Method to Find Parent Attachments List
        /// </summary>
        /// <param name="stn">Station</param>
        /// <param name="part">Part</param>
        /// <returns>List of id</returns>
        private List<string> FindParentAttachmentsList(DRAVEVIO.Robotics.RobotStudio.Stations.Station stn, DRAVEVIO.Robotics.RobotStudio.Stations.Part part)
        {
            List<string> lstUniqueId = new List<string>();
            foreach (DRAVEVIO.Robotics.RobotStudio.Stations.Attachment att in stn.Attachments)
            {
                if (att.AttachmentChild.UniqueId == part.UniqueId)
                {
                    lstUniqueId.Add(att.AttachmentParent.UniqueId);
                }
            }
            return lstUniqueId;
        }

        /// <summary>
        /// Method to Restore Child Attachments
        /// </summary>
        /// <param name="lstUniqueId">List of id</param>
        /// <param name="part">Part</param>
        private void RestoreChildAttachments(List<string> lstUniqueId, DRAVEVIO.Robotics.RobotStudio.Stations.Part part)
        {
            foreach (var id in lstUniqueId)
            {
                var obj = StationHelper.GetObjectFromUniqueId(id)?.FirstOrDefault();
                if (obj as DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent != null)
                {
                    part.Attach((obj as DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent), true, (obj as DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent).Transform.GlobalMatrix);
                }
            }
        }

        /// <summary>
        /// Method to Find Child Attachments List
        /// </summary>
        /// <param name="stn">Station</param>
        /// <param name="part">Part</param>
        /// <returns>List of id</returns>
        private List<string> FindChildAttachmentsList(DRAVEVIO.Robotics.RobotStudio.Stations.Station stn, DRAVEVIO.Robotics.RobotStudio.Stations.Part part)
        {
            List<string> lstUniqueId = new List<string>();
            foreach (DRAVEVIO.Robotics.RobotStudio.Stations.Attachment att in stn.Attachments)
            {
                if (att.AttachmentParent.UniqueId == part.UniqueId)
                {
                    lstUniqueId.Add(att.AttachmentChild.UniqueId);
                }
            }
            return lstUniqueId;
        }

        /// <summary>
        /// Method to Initialize tool window
        /// </summary>
        private void InitToolWindow()
        {
            _componentsBrowserToolWindow = new RobotStudio.Environment.ToolWindow(_components_Browser_PropertyTW_ID, this, STRCOMPONENTS_BROWSER);
            _componentsBrowserToolWindow.PreferredSize = this.Size;
            // The window is shown on the arc welding ribbon tab, while DefaultTabVisibility =
            // false hides it on tabs not set explicitly.
            _componentsBrowserToolWindow.SetTabVisibility(UIManager.Instance.TabArcPP.RibbonTabArcWelding.Id, true);
            _componentsBrowserToolWindow.DefaultTabVisibility = false;
        }

        /// <summary>
        /// Method to Update the UI on theme changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        void VisualStyle_ThemeChanged(object sender, EventArgs e)
        {
            this.BackColor = UIHelper.GetBackGroundColor();
        }

        /// <summary>
        /// Method to Show the tool window
        /// </summary>
        internal void Show()
        {
            // The membership test keeps repeated Show calls from docking the same window twice;
            // later calls only make it visible again.
            if (!RobotStudio.Environment.UIEnvironment.Windows.Contains(_componentsBrowserToolWindow))
            {
                RobotStudio.Environment.UIEnvironment.Windows.AddDocked(_componentsBrowserToolWindow, DockStyle.Left);
            }
            _componentsBrowserToolWindow.Visible = true;
        }

        /// <summary>
        /// Method to subscribe treeview events
        /// </summary>
        internal void SubscribeSelectionEvents()
        {
            ComponentsTreeView.WorkpieceTree.SubscribeSelectionEvents();
            ComponentsTreeView.WorkpieceTree.SubscribeNodePropertyChanged();
        }

        /// <summary>
        /// Method to unsubscribe treeview events
        /// </summary>
        internal void UnsubscribeSelectionEvents()
        {
            ComponentsTreeView.WorkpieceTree.UnsubscribeSelectionEvents();
            ComponentsTreeView.WorkpieceTree.UnsubscribeNodePropertyChanged();
        }

        /// <summary>
        /// Method to clear all the nodes
        /// </summary>
        internal void Clear()
        {
            // Removes all top-level nodes, and with them their subtrees, then calls ClearInstance
            // on the two node holders so the next load starts from empty ones.
            ComponentsTreeView.WorkpieceTree.TreeModel.Root.Children.Clear();
            NodeWorkpieces.ClearInstance();
            NodeTemplates.ClearInstance();
        }

        /// <summary>
        /// Method to Delete the workpiece after delete command.
        /// </summary>
        /// <param name="importedWorkpiece">DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent</param>
        internal void DeleteWorkpiece(DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent importedWorkpiece)
        {
            // Matches the reference's WorkPieceUniqueId against the station component's UniqueId,
            // then removes it by the reference's own UniqueId; if nothing matches, the call does
            // nothing.
            ArcWorkpiece workpieceRef = WorkPieceManager.Instance.WorkPieceCollection.WorkpieceRefs.FirstOrDefault(x => x.WorkPieceUniqueId == importedWorkpiece.UniqueId);
            if (workpieceRef != null)
            {
                WorkPieceManager.Instance.WorkPieceCollection.RemoveWorkpieceRef(workpieceRef.UniqueId);
            }
        }
    }
}
