namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	using Telbezo.Palplus.PalPlusApi;

	/// <summary>
	/// A tray of the instrument.
	/// </summary>
	internal class TrayContainer
	{
		public TrayContainer(IMachineObjectData tray)
		{
			this.Tray = tray;
		}

		public IMachineObjectData Tray { get; private set; }
	}
}
