namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	using System;
	using System.Collections.Generic;

	using Telbezo.Palplus.Base;
	using Telbezo.Palplus.Base.ParameterFramework;
	using Telbezo.Palplus.PalPlusApi;

	/// <summary>
	/// The trays of the instrument: one container per tray object.
	/// </summary>
	internal class TraySystem
	{
		#region Fields

		private readonly Dictionary<Guid, TrayContainer> containers = new Dictionary<Guid, TrayContainer>();

		#endregion

		#region Methods

		/// <summary>
		/// Reads the trays anew from the data service.
		/// </summary>
		public void Reload(IMachineDataService dataService)
		{
			this.containers.Clear();
			foreach (IMachineObjectData tray in dataService.GetMachineObjects(MachineObjectReference.FromCapability("ITray"), ParameterFragment.Description, true))
			{
				this.containers[tray.ObjectId] = new TrayContainer(tray);
			}
		}

		/// <summary>
		/// Gets the container of the tray, or null for an object that is not a tray.
		/// </summary>
		public TrayContainer GetContainer(MachineObjectReference trayReference)
		{
			TrayContainer container;
			return this.containers.TryGetValue(trayReference.ObjectId, out container) ? container : null;
		}

		#endregion
	}
}
