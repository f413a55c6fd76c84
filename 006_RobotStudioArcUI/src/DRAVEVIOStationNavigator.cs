/*
 * Holds the settings for one position input as public fields: label and vector text, two integer
 * modes, and flags for face selection and for whether the position or vector may change. Callers
 * build it through one of three constructors, which differ only in how many fields they set.
 */
using System;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class PosInputData
    {
        public int SelectionMode;
        public int SnapMode;
        public bool SelectFace;
        public string LabelText;
        public string VectorText;
        public bool PosChangable;
        public bool VectorChangable;

        public PosInputData()
        {
            // Strings start empty rather than null, and both modes start at zero.
            LabelText = String.Empty;
            VectorText = String.Empty;
            SelectionMode = 0;
            SnapMode = 0;
            SelectFace = false;
            PosChangable = false;
            VectorChangable = false;
        }

        public PosInputData(string LabelText, string VectorText, int SelectionMode, int SnapMode, bool SelectFace, bool PosChangable)
        {
            this.LabelText = LabelText;
            this.VectorText = VectorText;
            this.SelectionMode = SelectionMode;
            this.SnapMode = SnapMode;
            this.SelectFace = SelectFace;
            this.PosChangable = PosChangable;
            // This overload always leaves the vector unchangeable; use the seven-argument overload
            // to allow vector changes.
            VectorChangable = false;
        }

        public PosInputData(string LabelText, string VectorText, int SelectionMode, int SnapMode, bool SelectFace, bool PosChangable, bool VectorChangable)
        {
            this.LabelText = LabelText;
            this.VectorText = VectorText;
            this.SelectionMode = SelectionMode;
            this.SnapMode = SnapMode;
            this.SelectFace = SelectFace;
            this.PosChangable = PosChangable;
            this.VectorChangable = VectorChangable;
        }


    }
}
