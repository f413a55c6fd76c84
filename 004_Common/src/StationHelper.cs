/*
 * Helpers that find the active station and its main 3D view, zoom that view onto a single selected
 * object, load graphic components from library or part files under a station-unique name, and
 * search object trees by unique id. Loading runs a file check, picks a loader by extension,
 * renames through CreateValidName_GraphicComponent and can add the result via AddGCIntoStn, and
 * each of these steps reads the station from GetStation. Load and add failures are logged through
 * Helper.ErrorLog, not thrown. The two unique-id searches walk breadth first and yield lazily, so
 * no work happens until the result is enumerated.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    /// <summary>
    /// Helper for Robot Studio
    /// </summary>
    public class StationHelper
    {
        /// <summary>
        /// Get active station
        /// </summary>
        /// <returns>Station</returns>
        public static Station GetStation()
        {
            // Yields null when there is no active project or it is not a station; most members
            // below treat that as having no station.
            return Project.ActiveProject as Station;
        }

        /// <summary>
        /// Examine the selected objects
        /// </summary>
        public static void Examine()
        {
            // Acts only when exactly one object is selected and it is one of the listed kinds; any
            // other selection leaves the view unchanged.
            if (Selection.SelectedObjects.Count == 1){
                if (Selection.SelectedObjects.FirstOrDefault() is RsTarget 
                    || Selection.SelectedObjects.FirstOrDefault() is RsInstruction
                    || Selection.SelectedObjects.FirstOrDefault() is RsPathProcedure
                    || Selection.SelectedObjects.FirstOrDefault() is Part
                    || Selection.SelectedObjects.FirstOrDefault() is Body
                    || Selection.SelectedObjects.FirstOrDefault() is GraphicComponentGroup)
                {
                    var obj = Selection.SelectedObjects.FirstOrDefault();

                    if (obj != null) {
                        // Zooms onto the object when the view can examine it; otherwise it leaves
                        // examine mode, but only if the view reports that this is possible.
                        if (GetMainGraphicControl().CanExamineObject(obj)){
                            GetMainGraphicControl().ExamineObject(obj, 1f);
                        }
                        else{
                            if (GetMainGraphicControl().CanUnexamine()){
                                GetMainGraphicControl().Unexamine(1f);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get Graphic Control from active station
        /// </summary>
        public static DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl GetMainGraphicControl()
        {
            // Returns the control of the first document window hosting a GraphicControl, so tool
            // windows holding one are skipped; gives null when no such window is open.
            var windows = UIEnvironment.Windows;
            Window activeWindow = null;
            foreach (var win in windows){
                if (win.Control is DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl && win is DocumentWindow){
                    activeWindow = win;
                    return activeWindow.Control as DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl;
                }
            }

            return null;
        }

        /// <summary>
        /// Load the graphic component from library file (*.rslib) or tool file (*.rsprt).
        /// </summary>
        /// <param name="path">Library file path</param>
        /// <param name="addToStation">Would be add the library to station</param>
        public static GraphicComponent LoadLibraryFile(string path, bool addToStation)
        {
            // An empty path or a file that FileExist cannot find returns null before any loading
            // is tried.
            FileInfo destFile = null;
            if (string.IsNullOrEmpty(path))
                return null;
            if (!FileExist(path, out destFile))
                return null;

            GraphicComponent component = null;

            try{
                // The extension picks the loader: for example "Torch.RSLIB" becomes ".rslib" after
                // lowering and is loaded as a library whose root component is copied, while any
                // other extension goes to Part.Load.
                if (Path.GetExtension(path).ToLower().Contains("rslib")){
                    GraphicComponentLibrary library = GraphicComponentLibrary.Load(path, true);
                    if (library != null){
                        component = library.RootComponent.CopyInstance();
                    }
                }
                else{
                    component = Part.Load(path);
                }
            }
            catch (Exception ex){
                // A load failure is logged and leaves component null, so the method returns null
                // instead of throwing.
                Helper.ErrorLog(ex);
            }

            if (component != null){
                string name = component.Name;
                if (string.IsNullOrEmpty(name)){
                    name = Path.GetFileNameWithoutExtension(path);
                }

                component.Name = CreateValidName_GraphicComponent(name);
                if (addToStation) {
                    AddGCIntoStn(component);
                }
            }
            return component;
        }

        /// <summary>
        /// Create a valid name of Graphic Component for Station
        /// </summary>
        /// <param name="name">Base name</param>
        /// <returns>Available name</returns>
        public static string CreateValidName_GraphicComponent(string name)
        {
            if (string.IsNullOrEmpty(name))
                name = "gc";
            // The station check is needed because NameIsValid_GraphicComponent is false whenever
            // there is no station, so without it the loop below would never end.
            if (NameIsValid_GraphicComponent(name) || GetStation() == null)
                return name;
            // Tries numbered suffixes in order: with "gc" and "gc_1" already in the station, the
            // result is "gc_2".
            int i = 1;
            while (true){
                string newName = name + "_" + i.ToString();
                if (NameIsValid_GraphicComponent(newName))
                    return newName;
                ++i;
            }
        }

        /// <summary>
        /// Add the graphic component to the station if it is not yet part of a project.
        /// </summary>
        /// <param name="gc">Target GraphicComponent</param>
        public static void AddGCIntoStn(GraphicComponent gc)
        {
            try
            {
                Station stn = StationHelper.GetStation();
                // Skipped when there is no station or no component, or when the component already
                // belongs to a project.
                if (stn != null && gc != null && gc.ContainingProject == null)
                {
                    stn.GraphicComponents.Add(gc);
                }
            }
            catch (Exception ex){
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Check the graphic component name is valid for the station.
        /// </summary>
        /// <param name="name">Target name</param>
        /// <returns><c>true</c> if the station doesn't have the name; otherwise, <c>false</c>.</returns>
        public static bool NameIsValid_GraphicComponent(string name)
        {
            Station stn = StationHelper.GetStation();
            if (stn == null)
                return false;
            if (string.IsNullOrEmpty(name))
                return false;
            if (stn.GraphicComponents.Contains(name))
                return false;
            return true;
        }

        /// <summary>
        /// Finds the file by listing its directory and comparing names with ordinal, case-sensitive
        /// equality, returning the match through destFile. A missing directory or no match gives
        /// false with destFile null.
        /// </summary>
        public static bool FileExist(string filePath, out FileInfo destFile)
        {
            destFile = null;
            if (!string.IsNullOrEmpty(filePath)){
                string dirPath = Path.GetDirectoryName(filePath);
                string fileName = Path.GetFileName(filePath);
                var dirInfo = new DirectoryInfo(dirPath);
                if (!dirInfo.Exists)
                    return false;
                foreach (var fi in dirInfo.GetFiles())
                {
                    if (fi.Name == fileName){
                        destFile = fi;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Breadth-first walk from the active station through Children, yielding each object whose
        /// UniqueId equals the id. The walk continues past a match, so several objects may be
        /// returned.
        /// </summary>
        public static IEnumerable<ProjectObject> GetObjectFromUniqueId(string uniqueId)
        {
            Queue<ProjectObject> q = new Queue<ProjectObject>();
            q.Enqueue(Station.ActiveStation);

            while (q.Count > 0)
            {
                var obj = q.Dequeue();

                if (obj.UniqueId == uniqueId)
                    yield return obj;

                foreach (var child in obj?.Children)
                {
                    q.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Same breadth-first search, but rooted at the given component and descending through
        /// ChildInstances, so it only finds components inside that instance tree.
        /// </summary>
        public static IEnumerable<GraphicComponent> GetObjectByUniqueId(GraphicComponent projectObject, string uniqueId)
        {
            Queue<GraphicComponent> q = new Queue<GraphicComponent>();
            q.Enqueue(projectObject);

            while (q.Count > 0)
            {
                var obj = q.Dequeue();

                if (obj.UniqueId == uniqueId)
                    yield return obj;

                foreach (var child in obj?.ChildInstances)
                {
                    q.Enqueue(child);
                }
            }
        }
    }
}
