using System;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// Represents a collection of controllers in the ARC application.
    /// Inherits from BaseObjectCollection.
    /// </summary>
    public class ArcControllerCollection : BaseObjectCollection<ArcController>
    {
        /// <summary>
        /// Constructor method for the Arc controller collection class
        /// </summary>
        public ArcControllerCollection()
            : base()
        {
        }

        /// <summary>
        /// Index, returns identity of user specified controller in the collection 
        /// </summary>
        public ArcController this[string id]
        {
            get
            {
                // Null when no controller has this ID.
                return GetBaseObjectByID(id);
            }
        }

        /// <summary>
        /// Function called on RobotStudio opening to check whether the Arc controller 
        /// object is still valid(present in the robotstudio)
        /// </summary>
        /// <returns></returns>
        public bool CheckControllerStillValid()
        {
            bool removedController = false;

            Station station = StationHelper.GetStation();
            if (station == null)
            {
                return true;
            }

            //to remove the controller which is not presnt in the Robotstudio
            for (int i = Count - 1; i >= 0; i--)
            {
                ArcController controller = this[i];
                if (!station.Irc5Controllers.Contains(controller.Irc5Controller))
                {
                    RemoveAt(i);
                    removedController = true;
                }
            }
            // True only if at least one controller was dropped.
            return removedController;
        }

        public ArcController GetBaseObjectByID(string id)
        {
            // With duplicate IDs the first match wins; null when none matches.
            return this.FirstOrDefault(controller =>
            {
                return controller.ID == id;
            });
        }

        public ArcController GetControllerByRsCtrl(RsIrc5Controller rsCtrl)
        {
            // Null when no controller in the collection wraps rsCtrl.
            return this.FirstOrDefault(lgCtrl =>
            {
                return lgCtrl.Irc5Controller == rsCtrl;
            });
        }

        /// <summary>
        /// Sort the controllers by its name.
        /// </summary>
        public void Sort()
        {
            base.Sort(delegate(ArcController x, ArcController y)
            {
                // Controllers with a null name sort before all named ones, and two null names
                // count as equal.
                if (x.Name == null && y.Name == null)
                {
                    return 0;
                }
                else if (x.Name == null)
                {
                    return -1;
                }
                else if (y.Name == null)
                {
                    return 1;
                }
                else
                {
                    // Ordinal comparison is case-sensitive and culture-independent, so "B" sorts
                    // before "a".
                    return string.Compare(x.Name, y.Name, StringComparison.Ordinal);
                }
            });
        }

        #region IO processing


        public void SubscribeIoChanges()
        {
            foreach (var item in this)
            {

            }
        }

        public void UnsubscribeIoChanges()
        {
            foreach (var item in this)
            {

            }
        }
        #endregion

    }

}
