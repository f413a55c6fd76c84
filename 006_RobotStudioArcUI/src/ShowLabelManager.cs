/*
 * Keeps on-screen labels for selected parts and markup geometry in step with the station selection
 * and with project changes. One lazily created instance subscribes to idle, project-change and
 * selection events. A new selection updates labels at once, while deselections are queued in
 * deselectedobjects and project changes only set _RefreshLabelsAtIdle, so that work waits for the
 * next idle tick. ListParts maps each labelled object's UniqueId to a LabelDetails whose
 * TempWireList draws the label; removing an entry clears its wire list before dropping the key.
 * When a selection adds no new label, the active path procedure's markup group can be labelled
 * instead, and _ActivePathUniqueId stops the same path from being redrawn on every update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using System.Drawing;

using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Environment;

using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Markup;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public sealed class ShowLabelManager
    {
        #region Variables
        /// <summary>
        /// Backing field for Instance. The getter creates it on first read, and UnSubscribeEvents
        /// sets it back to null, so the next read builds a new manager that subscribes again.
        /// </summary>
        private static ShowLabelManager _instance = null;
        /// <summary>
        /// One entry per labelled object, keyed by UniqueId. AddLabelItem checks for the key so
        /// that a Part already labelled is not drawn a second time.
        /// </summary>
        public Dictionary<string, LabelDetails> ListParts = new Dictionary<string, LabelDetails>();
        /// <summary>
        /// Objects deselected since the last update. UpdateSelectedObjects removes their labels and
        /// then empties this list.
        /// </summary>
        private List<object> deselectedobjects = new List<object>();
        /// <summary>
        /// Objects waiting to be relabelled. The idle handler passes each one to ModifyPosition and
        /// then clears the list.
        /// </summary>
        private List<ProjectObject> _LabelListToModify = new List<ProjectObject>();
        /// <summary>
        /// Set by the project-change handler. The next idle tick then runs UpdateSelectedObjects,
        /// and ShowPathMarkups redraws even if the active path id has not changed.
        /// </summary>
        private bool _RefreshLabelsAtIdle;
        private bool _isMarkupEnabled;
        private bool _ShowActiveMarkup;
        /// <summary>
        /// UniqueId of the path whose markups were last shown. Every removal resets it to empty,
        /// which forces the path markups to be redrawn later.
        /// </summary>
        private string _ActivePathUniqueId = String.Empty;
        /// <summary>
        /// Label style for parts where Helper.IsProsessSectionAvailable is true. Other parts get a
        /// default LabelSpec.
        /// </summary>
        public static readonly LabelSpec MarkupWithProcessSection = new LabelSpec()
        {
            FontSize = 15,
            BackgroundColor = Color.SpringGreen,
            TextColor = Color.Blue
        };
        #endregion Variables

        #region Constructors

        /// <summary>
        /// Private, so Instance is the only way to create a manager, and every manager is
        /// subscribed to events from the start.
        /// </summary>
        private ShowLabelManager()
        {
            SubscribeEvents();
        }
        #endregion

        #region Properties
        public List<Part> Markups
        {
            get
            {
                return UIHelperFunctions.GetAllMarkups();
            }
        }

        public static ShowLabelManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ShowLabelManager();
                }
                return _instance;
            }

            set { _instance = value; }
        }

        public bool IsMarkupEnabled
        {
            get { return _isMarkupEnabled; }
            set
            {
                _isMarkupEnabled = value;
                // Setting the flag applies it at once. Turning it off runs the else branch of
                // UpdateSelectedObjects, which removes every label.
                UpdateSelectedObjects();
            }
        }

        public bool ShowActiveMarkup
        {
            get { return _ShowActiveMarkup; }
            set
            {
                _ShowActiveMarkup = value;
                // Re-evaluates at once, so switching this off drops the path labels when the
                // selection adds nothing new.
                UpdateSelectedObjects();
            }
        }
        #endregion Properties
        public void SubscribeEvents()
        {
            // Existing handlers are removed first, so one call leaves exactly one subscription per
            // event. This call also sets _instance to null.
            UnSubscribeEvents();
            _RefreshLabelsAtIdle = false;
            UIEnvironment.Idle += UIEnvironment_Idle;
            ProjectObject.ProjectObjectChanged += ProjectObject_ProjectObjectChanged;
            Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved += SelectedObjects_ObjectRemoved;
        }
        private void UIEnvironment_Idle(object sender, EventArgs e)
        {
            // A pending refresh runs on its own and returns early. Queued position changes then
            // wait until the next idle tick.
            if (_RefreshLabelsAtIdle)
            {
                UpdateSelectedObjects();

                _RefreshLabelsAtIdle = false;
                return;
            }
            if (_LabelListToModify.Count > 0)
            {
                for (var i = 0; i < _LabelListToModify.Count; i++)
                {
                    this.ModifyPosition(_LabelListToModify[i]);
                }
                _LabelListToModify.Clear();
            }
        }
        private void SelectedObjects_ObjectRemoved(object sender, SelectionEventArgs e)
        {
            // Only parts and groups get labels, so only they are remembered for removal. While
            // ListParts is empty there is nothing to remove, so nothing is queued.
            if (e.SelectionObject is Part || e.SelectionObject is GraphicComponentGroup)
            {
                if (ListParts.Count > 0 && !deselectedobjects.Contains(e.SelectionObject))
                {
                    deselectedobjects.Add(e.SelectionObject);
                }
            }
        }
        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            // Adding an object updates at once, and the same update also applies any deselections
            // queued so far.
            UpdateSelectedObjects();
        }
        private void UpdateSelectedObjects()
        {
            List<object> lstSelections = Selection.SelectedObjects.ToList();

            // Removal runs before adding. An object that was deselected but is in the selection
            // again gets its label rebuilt rather than lost.
            RemoveLabelFromCollection(deselectedobjects);

            deselectedobjects.Clear();

            if (IsMarkupEnabled)
            {
                // Returns true only when ListParts grew. For example, if three labels exist and
                // every selected part is already among them, the count stays at 3, the result is
                // false, and the path branch below runs.
                if (!AddLabelToCollection(lstSelections))
                {
                    if (ShowActiveMarkup)
                    {
                        RsPathProcedure pathProcedure = Station.ActiveStation?.ActiveTask?.ActivePathProcedure;
                        // Redraws only when the active path has changed or a refresh is pending.
                        // ShowPathMarkups first removes the old Markup-type labels itself.
                        if (pathProcedure != null && (_ActivePathUniqueId != pathProcedure.UniqueId || _RefreshLabelsAtIdle))
                        ShowPathMarkups(pathProcedure);
                    }
                    else
                        RemoveAllLabel();
                }
            }
            else
            {
                // With markup disabled, every label is removed, whatever its type.
                RemoveAllLabel();
            }
        }
        /// <summary>
        /// Visits selected parts, the children of selected groups and their grandchildren; deeper
        /// levels are not visited. Parts that already have a label are skipped by AddLabelItem, so
        /// the count grows only for new labels.
        /// </summary>
        public bool AddLabelToCollection(List<object> ob)
        {
            int tempLabelCount = ListParts.Count;
            foreach (object obj in ob)
            {
                if (obj is Part)
                    AddLabel(obj as Part, Helper.IsProsessSectionAvailable(obj as Part) ? MarkupWithProcessSection : null);
                if (obj is GraphicComponentGroup)
                {
                    foreach (ProjectObject child in (obj as GraphicComponentGroup).Children)
                    {
                        if (child is Part)
                            AddLabel(child as Part, Helper.IsProsessSectionAvailable(child as Part) ? MarkupWithProcessSection : null);
                        if (child is GraphicComponentGroup)
                        {
                            foreach (ProjectObject child2 in (child as GraphicComponentGroup).Children)
                            {
                                AddLabel(child2 as Part, Helper.IsProsessSectionAvailable(child2 as Part) ? MarkupWithProcessSection : null);
                            }
                        }
                    }
                }
            }
            return (ListParts.Count > tempLabelCount);
        }
        /// <summary>
        /// Uses the same two-level walk as AddLabelToCollection, so every label added from a group
        /// can be removed the same way.
        /// </summary>
        public void RemoveLabelFromCollection(List<object> ob)
        {
            foreach (object obj in ob)
            {
                if (obj is Part)
                    RemoveLabel(obj as Part);
                if (obj is GraphicComponentGroup)
                {
                    foreach (ProjectObject child in (obj as GraphicComponentGroup).Children)
                    {
                        if (child is Part)
                            RemoveLabel(child as Part);
                        if (child is GraphicComponentGroup)
                        {
                            foreach (ProjectObject child2 in (child as GraphicComponentGroup).Children)
                            {
                                RemoveLabel(child2 as Part);
                            }
                        }
                    }
                }
            }
        }
        private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            // Changes are ignored while markup is off. The next enable calls UpdateSelectedObjects
            // anyway.
            if (!IsMarkupEnabled || e.ChangedObject == null)
                return;

            switch (e.ChangeType)
            {
                case ProjectObjectChangeType.AttributeAdded:
                case ProjectObjectChangeType.AttributeRemoved:
                case ProjectObjectChangeType.ServiceAdded:
                case ProjectObjectChangeType.ServiceRemoved:
                    // Only marks a refresh for the next idle tick, so a burst of attribute or
                    // service changes leads to a single update.
                    if (e.ChangedObject is GraphicComponent || e.ChangedObject is ArcMarkUpPart || e.ChangedObject is ArcMarkupGCG || e.ChangedObject is ArcWorkpiece)
                        _RefreshLabelsAtIdle = true;
                    break;
                case ProjectObjectChangeType.Child:
                    // Child changes count only for groups that carry the ArcWorkpiece attribute.
                    // The cast depends on the display name being exactly "Group".
                    if (e.ChangedObject.TypeDisplayName == "Group" && ((GraphicComponentGroup)e.ChangedObject).Attributes.ContainsAttributeKey("ArcWorkpiece"))
                        _RefreshLabelsAtIdle = true;
                    break;
                default:
                    break;
            }
        }
        private bool IsWirePart(Part WirePart)
        {
            // Looks only at the first body. A part with no bodies returns false without indexing
            // into the list.
            return WirePart.Bodies.Count > 0 && WirePart.Bodies[0].Wires.Count > 0;
        }
        /// <summary>
        /// Collects markup and workpiece objects among the direct children and grandchildren. When
        /// a direct child matches, its own children are not searched.
        /// </summary>
        private List<ProjectObject> Getchildren(ProjectObject obj)
        {
            List<ProjectObject> Children = new List<ProjectObject>();

            foreach (ProjectObject child in obj.Children)
            {
                if (child is ArcMarkUpPart || child is ArcMarkupGCG || child is ArcWorkpiece)
                    Children.Add(child);
                else
                {
                    foreach (ProjectObject child2 in child.Children)
                    {
                        if (child2 is ArcMarkUpPart || child2 is ArcMarkupGCG || child2 is ArcWorkpiece)
                            Children.Add(child2);
                    }
                }
            }
            return Children;
        }
        private void RefreshLabels()
        {
            try
            {
                // Keys are copied first because entries are removed while the loop runs, and a
                // Dictionary cannot change during enumeration.
                List<string> lstItems = ListParts.Keys.ToList();
                foreach (string uId in lstItems)
                {
                    // An id that no longer resolves in the station means the object is gone. Its
                    // wires are cleared before the entry is dropped.
                    var v = StationHelper.GetObjectFromUniqueId(uId)?.FirstOrDefault();
                    if (v == null)
                    {
                        if (ListParts[uId] != null)
                            ListParts[uId].WireList.Clear();
                        ListParts.Remove(uId);
                    }
                }
            }
            catch (Exception e)
            {
                Helper.OutputLog(LogMessageSeverity.Error, e.Message);
            }
        }
        private void ModifyPosition(ProjectObject changedObj)
        {
            try
            {
                // Removing before adding forces the label to be rebuilt, because AddLabelItem
                // skips a Part that already has a key.
                if (ListParts.ContainsKey(changedObj.UniqueId))
                {
                    RemoveLabel(changedObj);
                }
                AddLabelItem(changedObj);
            }
            catch (Exception e)
            {
                Helper.OutputLog(LogMessageSeverity.Error, e.Message);
            }
        }

        private void RefreshLabels(ProjectObject eChangedObject)
        {
            // Looks the object up again by id: if it still exists it is relabelled, otherwise its
            // label is removed.
            ProjectObject FoundObject = StationHelper.GetObjectFromUniqueId(eChangedObject?.UniqueId)?.FirstOrDefault();
            if (FoundObject != null)
            {
                AddLabelItem(FoundObject);
            }
            else
            {
                RemoveLabel(eChangedObject);
            }
        }

        private void AddLabelItem(ProjectObject part, LabelSpec spec = null)
        {
            try
            {
                Part p = part as Part;
                if (p != null)
                {
                    // A Part gets a label only once. Adding the same Part again does nothing and
                    // leaves ListParts.Count unchanged.
                    if (!ListParts.ContainsKey(part.UniqueId))
                        AddPart(part, p, spec);
                }
                else
                {
                    // A non-Part gets a LabelDetails with the default Type and calls ShowLabels
                    // with the spec only, without a Part.
                    ListParts.Add(part.UniqueId, new LabelDetails());
                    ListParts[part.UniqueId].WireList.ShowLabels(spec);
                }
            }
            catch (Exception e)
            {
                Helper.OutputLog(LogMessageSeverity.Error, e.Message);
            }
        }

        private void AddPart(ProjectObject part, Part p, [Optional] LabelSpec spec)
        {
                // The entry is marked as Markup, so RemoveAllLabel(LabelType.Markup) also clears
                // it. A null spec is replaced by a default LabelSpec.
                ListParts.Add(part.UniqueId, new LabelDetails() { Type = LabelType.Markup });
            if (spec == null)
                spec = new LabelSpec();
            ListParts[part.UniqueId].WireList.ShowLabels(p, spec);
        }

        /// <summary>
        /// An explicit spec is used as given. Otherwise only Parts are labelled, using the
        /// process-section style when it applies and a default spec from AddPart when it does not.
        /// A non-Part with no spec is ignored.
        /// </summary>
        public void AddLabel(ProjectObject part, [Optional] LabelSpec spec)
        {
            if (spec != null)
            {
                AddLabelItem(part, spec);
                return;
            }
            if (part is Part p)
            {
                spec = DRAVEVIO.Robotics.RobotStudioArc.Common.Helper.IsProsessSectionAvailable(p) ? MarkupWithProcessSection : null;
                AddLabelItem(part, spec);
            }
        }

        /// <summary>
        /// Unlike AddLabel, the spec is passed on unchanged even when null, so non-Part objects are
        /// labelled too.
        /// </summary>
        public void AddLabels(List<ProjectObject> lstObjects, [Optional] LabelSpec spec)
        {
            foreach (ProjectObject po in lstObjects)
            {
                AddLabelItem(po, spec);
            }
        }

        public void RemoveLabel(ProjectObject part)
        {
            // Any removal clears the active path id, so the next update redraws the path markups.
            _ActivePathUniqueId = String.Empty;
            try
            {
                if (part != null)
                {
                    if (ListParts.ContainsKey(part.UniqueId))
                    {
                        if (ListParts[part.UniqueId] != null)
                            ListParts[part.UniqueId]?.WireList.Clear();
                        ListParts.Remove(part.UniqueId);
                    }
                }
            }
            catch (Exception e)
            {
                Helper.OutputLog(LogMessageSeverity.Error, e.Message);
            }
        }

        public void RemoveAllLabel()
        {
            try
            {
                _ActivePathUniqueId = String.Empty;
                // Clears every wire list and then the whole dictionary, which also drops entries
                // of every LabelType.
                foreach (KeyValuePair<string, LabelDetails> pair in ListParts)
                {
                    pair.Value.WireList.Clear();
                }
                ListParts.Clear();
            }
            catch (Exception e)
            {
                Helper.OutputLog(LogMessageSeverity.Error, e.Message);
            }
        }
        public void RemoveAllLabel(LabelType type)
        {
            _ActivePathUniqueId = String.Empty;
            // Markup labels are first shown for every markup part if the helper reports that some
            // are missing.
            if (!UIHelperFunctions.IsAllMarkupLabelShown())
                ShowAllMarkupLabels();

            // Works over a snapshot so that matching entries can be removed while looping.
            foreach (KeyValuePair<string, LabelDetails> pair in ListParts.ToList())
            {
                if (pair.Value.Type == type)
                {
                    pair.Value.WireList.Clear();
                    ListParts.Remove(pair.Key);
                }
            }
        }
        public void ShowPathMarkups(RsPathProcedure path)
        {
            // Clears the labels of the previous path before the new ones are drawn.
            RemoveAllLabel(LabelType.Markup);
            if (IsMarkupEnabled)
            {
                GraphicComponentGroup MarkupGroup = path.GetMarkupGroup();
                if (MarkupGroup != null)
                {
                    // The path id is recorded only when a markup group exists. Without a group,
                    // the path is tried again on the next update.
                    _ActivePathUniqueId = path.UniqueId;
                    foreach (GraphicComponent p in MarkupGroup.GraphicComponents)
                    {
                        if (p is Part)
                        {
                            Part part = (Part)p;
                            // Only parts whose base plate search side is defined get a label.
                            if (part.BasePlateSearchSideDefined())
                            {
                                part.GetMarkupDetails();
                                Instance.AddLabel(part);
                            }
                        }
                    }
                }
            }
            else
            {
                _ActivePathUniqueId = String.Empty;
            }
        }

        public void ShowAllMarkupLabels()
        {
            try
            {
                foreach (Part p in Markups)
                {
                    // Always passes a non-null spec. Parts that already have a label are skipped
                    // by AddLabelItem.
                    AddLabelItem(p, Helper.IsProsessSectionAvailable(p) ? MarkupWithProcessSection : new LabelSpec());
                }
            }
            catch (Exception e)
            {
                Helper.OutputLog(LogMessageSeverity.Error, e.Message);
            }
        }

        public void UnSubscribeEvents()
        {
            UIEnvironment.Idle -= UIEnvironment_Idle;
            ProjectObject.ProjectObjectChanged -= ProjectObject_ProjectObjectChanged;
            Selection.SelectedObjects.ObjectAdded -= SelectedObjects_ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved -= SelectedObjects_ObjectRemoved;
            // Setting the field to null makes the next Instance read create a new manager and
            // subscribe again.
            _instance = null;
        }
    }
    public class LabelDetails
    {
        public TempWireList WireList
        {
            get;
            set;
        }
        public LabelType Type
        {
            get;
            set;
        }
        /// <summary>
        /// Creates the wire list up front, so removal code can call WireList.Clear on any entry.
        /// </summary>
        public LabelDetails()
        {
            WireList = new TempWireList();
        }
    }
}
