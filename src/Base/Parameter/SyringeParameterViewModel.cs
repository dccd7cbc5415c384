using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Integration.Controls.Base.Interface;

namespace Telbezo.Palplus.Integration.Controls.Base.Parameter
{
    /// <summary>
    /// Base of the syringe parameter view models; each subclass keeps its value in one type.
    /// </summary>
    public abstract class SyringeParameterViewModel : ViewModelBase, ISmartSyringeParameter
    {
        #region Fields

        private object parameterValue;

        #endregion

        #region Properties

        public ParameterDescription ParameterDescription { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the value, converted to the view model's type.
        /// </summary>
        public object ParameterValue
        {
            get
            {
                return this.parameterValue;
            }
            set
            {
                this.parameterValue = this.ConvertValue(value);
                this.OnPropertyChanged("ParameterValue");
            }
        }

        public SmartSyringeGroupEnumeration Group { get; set; }

        public int GeneralIndex { get; set; }

        public int DetailsIndex { get; set; }

        public bool IsVisible { get; set; }

        public bool IsVisibleOnGeneral { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsReadOnlyOnGeneral { get; set; }

        public bool IsTemperatureParameter { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Converts a value of the instrument to the view model's type.
        /// </summary>
        protected abstract object ConvertValue(object value);

        #endregion
    }
}
