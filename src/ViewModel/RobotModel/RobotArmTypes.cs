namespace Telbezo.Palplus.Integration.Controls.ViewModel.RobotModel
{
    /// <summary>
    /// Available robot Arm Types
    /// </summary>
    public enum RobotArmTypes
    {
        /// <summary>
        /// No robot Arm defined.
        /// </summary>
        Unknown,
        /// <summary>
        /// Robot arm.
        /// </summary>
        RobotArm,
        /// <summary>
        /// Robot arm basic.
        /// </summary>
        RobotArmBasic
    }
}
