using System;
using System.Globalization;

namespace Telbezo.Palplus.Integration.Controls.Base.Parameter
{
    /// <summary>
    /// A syringe parameter shown as text: ParameterValue is a string, or null for no value.
    /// </summary>
    public class StringSyringeParameterViewModel : SyringeParameterViewModel
    {
        protected override object ConvertValue(object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }
}
