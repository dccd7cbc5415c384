/*
 * Event data that carries one CameraPosition, settable after construction.
 */
namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.ViewModel
{
	using System;

	public class CameraPositionChangedEventArgs : EventArgs
	{
		public CameraPosition CameraPosition { get; set; }
	}
}
