// Stand-in for the instrument software's string resources (Telbezo.Palplus.Resources): only the
// string that PalPlusControls reads. See README.md.
namespace Telbezo.Palplus.Resources
{
	using System.Resources;

	/// <summary>
	/// The strings of TerminalResources.resx.
	/// </summary>
	public static class TerminalResources
	{
		private static readonly ResourceManager resourceManager = new ResourceManager(typeof(TerminalResources));

		public static ResourceManager ResourceManager
		{
			get { return resourceManager; }
		}
	}
}
