namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.ViewModel
{
	using Telbezo.Palplus.Integration.Controls.Base;
	using Telbezo.Palplus.PalPlusApi;

	/// <summary>
	/// The latest value of a data logger, such as a temperature.
	/// </summary>
	public class DataParameter : ViewModelBase
	{
		#region Fields

		private double valueSI;

		#endregion

		/// <param name="dataLogger">The data logger that publishes the value.</param>
		/// <param name="parameterName">The name of the published parameter.</param>
		/// <param name="parent">The tool or module that holds the data logger.</param>
		public DataParameter(IMachineObjectData dataLogger, string parameterName, IMachineObjectData parent)
		{
			this.DataLogger = dataLogger;
			this.ParameterName = parameterName;
			this.Parent = parent;
		}

		#region Properties

		public IMachineObjectData DataLogger { get; private set; }

		public string ParameterName { get; private set; }

		public IMachineObjectData Parent { get; private set; }

		/// <summary>
		/// Gets or sets the value in SI units.
		/// </summary>
		public double ValueSI
		{
			get
			{
				return this.valueSI;
			}

			set
			{
				this.valueSI = value;
				this.OnPropertyChanged("ValueSI");
			}
		}

		#endregion
	}
}
