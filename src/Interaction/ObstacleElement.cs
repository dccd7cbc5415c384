namespace Telbezo.Palplus.Integration.Controls.Interaction
{
	using System.Windows.Media;
	using System.Windows.Media.Media3D;

	using Telbezo.Palplus.Base.Mathematics;
	using Telbezo.Palplus.PalPlusObjects;

	/// <summary>
	/// Draws an obstacle's cuboid as a box centred on its own origin.
	/// </summary>
	public class ObstacleElement : ModelVisual3D
	{
		#region Static Fields

		/// <summary>
		/// The box's twelve triangles, as indices of its eight corners.
		/// </summary>
		private static readonly int[] triangleIndices = { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };

		#endregion

		/// <param name="obstacle">The obstacle to draw.</param>
		/// <param name="isUnknownModule">True for a module that has no visual of its own: it is drawn in red, a known module's in grey.</param>
		public ObstacleElement(InaccessibleSpaceData obstacle, bool isUnknownModule)
		{
			Vector size = obstacle.Cuboid.Size;
			var mesh = new MeshGeometry3D();
			for (int corner = 0; corner < 8; corner++)
			{
				mesh.Positions.Add(new Point3D(
					((corner & 1) == 0 ? -0.5 : 0.5) * size.X,
					((corner & 2) == 0 ? -0.5 : 0.5) * size.Y,
					((corner & 4) == 0 ? -0.5 : 0.5) * size.Z));
			}

			foreach (int index in triangleIndices)
			{
				mesh.TriangleIndices.Add(index);
			}

			var material = new DiffuseMaterial(new SolidColorBrush(isUnknownModule ? Color.FromArgb(128, 255, 0, 0) : Color.FromArgb(128, 128, 128, 128)));
			this.Content = new GeometryModel3D(mesh, material) { BackMaterial = material };
		}
	}
}
