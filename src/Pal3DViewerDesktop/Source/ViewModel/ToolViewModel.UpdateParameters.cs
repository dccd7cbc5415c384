using System.Linq;
using Telbezo.Palplus.Integration.Controls.Base.Parameter;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.Integration.Controls.Pal3DViewerDesktop.Source.ViewModel
{
    public partial class ToolViewModel
    {
        #region Methods

        /// <summary>
        /// Copies the values of a changed tool or smart syringe into the parameters of the same
        /// names that came from that object: a change of the tool into the tool's own parameters
        /// (group NotMounted), a change of one of its children into the others, so that the tool's
        /// values never cover the smart syringe's. Then formats the dates and sets the dependent
        /// visibility again.
        /// </summary>
        /// <param name="changedMachineObject">The tool or one of its children.</param>
        private void UpdateParameters(IMachineObjectData changedMachineObject)
        {
            bool isTool = changedMachineObject.Name.Equals(this.ToolName);
            foreach (var parameter in changedMachineObject.Parameters)
            {
                var smartSyringeParameter = this.smartSyringeParameters.FirstOrDefault(x => x.ParameterDescription.Name.Equals(parameter.Name)
                    && (x.Group == SmartSyringeGroupEnumeration.NotMounted) == isTool);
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
