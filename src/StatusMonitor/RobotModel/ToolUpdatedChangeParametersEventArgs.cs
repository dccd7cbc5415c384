/*
 * Carries the machine objects Robot.UpdateTool reads when a head's tool changes: the tool control,
 * its tool, and that tool's smart syringe or SPME child. Tool and SmartObject are null when
 * absent.
 */
namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	using System;
	using Telbezo.Palplus.PalPlusApi;

	public class ToolUpdatedChangeParametersEventArgs : EventArgs
	{
		#region Public Constructors

		public ToolUpdatedChangeParametersEventArgs(IMachineObjectData toolControl, IMachineObjectData tool, IMachineObjectData smartObject)
		{
			this.ToolControl = toolControl;
			this.Tool = tool;
			this.SmartObject = smartObject;
		}

		#endregion

		#region Public Properties

		public IMachineObjectData ToolControl { get; set; }

		public IMachineObjectData Tool { get; set; }

		public IMachineObjectData SmartObject { get; set; }

		public static ToolUpdatedChangeParametersEventArgs Empty = new ToolUpdatedChangeParametersEventArgs(null, null, null);

		#endregion
	}
}
