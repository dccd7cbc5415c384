namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.ViewModel
{
	using Telbezo.Palplus.Integration.Controls.Base;
	using Telbezo.Palplus.Integration.Controls.Pal3DViewerDesktop.Source.ViewModel;
	using Telbezo.Palplus.PalPlusApi;

	/// <summary>
	/// An entry of the tool list: a tool's pages and where the tool is.
	/// </summary>
	public class SmartToolViewModel : ViewModelBase
	{
		#region Fields

		private string displayLocation;

		#endregion

		public SmartToolViewModel()
		{
			this.Tool = new ToolViewModel();
		}

		#region Properties

		/// <summary>
		/// Gets the tool's parameter pages.
		/// </summary>
		public ToolViewModel Tool { get; private set; }

		/// <summary>
		/// Gets or sets the object that holds the tool directly: a slot or a tool control.
		/// </summary>
		public IMachineObjectData Parent { get; set; }

		/// <summary>
		/// Gets or sets where the tool is, as "Module:Slot" or the arm's name.
		/// </summary>
		public string DisplayLocation
		{
			get
			{
				return this.displayLocation;
			}

			set
			{
				this.displayLocation = value;
				this.OnPropertyChanged("DisplayLocation");
			}
		}

		/// <summary>
		/// Gets the place of the tool in the list: tools in a head come first.
		/// </summary>
		public int SortIndex
		{
			get
			{
				return this.Tool.IsToolInHead ? 0 : 1;
			}
		}

		#endregion
	}
}
