using System;
using System.Globalization;

namespace Telbezo.Palplus.Integration.Controls.Base.Parameter
{
    /// <summary>
    /// A syringe parameter whose value is a flag: ParameterValue is a bool.
    /// </summary>
    public class BooleanSyringeParameterViewModel : SyringeParameterViewModel
    {
        protected override object ConvertValue(object value)
        {
            return Convert.ToBoolean(value, CultureInfo.CurrentCulture);
        }
    }
}
