namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	using System.Linq;
	using System.Windows.Media.Media3D;

	using Telbezo.Palplus.Integration.Controls.Interaction;
	using Telbezo.Palplus.PalPlusApi;

	/// <summary>
	/// Creates the spatial objects of the scene on their visuals.
	/// </summary>
	internal static class SpatialFactory
	{
		#region Constants

		private const string DescriptionSuffix = "Description";

		#endregion

		#region Methods

		/// <summary>
		/// Creates the spatial object of a machine object, named by its description's name less
		/// "Description" (ParkStationDescription gives ParkStation).
		/// </summary>
		/// <returns>The spatial object, or null where there is no visual for it.</returns>
		public static Spatial CreateSpatial(IMachineObjectData machineObject)
		{
			string name = machineObject.DescriptionName;
			if (name.EndsWith(DescriptionSuffix))
			{
				name = name.Substring(0, name.Length - DescriptionSuffix.Length);
			}

			return CreateSpatial(name);
		}

		/// <summary>
		/// Creates the spatial object of that name, initialised on its visual's interaction model.
		/// </summary>
		/// <returns>The spatial object, or null for a name without a class or a visual.</returns>
		public static Spatial CreateSpatial(string name)
		{
			Spatial spatial = NewSpatial(name);
			ModelVisual3D visual = spatial != null ? VisualFactory.CreateVisual(name) : null;
			InteractionModel interactionModel = InteractionFactory.GetInteractionModels(visual).FirstOrDefault(candidate => candidate.InteractionRoot == name);
			if (interactionModel == null)
			{
				return null;
			}

			spatial.Initialize(interactionModel);
			return spatial;
		}

		private static Spatial NewSpatial(string name)
		{
			switch (name)
			{
				case "RobotArm":
				case "RobotArmBasic":
					return new RobotHead();
				case "ParkStation":
					return new ParkStationModule();
				case "DeviceSupport":
					return new Module();
				case "ToolSPMEArrow":
				case "ToolCOC":
				case "ToolGas":
				case "ToolGripper":
				case "ToolFiber":
				case "ToolLiquid":
					return new Tool();
				default:
					return null;
			}
		}

		#endregion
	}
}
