using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Markup
{
    /// <summary>
    /// Split Markup: splits a markup curve of a part in two at a length from its start.
    /// </summary>
    public partial class UCEditMarkup : UserControl
    {
        private const int SamplesPerEdge = 8;
        private readonly Part _part;
        private readonly List<Wire> _wires;

        public UCEditMarkup(Part part)
        {
            InitializeComponent();
            _part = part;
            _wires = part?.GetWireList() ?? new List<Wire>();

            m_PartName.Text = part?.Name;
            m_Help.Text = ResManager.GetString("SplitMarkup_Help");
            m_lbCurrentLength.Content = ResManager.GetString("CurrentLength") + " (mm)";
            m_lbSplitLength.Content = ResManager.GetString("START_POINT");
            m_UpdateMarkup.Content = ResManager.GetString("RETAIN_ORIGINAL_MARKUP");
            m_Split.Content = ResManager.GetString("SPLIT");
            m_Close.Content = ResManager.GetString("BTN_CLOSE");
            for (int i = 0; i < _wires.Count; i++)
                m_Curve.Items.Add(part.Name + "_" + (i + 1));
            if (_wires.Count > 0)
                m_Curve.SelectedIndex = 0;
        }

        private Wire SelectedWire => m_Curve.SelectedIndex >= 0 ? _wires[m_Curve.SelectedIndex] : null;

        private void m_Curve_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            double length = (SelectedWire?.Length ?? 0) * 1000;
            m_CurrentLength.Text = length.ToString("0.0", CultureInfo.InvariantCulture);
            m_SplitLength.Text = (length / 2).ToString("0.0", CultureInfo.InvariantCulture);
        }

        private void m_Split_Click(object sender, RoutedEventArgs e)
        {
            Wire wire = SelectedWire;
            if (wire == null)
                return;
            if (!double.TryParse(m_SplitLength.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double splitLength)
                || splitLength <= 0 || splitLength >= wire.Length * 1000)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ResManager.GetString("MSG_InvalidInput"));
                return;
            }

            ArcHelperFunctions.WithUndo(ResManager.GetString("Split_Markup"), () => SplitWire(_part, wire, splitLength / 1000, m_UpdateMarkup.IsChecked == true));
            Helper.OutputLog(LogMessageSeverity.Information, ResManager.GetString("LOG_MSG_SPLIT_MARKUP") + ": " + _part.Name);
            UIManager.Instance.CloseRightTWControl();
        }

        private void m_Close_Click(object sender, RoutedEventArgs e)
        {
            UIManager.Instance.CloseRightTWControl();
        }

        /// <summary>
        /// Adds to the part two curves that follow the wire from its start to splitLength and from there to its end;
        /// the wire's own body is removed when replaceOriginal is set.
        /// </summary>
        internal static void SplitWire(Part part, Wire wire, double splitLength, bool replaceOriginal)
        {
            double split = splitLength / wire.Length;
            List<double> fractions = new List<double>();
            double run = 0;
            foreach (Coedge coedge in wire.Coedges)
            {
                for (int i = 0; i < SamplesPerEdge; i++)
                    fractions.Add((run + coedge.Edge.Length * i / SamplesPerEdge) / wire.Length);
                run += coedge.Edge.Length;
            }
            fractions.Add(1.0);

            PpProcessPathSection section = new PpProcessPathSection(wire, new Vector3(0, 0, 1), wire.StartVertex.Position);
            Matrix4 toLocal = part.Transform.GlobalMatrix.Inverse();
            Func<IEnumerable<double>, Vector3[]> points = f => f.Select(x => toLocal.MultiplyPoint(section.GetPointOnWire(x))).ToArray();

            Body first = Body.CreatePolyLine(points(fractions.Where(f => f < split).Concat(new[] { split })));
            Body second = Body.CreatePolyLine(points(new[] { split }.Concat(fractions.Where(f => f > split))));
            string name = wire.Body?.Name ?? part.Name;
            first.Name = name + "_1";
            second.Name = name + "_2";
            if (replaceOriginal && wire.Body != null)
                part.Bodies.Remove(wire.Body);
            part.Bodies.Add(first);
            part.Bodies.Add(second);
        }
    }
}
