/*
 * Checks RobotArmModel against arms built in a SimulatedInstrument. Each test adds an arm object,
 * sometimes with children and parameter values, passes it to the model's constructor and asserts
 * the drives, tool control, arm type and side the model reads. The constructor registers every
 * description the tests use, because AddObject throws a PalException for an unknown description
 * name.
 */
using System.Collections.Generic;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Integration.Controls.ViewModel.RobotModel;
using Telbezo.Palplus.PalPlusApi;
using Xunit;

namespace PalPlusControls.Tests
{
    public class RobotArmModelTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty simulated
        /// machine and fresh descriptions.
        /// </summary>
        private readonly SimulatedInstrument instrument = new SimulatedInstrument();

        public RobotArmModelTests()
        {
            this.instrument.AddDescription("RobotArmDescription", new[] { "IRobotArm" }, new ParameterDescription("RobotArmType", typeof(string), 1), new ParameterDescription("IsRobotArmLeft", typeof(bool), 2));
            // This description has the IRobotArm capability but no parameters, so arms made from
            // it carry neither RobotArmType nor IsRobotArmLeft.
            this.instrument.AddDescription("RobotArmLsiDescription", new[] { "IRobotArm" });
            foreach (var descriptionName in new[] { "DriveXDescription", "DriveYDescription", "DriveZDescription", "ToolControlDescription" })
            {
                this.instrument.AddDescription(descriptionName, new string[0]);
            }
        }

        [Fact]
        public void TheArmsChildrenAndParametersGiveItsDrivesToolControlTypeAndSide()
        {
            var arm = this.instrument.AddObject("Right arm", "RobotArmDescription", null, new Dictionary<string, object> { { "RobotArmType", "RobotArmBasic" }, { "IsRobotArmLeft", false } });
            // Children are added out of drive order; the model finds each one by its description
            // name, not by its position.
            var toolControl = this.instrument.AddObject("Tool control", "ToolControlDescription", arm);
            var driveZ = this.instrument.AddObject("Z", "DriveZDescription", arm);
            var driveY = this.instrument.AddObject("Y", "DriveYDescription", arm);
            var driveX = this.instrument.AddObject("X", "DriveXDescription", arm);

            var model = new RobotArmModel(arm);

            Assert.Equal(driveX.ObjectId, model.DriveX.ObjectId);
            Assert.Equal(driveY.ObjectId, model.DriveY.ObjectId);
            Assert.Equal(driveZ.ObjectId, model.DriveZ.ObjectId);
            Assert.Equal(toolControl.ObjectId, model.ToolControl.ObjectId);
            Assert.Equal(RobotArmTypes.RobotArmBasic, model.RobotArmType);
            Assert.False(model.IsRobotArmLeft);
        }

        [Fact]
        public void AnArmWithoutTypeSideOrChildrenIsAnUnknownLeftArmWithoutDrives()
        {
            // Without IsRobotArmLeft the model treats the arm as left, and without children each
            // FirstOrDefault lookup gives null.
            var model = new RobotArmModel(this.instrument.AddObject("Arm", "RobotArmLsiDescription", null));

            Assert.Equal(RobotArmTypes.Unknown, model.RobotArmType);
            Assert.True(model.IsRobotArmLeft);
            Assert.Null(model.DriveX);
            Assert.Null(model.ToolControl);
        }

        [Fact]
        public void AnUnknownTypeNameIsUnknown()
        {
            var arm = this.instrument.AddObject("Arm", "RobotArmDescription", null, new Dictionary<string, object> { { "RobotArmType", "Gantry" }, { "IsRobotArmLeft", true } });

            // Enum.TryParse fails for "Gantry", so the model falls back to Unknown.
            Assert.Equal(RobotArmTypes.Unknown, new RobotArmModel(arm).RobotArmType);
        }
    }
}
