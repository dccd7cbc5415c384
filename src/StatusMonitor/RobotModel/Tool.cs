namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	/// <summary>
	/// A tool, shown in the head or the park slot that holds it.
	/// </summary>
	internal class Tool : Part
	{
		#region Methods

		/// <summary>
		/// The holder places the tool, so there is no data of its own to read.
		/// </summary>
		protected override void UpdateData()
		{
		}

		protected override void UpdateSpatial()
		{
		}

		#endregion
	}
}
