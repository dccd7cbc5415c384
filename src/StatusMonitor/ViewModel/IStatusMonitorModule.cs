namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.ViewModel
{
	using Telbezo.Palplus.PalPlusApi;

	/// <summary>
	/// A module of the status monitor, which its host starts and stops.
	/// </summary>
	public interface IStatusMonitorModule
	{
		/// <summary>
		/// Hands over the instrument's services before the first Connect.
		/// </summary>
		void Initilaize(IServiceFactory factory);

		/// <summary>
		/// Starts monitoring the instrument.
		/// </summary>
		void Connect();

		/// <summary>
		/// Stops monitoring the instrument.
		/// </summary>
		void Disconnect();
	}
}
