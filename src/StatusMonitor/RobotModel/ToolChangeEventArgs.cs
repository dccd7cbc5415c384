/*
 * Event data naming the tool behind a head's tool change. RobotHead passes the removed tool's
 * reference, or the shared Empty instance, whose reference is null, when a tool is mounted.
 */
namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	using System;
	using Telbezo.Palplus.Base;

	public class ToolChangeEventArgs : EventArgs
	{
		#region Public Constructors

		public ToolChangeEventArgs(MachineObjectReference machineObjectReference)
		{
			this.MachineObjectReference = machineObjectReference;
		}

		#endregion

		#region Public Properties

		public MachineObjectReference MachineObjectReference { get; set; }

		public static ToolChangeEventArgs Empty = new ToolChangeEventArgs(null);

		#endregion
	}
}
