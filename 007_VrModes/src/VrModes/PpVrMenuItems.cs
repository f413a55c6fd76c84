using RobotStudio.API.Internal;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    /// <summary>
    /// Class holds a collection of VR Menu Items including their name, mask and Menu Item
    /// </summary>
    public class PpVrMenuItems
    {
        /// <summary>
        /// Internal list of the PpVrMenuItem
        /// </summary>
        public List<PpVrMenuItem> Items = new List<PpVrMenuItem>();
        /// <summary>
        /// Default constructor, empty
        /// </summary>
        public PpVrMenuItems() { }
        /// <summary>
        /// Clear all the internal collection of Menu items
        /// </summary>
        public void Clear() { Items.Clear(); }
        /// <summary>
        /// Empty the Right Attached Pane and fill it with the Menu Items matching the mask
        /// </summary>
        /// <param name="RightPane"></param>
        /// <param name="Mask"></param>
        public void PopulateRightAttachedPane(VrMenuPane RightPane, byte Mask)
        {
            // The pane is emptied before filling, so repeated calls do not stack duplicates. A
            // null pane is left alone.
            if (RightPane != null)
            {
                //empty it
                RemoveRightAttachedPaneItems(RightPane);
            }
            else
            {
                return;
            }
            for (int i = 0; i < Items.Count; i++)
            {
                // An item is shown when its mask shares at least one bit with the pane mask. For
                // example, item mask 5 with pane mask 4 gives 4 and is shown, while pane mask 2
                // gives 0 and is hidden. A mask of 0 on either side never matches.
                if ((Items[i].Mask & Mask) > 0)
                {
                    RightPane.Items.Add(Items[i].MenuItem);
                }
            }
        }
        /// <summary>
        /// Update existing Menu Item with the right tag/Name
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="MenuItem"></param>
        public void UpdateMenuItem(string Name, VrMenuItem MenuItem)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                // Every item with this name is updated, not just the first. The comparison is
                // case-sensitive. An unknown name changes nothing and adds no new item.
                if (Items[i].Name == Name)
                {
                    Items[i].MenuItem = MenuItem;
                }
            }
        }
        /// <summary>
        /// Clear the Right Attached Pane from all its Menu items
        /// </summary>
        /// <param name="RightPane"></param>
        public void RemoveRightAttachedPaneItems(VrMenuPane RightPane)
        {
            if (RightPane != null)
            {
                // Walk backwards so that removing an entry does not shift the entries still to be
                // visited.
                for (int i = RightPane.Items.Count - 1; i >= 0; i--)
                {
                    RightPane.Items.Remove(RightPane.Items[i]);
                }
            }
        }
    }

    /// <summary>
    /// Contains a PP Core Menu item including its name and mask.
    /// </summary>
    public class PpVrMenuItem
    {
        /// <summary>
        /// Store the name ID of the Menu Item
        /// </summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Store the bitmask for the Menu Item
        /// </summary>
        public byte Mask { get; set; }
        /// <summary>
        /// Store the VR Menu Item
        /// </summary>
        public VrMenuItem MenuItem;
        /// <summary>
        /// Default constructor, empty
        /// </summary>
        public PpVrMenuItem() { }
        /// <summary>
        /// Constructor populating all fields in one go
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="MenuItem"></param>
        /// <param name="Mask"></param>
        public PpVrMenuItem(string Name, VrMenuItem MenuItem, byte Mask)
        {
            this.Name = Name;
            this.MenuItem = MenuItem;
            this.Mask = Mask;
        }
    }
}
