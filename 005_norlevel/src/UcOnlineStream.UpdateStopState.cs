using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online
{
    public partial class UcOnlineStream
    {
        /// <summary>
        /// Shows the stream as stopped: Start and "Stream during execution" can be used again, Stop cannot.
        /// </summary>
        private Task UpdateStopState()
        {
            this.m_Start.IsEnabled = this._Stream != null;
            this.m_StreamDuringExecution.IsEnabled = this._Stream != null;
            this.m_Stop.IsEnabled = false;
            return Task.CompletedTask;
        }
    }
}
