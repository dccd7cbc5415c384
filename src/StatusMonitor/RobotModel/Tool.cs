namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	using System.Windows.Media.Media3D;

	/// <summary>
	/// A tool, shown in the head or the park slot that holds it.
	/// </summary>
	internal class Tool : Part
	{
		#region Methods

		protected override void InitializeSpatial()
		{
			this.TransformObject = this.InteractionModel.GetInteractionObject("LocalTransform") as TranslateTransform3D;
			this.MainVisual = this.InteractionModel.GetInteractionObject(this.InteractionModel.InteractionRoot) as ModelVisual3D;
		}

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
