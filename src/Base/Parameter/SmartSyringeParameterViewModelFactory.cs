using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Integration.Controls.Base.Interface;

namespace Telbezo.Palplus.Integration.Controls.Base.Parameter
{
    /// <summary>
    /// Creates the view model of a tool or smart syringe parameter.
    /// </summary>
    public class SmartSyringeParameterViewModelFactory
    {
        #region Fields

        private readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Methods

        /// <summary>
        /// Creates the view model for the parameter's value type: bool and int keep their type,
        /// anything else is shown as text.
        /// </summary>
        /// <param name="smartObjectName">Description name of the smart syringe; empty without one.</param>
        /// <param name="parameter">The parameter with its current value.</param>
        /// <param name="description">The parameter's description.</param>
        /// <param name="group">The pages that show the parameter.</param>
        /// <returns>The view model, or null without a description.</returns>
        public ISmartSyringeParameter Create(string smartObjectName, ParameterData parameter, ParameterDescription description, SmartSyringeGroupEnumeration group)
        {
            if (description == null)
            {
                this.logger.Debug("A parameter of {0} has no description.", smartObjectName);
                return null;
            }

            SyringeParameterViewModel viewModel;
            if (description.ValueType == typeof(bool))
            {
                viewModel = new BooleanSyringeParameterViewModel();
            }
            else if (description.ValueType == typeof(int))
            {
                viewModel = new IntegerSyringeParameterViewModel();
            }
            else
            {
                viewModel = new StringSyringeParameterViewModel();
            }

            viewModel.ParameterDescription = description;
            viewModel.ParameterValue = parameter.Value;
            viewModel.Group = group;
            viewModel.DetailsIndex = description.Sort;
            viewModel.GeneralIndex = description.Sort;
            viewModel.DisplayName = description.DisplayName;
            viewModel.IsReadOnly = description.IsReadOnly;
            viewModel.IsVisible = IsVisible(description);
            viewModel.IsVisibleOnGeneral = false;
            viewModel.IsReadOnlyOnGeneral = true;
            viewModel.IsTemperatureParameter = description.Name.StartsWith("Temp");
            return viewModel;
        }

        /// <summary>
        /// Whether the description shows its parameter.
        /// </summary>
        public static bool IsVisible(ParameterDescription description)
        {
            return description.IsVisible;
        }

        #endregion
    }
}
