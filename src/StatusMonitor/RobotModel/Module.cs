namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Windows.Media.Media3D;

	using Telbezo.Palplus.Base.ParameterFramework;
	using Telbezo.Palplus.PalPlusApi;

	/// <summary>
	/// A module of the instrument, placed in the robot from its position parameters.
	/// </summary>
	internal class Module : Part
	{
		#region Properties

		/// <summary>
		/// Gets or sets the module's machine object; null for a module without a reference.
		/// </summary>
		protected IMachineObjectData MachineObject { get; set; }

		#endregion

		#region Methods

		protected override void UpdateData()
		{
			if (this.MachineObjectReference != null)
			{
				this.MachineObject = this.Robot.GetMachineObject(this.MachineObjectReference, ParameterFragment.MandatoryParameters);
			}
		}

		protected override void UpdateSpatial()
		{
			if (this.MachineObject != null)
			{
				this.Translation = new Vector3D(this.GetPosition("PositionX"), this.GetPosition("PositionY"), this.GetPosition("PositionZ"));
			}
		}

		/// <summary>
		/// Gets a position parameter of the module in metres; 0 where it has none.
		/// </summary>
		private double GetPosition(string parameterName)
		{
			ParameterData parameter = this.MachineObject.Parameters.FirstOrDefault(candidate => candidate.Name == parameterName);
			return parameter != null ? Convert.ToDouble(parameter.Value, CultureInfo.InvariantCulture) : 0;
		}

		#endregion
	}
}
