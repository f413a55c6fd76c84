// Stand-in for the RobotStudio host: a transfer relation linking a station controller to another controller.
using System.Collections.Generic;

namespace RobotStudio.API.Internal
{
    public partial class TransferRelation
    {
        public TransferRelation(string name, TransferEndPointReference firstEndPoint, TransferEndPointReference secondEndPoint)
        {
            Name = name;
            FirstEndPoint = firstEndPoint;
            SecondEndPoint = secondEndPoint;
        }

        public string Name { get; }

        public TransferEndPointReference FirstEndPoint { get; }

        public TransferEndPointReference SecondEndPoint { get; }

        public List<string> ExcludedUrls { get; } = new List<string>();
    }
}
