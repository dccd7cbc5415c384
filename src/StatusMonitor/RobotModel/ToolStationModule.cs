namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	using System.Windows.Media.Media3D;

	/// <summary>
	/// A module whose slots hold tools side by side along X.
	/// </summary>
	internal class ToolStationModule : Module
	{
		#region Constants

		/// <summary>
		/// The distance between two slots in metres.
		/// </summary>
		private const double SlotDistance = 0.04;

		#endregion

		#region Methods

		/// <summary>
		/// Gets the offset of a slot from the station's tool mounting; slot 1 is at the mounting.
		/// </summary>
		protected Vector3D GetSlotOffset(int slotIndex)
		{
			return new Vector3D((slotIndex - 1) * SlotDistance, 0, 0);
		}

		#endregion
	}
}
