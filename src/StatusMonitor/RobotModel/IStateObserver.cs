using Telbezo.Palplus.Base;

namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
    /// <summary>
    /// Maintains current state of an Robot by accepting update packets. 
    /// </summary>
    interface IStateObserver
    {
        /// <summary>
        /// Receives one update packet at a time; each implementation decides what its boolean
        /// result reports.
        /// </summary>
        bool ConsumeUpdatePacket(DataLoggingPacket packet);
    }
}
