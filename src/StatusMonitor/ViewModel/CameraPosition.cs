namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.ViewModel
{
	/// <summary>
	/// Where the camera looks from, given by the robot's length along X that it frames.
	/// </summary>
	public class CameraPosition
	{
		public CameraPosition(double lengthX)
		{
			this.LengthX = lengthX;
		}

		public double LengthX { get; private set; }
	}
}
