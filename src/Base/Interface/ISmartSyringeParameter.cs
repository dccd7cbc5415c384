using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Integration.Controls.Base.Parameter;

namespace Telbezo.Palplus.Integration.Controls.Base.Interface
{
    /// <summary>
    /// A parameter of a tool or its smart syringe as the general and details pages show it.
    /// </summary>
    public interface ISmartSyringeParameter
    {
        /// <summary>
        /// Gets the description of the parameter; its Name identifies the parameter.
        /// </summary>
        ParameterDescription ParameterDescription { get; }

        string DisplayName { get; }

        /// <summary>
        /// Gets or sets the value: a string, an int or a bool, after the view model's type.
        /// </summary>
        object ParameterValue { get; set; }

        /// <summary>
        /// Gets or sets the pages that show the parameter.
        /// </summary>
        SmartSyringeGroupEnumeration Group { get; set; }

        int GeneralIndex { get; set; }

        int DetailsIndex { get; }

        bool IsVisible { get; set; }

        bool IsVisibleOnGeneral { get; set; }

        bool IsReadOnly { get; }

        bool IsReadOnlyOnGeneral { get; set; }

        bool IsTemperatureParameter { get; }
    }
}
