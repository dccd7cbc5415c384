using System;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.Integration.Controls.ViewModel.RobotModel
{
    /// <summary>
    /// A robot arm: its drives, its tool control, its type and its side.
    /// </summary>
    public class RobotArmModel
    {
        /// <summary>
        /// Reads the drives and the tool control from the arm's children, and the type and side
        /// from its parameters; an arm without them is Unknown and left.
        /// </summary>
        /// <param name="arm">The robot arm's machine object.</param>
        public RobotArmModel(IMachineObjectData arm)
        {
            this.DriveX = arm.Children.FirstOrDefault(x => x.DescriptionName.Equals("DriveXDescription"));
            this.DriveY = arm.Children.FirstOrDefault(x => x.DescriptionName.Equals("DriveYDescription"));
            this.DriveZ = arm.Children.FirstOrDefault(x => x.DescriptionName.Equals("DriveZDescription"));
            this.ToolControl = arm.Children.FirstOrDefault(x => x.DescriptionName.Equals("ToolControlDescription"));

            var robotArmType = arm.Parameters.FirstOrDefault(x => x.Name.Equals("RobotArmType"));
            RobotArmTypes type;
            this.RobotArmType = robotArmType != null && Enum.TryParse(Convert.ToString(robotArmType.Value), out type) ? type : RobotArmTypes.Unknown;

            var isRobotArmLeft = arm.Parameters.FirstOrDefault(x => x.Name.Equals("IsRobotArmLeft"));
            this.IsRobotArmLeft = isRobotArmLeft == null || Convert.ToBoolean(isRobotArmLeft.Value);
        }

        #region Properties

        public MachineObjectReference DriveX { get; private set; }

        public MachineObjectReference DriveY { get; private set; }

        public MachineObjectReference DriveZ { get; private set; }

        public MachineObjectReference ToolControl { get; private set; }

        public RobotArmTypes RobotArmType { get; private set; }

        public bool IsRobotArmLeft { get; private set; }

        /// <summary>
        /// Gets or sets the length of the X drive, measured from its left end.
        /// </summary>
        public double AxisLengthDriveX { get; set; }

        #endregion
    }
}
