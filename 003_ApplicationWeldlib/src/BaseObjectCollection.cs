using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// T has no constraint, but every lookup here treats items as ArcProjectObject.
    /// </summary>
    public class BaseObjectCollection<T> : List<T>
    {
        public BaseObjectCollection() : base()
        {
        }
        /// <summary>
        /// Find the object with a given name
        /// </summary>
        /// <param name="name">The name of the object</param>
        /// <returns>The object with the given name</returns>
        public ArcProjectObject GetBaseObjectByName(string name)
        {
            foreach (T item in this)
            {
                // Every item must be a non-null ArcProjectObject. The match is exact and
                // case-sensitive, and the first one found is returned.
                if ((item as ArcProjectObject).Name == name)
                {
                    return item as ArcProjectObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Find the object with a given ID
        /// </summary>
        /// <param name="id">The ID of the object</param>
        /// <returns>The object with the given ID</returns>
        public ArcProjectObject GetBaseObjectByID(string id)
        {
            foreach (T item in this)
            {
                ArcProjectObject obj = item as ArcProjectObject;
                // Items that are not ArcProjectObject are skipped. The first exact ID match wins.
                if (obj != null && obj.ID == id)
                {
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// Check if a given name is unique
        /// </summary>
        /// <param name="name">The name to be tested</param>
        /// <returns>True if the name is unique, false otherwise</returns>
        public bool NameIsValid(string name)
        {
            ArcProjectObject temp;
            // With nothing excluded, any existing object with this name makes it invalid.
            return NameIsValid(name, null, out temp);
        }

        /// <summary>
        /// Check if a given name is unique
        /// </summary>
        /// <param name="name">The name to be tested</param>
        /// <param name="excludingObj">An ArcProjectObject object that will not be taken into 
        /// consideration while testing the name. This is useful when the user is editing an existing
        /// ArcProject object.</param>
        /// <param name="collidingObj">
        /// Returned reference to the existing object that collides with the test name.</param>
        /// <returns>True if the name is unique, false otherwise</returns>
        public bool NameIsValid(string name, ArcProjectObject excludingObj, out ArcProjectObject collidingObj)
        {
            bool unique = true;
            collidingObj = null;

            // Null or empty names always count as invalid.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            foreach (T item in this)
            {
                ArcProjectObject obj = item as ArcProjectObject;
                // This compares through current-culture ToLower, so "Weld" collides with "weld".
                // The excluded object is matched by reference. Items must be non-null
                // ArcProjectObject.
                if ((obj != excludingObj) && (obj.Name.ToLower() == name.ToLower()))
                {
                    unique = false;
                    collidingObj = obj;
                    break;
                }
            }

            return unique;
        }

        /// <summary>
        /// Find the project object that has the given represet
        /// </summary>
        /// <param name="id">Represent id</param>
        /// <param name="ic">The collection containing the search object</param>
        /// <returns>The object in the given collection containing the represent ID</returns>
        public static ArcProjectObject GetBaseObjectByID(BaseObjectCollection<ArcProjectObject> ic, string id)
        {
            // Unlike the instance overload, a null item here throws.
            foreach (ArcProjectObject item in ic)
            {
                if (item.ID == id)
                {
                    return item;
                }
            }
            return null;
        }

    }

}
