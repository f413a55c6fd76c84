// Stand-in for the RobotStudio host: an item of a VR menu pane.
namespace RobotStudio.API.Internal
{
    public abstract partial class VrMenuItem
    {
        public string Text { get; protected set; }

        /// <summary>What a trigger press on the item does.</summary>
        public virtual void Click() { }
    }
}
