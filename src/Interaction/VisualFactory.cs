namespace Telbezo.Palplus.Integration.Controls.Interaction
{
	using System;
	using System.Windows;
	using System.Windows.Media.Media3D;

	/// <summary>
	/// Creates the visuals of Resources/Visuals.xaml by their keys.
	/// </summary>
	public static class VisualFactory
	{
		#region Static Fields

		private static readonly ResourceDictionary visuals = new ResourceDictionary
		{
			Source = new Uri("pack://application:,,,/PalPlusControls;component/Resources/Visuals.xaml")
		};

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates a new visual for the key; the visuals are not shared, so every call gives a new
		/// one.
		/// </summary>
		/// <returns>The visual, or null for an unknown key.</returns>
		public static ModelVisual3D CreateVisual(string key)
		{
			return visuals.Contains(key) ? visuals[key] as ModelVisual3D : null;
		}

		#endregion
	}
}
