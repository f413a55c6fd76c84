// Stand-in for the RobotStudio host: one end of a transfer relation (a controller's system id and shown name).
namespace RobotStudio.API.Internal
{
    public partial class TransferEndPointReference
    {
        public TransferEndPointReference(string id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        public string Id { get; }

        public string DisplayName { get; }
    }
}
