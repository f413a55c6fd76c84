using System.Collections.Generic;

using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;

using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.ProcessPac
{
    /// <summary>
    /// PpProcessPathSectionList holds a list of PpProcessPathSection's
    /// representing all Wires within the part
    /// </summary>
    public class PpProcessPathSectionList
    {
        /// <summary>
        /// Mode of PpProcessPathSectionList
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// No Preview Wires selected, new selction of wire can be done
            /// </summary>
            NewSelection = 0,
            /// <summary>
            /// Preview MountingPoint are done for at least one wires
            /// </summary>
            Preview = 1,
            /// <summary>
            /// Precalculate ProcessPoints list are done in PpProcessPathSectionList
            /// </summary>
            ProcessPointsGenerated = 2,
        }
        /// <summary>
        /// Hold a list of PpProcessPathSection
        /// </summary>
        private List<PpProcessPathSection> _ProcessPathList = new List<PpProcessPathSection>();
        /// <summary>
        /// Index Active in List
        /// </summary>
        private int _IndexActive = -1;
        /// <summary>
        /// Constructor
        /// </summary>
        public PpProcessPathSectionList()
        {
        }
        /// <summary>
        /// Initialize PpProcessPathSection, all Paths within the Part will be processed
        /// </summary>
        public void InitProcessPathSections(Wire wire, Vector3 HitPoint, double ProcessSide, bool ReversePath, double CordaFault, double MinDistance)
        {
            Part ParentPart = wire.GetInternalParentOfType<Part>();
            List<Wire> wire_list = ParentPart.GetWireList();
            PpProcessPathSection temp = null;
            for (int i = 0; i < wire_list.Count; ++i)
            {
                if (wire_list[i].Equals(wire))
                {
                    _IndexActive = i;
                    temp = new PpProcessPathSection(wire_list[i], HitPoint, ProcessSide, ReversePath, CordaFault, MinDistance);
                }
                else
                {
                    Vector3 v = ParentPart.Transform.GlobalMatrix.MultiplyPoint(wire_list[i].StartVertex.Position);
                    temp = new PpProcessPathSection(wire_list[i], v, ProcessSide, ReversePath, CordaFault, MinDistance);
                }
                temp.Index = i; 
                temp.LastItem = i == wire_list.Count - 1;
                this._ProcessPathList.Add(temp);
            }
        }
        /// <summary>
        /// Update all Preview ProcessPathSection except currest selected Preview WireSegment
        /// </summary>
        public void UpdateNotActiveProcessPathSections(Vector3 PointerVector, List<string> ExcluedPartList)
        {
            for (int i = 0; i < this._ProcessPathList.Count; ++i)
            {
                if (i != _IndexActive)
                {
                    Vector3 v = new Vector3();
                    double segment_len = 0;
                    if (this._ProcessPathList[i].GetPathVectorAtStart(out v, out segment_len))
                    {
                        this._ProcessPathList[i].UpdateBasePlateNormal(PointerVector, v, ExcluedPartList);
                    }
                }
            }
        }
        /// <summary>
        /// Get active wire index
        /// </summary>
        public int Index
        {
            get
            {
                return _IndexActive;

            }
        }
        /// <summary>
        /// Clear temporary graphic
        /// </summary>
        public void ClearTemporaryGraphics()
        {
            foreach (PpProcessPathSection pps in this._ProcessPathList)
            {
                pps.ClearTemporaryGraphics();
                if (pps.ProcessPointsGenerated())
                {
                    pps.ProcessPoints.ClearTemporaryGraphics();
                }
            }
        }

        /// <summary>
        /// Show temporary path for active wire index
        /// </summary>
        public void ShowTemporaryGraphics()
        {
            foreach (PpProcessPathSection pps in this._ProcessPathList)
            {
                if (pps.Index == this._IndexActive)
                {
                    pps.ShowTemporaryGraphics();
                }
                if (pps.ProcessPointsGenerated())
                {
                    pps.ProcessPoints.ShowTemporaryGraphics();
                }
            }
        }
        /// <summary>
        /// Remove all content and parameters
        /// </summary>
        public void Clear()
        {
            if (this._ProcessPathList.Count > 0)
            {
                foreach (PpProcessPathSection pps in this._ProcessPathList)
                {
                    pps.DisableInvKin();
                    pps.Clear();
                }
            }
            this._ProcessPathList.Clear();
            this._IndexActive = -1;
        }
        /// <summary>
        /// Generate process points based on current setup
        /// </summary>
        public void GenerateProcessPoints(Mechanism TaskMechanism, double MaxLinAngle, double CornerDistance, bool SetAll_RCS_Z_Normal, bool SetAll_RCS_Z_To_Center, List<string> ExcluedPartList)
        {
            foreach (PpProcessPathSection pps in this._ProcessPathList)
            {
                pps.GenerateProcessPoints(MaxLinAngle, CornerDistance, SetAll_RCS_Z_Normal, SetAll_RCS_Z_To_Center, ExcluedPartList);
                pps.InitInvKin(TaskMechanism);
            }
        }
        /// <summary>
        /// Return start processpath point
        /// </summary>
        public Vector3 GetProcessPathStart()
        {
            Vector3 v = new Vector3();
            if (this._ProcessPathList.Count > 0)
            {
                v = this._ProcessPathList[0].ProcessPoints.GetProcessPathStart();
            }
            return v;
        }
        /// <summary>
        /// Return end processpath point
        /// </summary>
        public Vector3 GetProcessPathEnd()
        {
            Vector3 v = new Vector3();
            if (this._ProcessPathList.Count > 0)
            {
                v = this._ProcessPathList[this._ProcessPathList.Count - 1].ProcessPoints.GetProcessPathEnd();
            }
            return v;
        }
        /// <summary>
        /// Return mode value based on any precalolcated values
        /// </summary>
        public Mode GetMode()
        {
            Mode mod = Mode.NewSelection;
            if (this._ProcessPathList.Count > 0)
            {
                for(int i = 0; i < this._ProcessPathList.Count; i++)
                {
                    if (this._ProcessPathList[i].InPreviewMode())
                    {
                        mod = Mode.Preview;
                        break;
                    }
                    else if (this._ProcessPathList[i].ProcessPointsGenerated())
                    {
                        mod = Mode.ProcessPointsGenerated;
                        break;
                    }
                }
            }
            return mod;
        }
        /// <summary>
        /// Return mode value based on any precalolcated values
        /// </summary>
        public Mode GetMode(Wire w, out bool IndexUpdated)
        {
            Mode mod = Mode.NewSelection;
            IndexUpdated = false;
            if (this._ProcessPathList.Count > 0)
            {
                for (int i = 0; i < this._ProcessPathList.Count; i++)
                {
                    if (this._ProcessPathList[i].ProcessPointsGenerated(w))
                    {
                        if(this._IndexActive != i)
                        {
                            IndexUpdated = true;
                            this._IndexActive = i;
                        }
                        mod = Mode.ProcessPointsGenerated;
                        break;
                    }
                    else if (this._ProcessPathList[i].InPreviewMode(w))
                    {
                        if (this._IndexActive != i)
                        {
                            IndexUpdated = true;
                            this._IndexActive = i;
                        }
                        mod = Mode.Preview;
                        break;
                    }
                }
            }
            return mod;
        }
        /// <summary>
        /// Add a new PpProcessPathSection in list
        /// </summary>
        public void Add(PpProcessPathSection NewSection)
        {
            this._ProcessPathList.Add(NewSection);
        }
        /// <summary>
        /// Return one PpProcessPathSection based on current index value
        /// </summary>
        public PpProcessPathSection GetProcessPathSection(int Index)
        {
            if(Index < 0)
            {
                return null;
            }
            else if (this._ProcessPathList.Count > 0 && Index < this._ProcessPathList.Count)
            {
                this._IndexActive = Index;
                return this._ProcessPathList[Index];
            }
            return null;
        }
        /// <summary>
        /// Return the size of PpProcessPathSectionList
        /// </summary>
        public int GetProcessPathSectionCount
        {
            get
            {
                return this._ProcessPathList.Count;
            }
        }
        /// <summary>
        /// Return one PpProcessPathSection based on current index value
        /// </summary>
        public PpProcessPathSection GetActiveProcessPathSection()
        {
            if (this._ProcessPathList.Count > 0)
            {
                return this._ProcessPathList[this._IndexActive];
            }
            return null;
        }
        /// <summary>
        /// Reverse ProcessPoints direction
        /// </summary>
        public void ReverseDirection()
        {
            if (this._ProcessPathList.Count > 0)
            {
                foreach(PpProcessPathSection pps in this._ProcessPathList)
                {
                    pps.ReverseDirection();
                }
            }
        }
    }
}
