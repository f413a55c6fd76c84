using System;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Singleton holding the station's workpieces (as TemplateManager holds its templates) and the workpiece being imported.
    /// </summary>
    public class WorkPieceManager
    {
        private static WorkPieceManager workPieceManager;
        private ArcWorkpieces workPieceCollection;

        private WorkPieceManager()
        { }

        public static WorkPieceManager Instance
        {
            get
            {
                if (workPieceManager == null)
                {
                    workPieceManager = new WorkPieceManager();
                }
                return workPieceManager;
            }
        }

        /// <summary>
        /// The workpieces of the active station.
        /// </summary>
        public ArcWorkpieces WorkPieceCollection
        {
            get
            {
                if (workPieceCollection == null)
                {
                    CustomProjectObject.RegisterType<ArcWorkpieces>("ArcWorkpieces");
                    // the station's own when it was saved with one
                    workPieceCollection = Station.ActiveStation?.ArcWorkpiecesExt().FirstOrDefault();
                    if (workPieceCollection == null)
                    {
                        workPieceCollection = new ArcWorkpieces() { Name = "ArcWorkpieces" };
                        workPieceCollection.SetParent(Station.ActiveStation);
                    }
                }
                return workPieceCollection;
            }
        }

        /// <summary>
        /// The number of graphic components before an import (to find the imported ones).
        /// </summary>
        public int GraphicalComponentCount { get; set; }

        /// <summary>
        /// The workpiece imported last.
        /// </summary>
        public GraphicComponent ImportedWorkpiece { get; private set; }

        public void SetImportedWorpiece(GraphicComponent workpiece)
        {
            ImportedWorkpiece = workpiece;
        }

        public void DisposeImportedWorkpiece()
        {
            ImportedWorkpiece = null;
        }

        /// <summary>
        /// Identifies a graphic component as workpiece: its node in the components browser and its ref in the collection.
        /// </summary>
        public void AddToComponentsBrowser(GraphicComponent workpiece)
        {
            try
            {
                var rootNode = UIManager.Instance.PowerPacComponentsBrowser.ComponentsTreeView.WorkpieceTree.TreeModel.Root;
                if (!rootNode.Children.Contains(NodeWorkpieces.Instance))
                {
                    rootNode.Children.Insert(0, NodeWorkpieces.Instance);
                }
                ArcWorkpiece arcWorkpiece = UIManager.Instance.PowerPacComponentsBrowser.LoadComponentsBrowser(workpiece);
                if (arcWorkpiece != null && WorkPieceCollection.WorkpieceRefs.All(x => x.WorkPieceUniqueId != arcWorkpiece.WorkPieceUniqueId))
                {
                    WorkPieceCollection.AddWorkpieceRef(arcWorkpiece);
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Keeps the workpiece's ref in step with the component (its visibility).
        /// </summary>
        public void UpdateWorkpieceBasedOnConfiguration(GraphicComponent workpiece)
        {
            ArcWorkpiece workpieceRef = WorkPieceCollection.WorkpieceRefs.FirstOrDefault(x => x.WorkPieceUniqueId == workpiece.UniqueId);
            if (workpieceRef != null)
            {
                workpieceRef.Visible = workpiece.Visible;
            }
        }

        /// <summary>
        /// Forgets the closed station's workpieces.
        /// </summary>
        public void DisposeOnStationClose()
        {
            workPieceCollection = null;
            ImportedWorkpiece = null;
            GraphicalComponentCount = 0;
        }
    }
}
