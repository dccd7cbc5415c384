using System.Linq;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.Integration.Controls.Pal3DViewerDesktop.Source.ViewModel
{
    public partial class ToolViewModel
    {
        #region Methods

        /// <summary>
        /// Copies the values of a changed tool or smart syringe into the parameters of the same
        /// names, then formats the dates and sets the dependent visibility again.
        /// </summary>
        /// <param name="changedMachineObject">The tool or one of its children.</param>
        private void UpdateParameters(IMachineObjectData changedMachineObject)
        {
            foreach (var parameter in changedMachineObject.Parameters)
            {
                var smartSyringeParameter = this.smartSyringeParameters.FirstOrDefault(x => x.ParameterDescription.Name.Equals(parameter.Name));
                if (smartSyringeParameter == null)
                {
                    continue;
                }

                if (parameter.Value == null && this.toolParameterNamesHandlingNullValueToNone.Contains(parameter.Name))
                {
                    smartSyringeParameter.ParameterValue = "None";
                }
                else
                {
                    smartSyringeParameter.ParameterValue = parameter.Value;
                }
            }

            this.HandleDateParameters();
            this.HandlingParameterVisibility();

            this.OnPropertyChanged(() => this.DetailsToolParameters);
            this.OnPropertyChanged(() => this.GeneralToolParameters);
        }

        #endregion Methods
    }
}
