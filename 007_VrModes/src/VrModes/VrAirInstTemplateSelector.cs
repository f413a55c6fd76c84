/*
 * Static selector classes each keep a list of names, a shortened copy for display and a selected
 * index. A consumer reads Updated to see whether the index changed since it last looked, and sets
 * Updated to false to take a new snapshot. Init swaps in a new name list, rebuilds the display
 * names, keeps the index within the list and forces Updated to true. Animation2 queues eased
 * animation actions and runs them from repeated Step calls, each run wrapped in an undo delta
 * state, and completes the returned Task once the action has run at full progress.
 * VrSelectedMechanism holds mechanism names whose shortened list is rebuilt only on request.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.RobotStudioArc.VR;

using RobotStudio.Services.Graphics;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    #region preparation classes
    //preparation class
    public                          static class    VrAirInstTemplateSelector
    {
        public static List<string> Names            = new List<string>();
        public static List<string> DisplayNames     = new List<string>();
        public static int NamesListIndex { get; set; } = 0;
        /// <summary>
        /// Snapshot of the index as last acknowledged; -1 is the marker that Setting Updated to
        /// true writes, so Updated reads true for any index other than -1.
        /// </summary>
        private static int _NamesListIndexLast = -1;

        /// <summary>
        /// Both getters index straight into the lists, so an empty list or an index past the end
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static string        GetSelectedtName()      { return Names[NamesListIndex]; }
        public static string        GetSelectedtDisplayName()      { return DisplayNames[NamesListIndex]; }
        public static void          SetListIndexByName(string Name)
        {
            // Unknown names leave the index alone; with duplicates IndexOf picks the first match.
            // The snapshot is not touched, so a change of index shows up as Updated.
            if (Names.Contains(Name))
                NamesListIndex = Names.IndexOf(Name);
        }
        public static bool          Updated
        {
            get { return _NamesListIndexLast != NamesListIndex; }
            // True forces a pending change by resetting the snapshot to -1; false records the
            // current index as seen.
            set { if (value) _NamesListIndexLast = -1; else _NamesListIndexLast = NamesListIndex; }
        }

        public static void Init(List<string> NameList)
        {
            // The caller's list is kept by reference, so later edits to it reach Names but not
            // DisplayNames until Init runs again.
            Names = NameList;
            DisplayNames.Clear();
            // Names longer than 15 characters are cut to 15 and then trimmed, so a space left at
            // the cut is removed; DisplayNames stays index-aligned with Names.
            for (int vCi = 0; vCi < Names.Count; vCi++)
                if (Names[vCi].Length > 15)
                    DisplayNames.Add(Names[vCi].Substring(0, 15).Trim());
                else
                    DisplayNames.Add(Names[vCi].Trim());

            // An index past the new end moves to the last entry; with an empty list this gives -1.
            if (NamesListIndex >= DisplayNames.Count)
                NamesListIndex = DisplayNames.Count - 1;
            // An index below zero moves to 0 only when there is an entry. With an empty list it
            // stays -1, which equals the snapshot Updated = true writes, so Updated then reads
            // false.
            if (NamesListIndex < 0 && DisplayNames.Count > 0)
                NamesListIndex = 0;

            Updated = true;
        }
    }
    public                          static class    VrSpeedDataSelector
    {
        public static List<string> Names            = new List<string>();
        public static List<string> DisplayNames     = new List<string>();
        public static int NamesListIndex { get; set; } = 0;
        private static int _NamesListIndexLast = -1;

        public static string GetSelectedtName() { return Names[NamesListIndex]; }
        public static string GetSelectedtDisplayName() { return DisplayNames[NamesListIndex]; }
        public static void SetListIndexByName(string Name)
        {
            // Unlike VrAirInstTemplateSelector, a successful lookup also moves the snapshot to the
            // new index, so a change made by name is not reported through Updated.
            if (Names.Contains(Name))
            {
                NamesListIndex = Names.IndexOf(Name);
                _NamesListIndexLast = NamesListIndex;
            }
        }
        public static bool Updated
        {
            get { return _NamesListIndexLast != NamesListIndex; }
            set { if (value) _NamesListIndexLast = -1; else _NamesListIndexLast = NamesListIndex; }
        }

        public static void Init(List<string> NameList)
        {
            Names = NameList;
            DisplayNames.Clear();
            for (int vCi = 0; vCi < Names.Count; vCi++)
                if (Names[vCi].Length > 15)
                    DisplayNames.Add(Names[vCi].Substring(0, 15).Trim());
                else
                    DisplayNames.Add(Names[vCi].Trim());

            // No lower clamp here: an empty list leaves the index at -1, and an index already
            // negative stays negative.
            if (NamesListIndex >= DisplayNames.Count)
                NamesListIndex = DisplayNames.Count - 1;

            Updated = true;
        }
    }
    public                          static class    VrZoneDataSelector
    {
        public static List<string> Names            = new List<string>();
        public static List<string> DisplayNames     = new List<string>();
        public static int NamesListIndex { get; set; } = 0;
        private static int _NamesListIndexLast = -1;

        public static string GetSelectedtName() { return Names[NamesListIndex]; }
        public static string GetSelectedtDisplayName() { return DisplayNames[NamesListIndex]; }
        public static void SetListIndexByName(string Name)
        {
            if (Names.Contains(Name))
            {
                // The snapshot follows the index, so selecting by name does not raise Updated.
                NamesListIndex = Names.IndexOf(Name);
                _NamesListIndexLast = NamesListIndex;
            }
        }
        public static bool Updated
        {
            get { return _NamesListIndexLast != NamesListIndex; }
            set { if (value) _NamesListIndexLast = -1; else _NamesListIndexLast = NamesListIndex; }
        }

        public static void Init(List<string> NameList)
        {
            Names = NameList;
            DisplayNames.Clear();
            for (int vCi = 0; vCi < Names.Count; vCi++)
                if (Names[vCi].Length > 15)
                    DisplayNames.Add(Names[vCi].Substring(0, 15).Trim());
                else
                    DisplayNames.Add(Names[vCi].Trim());

            if (NamesListIndex >= DisplayNames.Count)
                NamesListIndex = DisplayNames.Count - 1;

            Updated = true;
        }
    }
    public                          static class    VrProcessTemplateSelector
    {
        public static List<string> Names            = new List<string>();
        public static List<string> DisplayNames     = new List<string>();
        public static int NamesListIndex { get; set; } = 0;
        private static int _NamesListIndexLast = -1;

        public static string GetSelectedtName() { return Names[NamesListIndex]; }
        public static string GetSelectedtDisplayName() { return DisplayNames[NamesListIndex]; }
        public static void SetListIndexByName(string Name)
        {
            // The snapshot is not moved here, so a change of index selected by name is reported
            // through Updated.
            if (Names.Contains(Name))
                NamesListIndex = Names.IndexOf(Name);
        }
        public static bool Updated
        {
            get { return _NamesListIndexLast != NamesListIndex; }
            set { if (value) _NamesListIndexLast = -1; else _NamesListIndexLast = NamesListIndex; }
        }

        public static void Init(List<string> NameList)
        {
            Names = NameList;
            DisplayNames.Clear();
            // Display names here are cut at 12 characters rather than 15 before trimming.
            for (int vCi = 0; vCi < Names.Count; vCi++)
                if (Names[vCi].Length > 12)
                    DisplayNames.Add(Names[vCi].Substring(0, 12).Trim());
                else
                    DisplayNames.Add(Names[vCi].Trim());

            if (NamesListIndex >= DisplayNames.Count)
                NamesListIndex = DisplayNames.Count - 1;

            Updated = true;
        }
    }
    public                          class           Animation2
    {
        private readonly List<AnimationInstance2> _instances = new List<AnimationInstance2>();
        /// <summary>
        /// One completion source per instance, so each caller of Animate2 gets its own Task that
        /// Step completes.
        /// </summary>
        private readonly Dictionary<AnimationInstance2, System.Threading.Tasks.TaskCompletionSource<int>> _tcss = new Dictionary<AnimationInstance2, System.Threading.Tasks.TaskCompletionSource<int>>();
        private int _isActive;

        public bool IsActive
        {
            // Both accessors go through Interlocked.Exchange; the getter reads by swapping the
            // field with its own current value.
            get => System.Threading.Interlocked.Exchange(ref _isActive, _isActive) != 0;
            set => System.Threading.Interlocked.Exchange(ref _isActive, value ? 1 : 0);
        }

        public System.Threading.Tasks.Task Animate2(Action<double> animate, double sDuration, string undoStepName = null)
        {
            if (undoStepName == null)
            {
                // Without an explicit name the animation joins the undo step open at call time, or
                // gets null if none is open.
                undoStepName = RobotStudio.Project.UndoContext.IsInUndoStep ? RobotStudio.Project.UndoContext.CurrentUndoStepName : null;
            }
            // The caller's action receives eased progress, not raw progress.
            var instance = new AnimationInstance2(sDuration, t => animate.Invoke(EasingFunctions.EaseCubic(t)), undoStepName);
            _instances.Add(instance);
            var tcs = new System.Threading.Tasks.TaskCompletionSource<int>();
            _tcss.Add(instance, tcs);
            UpdateActive();
            return tcs.Task;
        }

        /// <summary>
        /// The argument is used as a running clock value: an instance's first Step only records it
        /// as the start time, and later calls measure progress from that start.
        /// </summary>
        public void Step(double elapsed)
        {
            var completed = new List<AnimationInstance2>();
            foreach (var instance in _instances)
            {
                if (!instance.Started)
                {
                    instance.Start(elapsed);
                }
                else
                {
                    instance.Step(elapsed);
                }

                // Completed instances are collected and removed after the loop because a List
                // cannot be changed while it is enumerated.
                if (instance.Completed)
                    completed.Add(instance);
            }
            foreach (var instance in completed)
            {
                // Setting the result lets code awaiting Animate2 continue once the final frame at
                // progress 1 has run.
                _tcss[instance].SetResult(0);
                _tcss.Remove(instance);
                _instances.Remove(instance);
            }
            UpdateActive();
        }

        private void UpdateActive() { IsActive = _instances.Count > 0; }
    }
    internal class AnimationInstance2
    {
        private readonly double _duration;
        private readonly Action<double> _animationAction;
        private readonly string _undoStepName;

        private double _startTime;

        public AnimationInstance2(double duration, Action<double> animationAction, string undoStepName)
        {
            _duration = duration;
            _animationAction = animationAction;
            _undoStepName = undoStepName;
        }

        public bool Completed { get; private set; }

        public bool Started { get; internal set; }

        internal void Start(double time)
        {
            _startTime = time;
            Started = true;
        }

        internal void Step(double time)
        {
            // Example: duration 2, start 10, time 11 gives t = 0.5; time 13 gives 1.5, which is
            // clamped to 1 and ends the instance.
            var t = (time - _startTime) / _duration;
            if (t > 1)
            {
                t = 1;
                Completed = true;
            }
            // Each frame is appended to the named undo step; the finally block closes the delta
            // state even if the action throws.
            global::RobotStudio.API.Core.UndoManager.AppendDeltaState(_undoStepName, true);
            try
            {
                _animationAction.Invoke(t);
            }
            finally
            {
                global::RobotStudio.API.Core.UndoManager.EndDeltaState();
            }
        }
    }
    internal        static  class   EasingFunctions
    {
        public static double EaseCubic(double t)
        {
            // Equals 3t² − 2t³: maps 0 to 0 and 1 to 1 with zero slope at both ends. For example
            // 0.25 gives 0.15625 and 0.5 gives 0.5.
            return (-2 * t * t * t) + (3 * t * t);
        }
    }
    public                          static class    VrSelectedMechanism
    {
        public static List<string> MechNames = new List<string>();
        public static List<string> ShortMechNames = new List<string>();
        public static int MechNamesListIndex { get; set; } = 0;

        private static int _MechNamesListIndexLast = -1;

        /// <summary>
        /// Same out-of-range behaviour as the other selectors, and ShortMechNames only lines up
        /// with the index after UpdateShortMechNames has run for the current MechNames.
        /// </summary>
        public static string GeSelectedtMechName() { return MechNames[MechNamesListIndex]; }
        public static string GeSelectedtShortMechName() { return ShortMechNames[MechNamesListIndex]; }
        public static bool Updated
        {
            get { return _MechNamesListIndexLast != MechNamesListIndex; }
            set { if (value) _MechNamesListIndexLast = -1; else _MechNamesListIndexLast = MechNamesListIndex; }
        }
        /// <summary>
        /// Must be called after MechNames changes. Names are cut to 10 characters without trimming,
        /// so "ABCDEFGHIJKL" becomes "ABCDEFGHIJ".
        /// </summary>
        public static void UpdateShortMechNames()
        {
            ShortMechNames.Clear();
            for (int vI = 0; vI < MechNames.Count; vI++)
            {
                if (MechNames[vI].Length > 10)
                    ShortMechNames.Add(MechNames[vI].Substring(0, 10));
                else
                    ShortMechNames.Add(MechNames[vI]);
            }
        }
    }
    #endregion
}
