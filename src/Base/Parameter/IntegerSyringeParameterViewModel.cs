using System;
using System.Globalization;

namespace Telbezo.Palplus.Integration.Controls.Base.Parameter
{
    /// <summary>
    /// A syringe parameter whose value is a whole number: ParameterValue is an int.
    /// </summary>
    public class IntegerSyringeParameterViewModel : SyringeParameterViewModel
    {
        protected override object ConvertValue(object value)
        {
            return Convert.ToInt32(value, CultureInfo.CurrentCulture);
        }
    }
}
