/*
 * A string enum converter that writes enum names as declared, not camelCased.
 */
using Newtonsoft.Json.Converters;

namespace EVTARA.FIT.Zalronex
{
    public class PascalCaseStringEnumConverter : StringEnumConverter
    {
        public PascalCaseStringEnumConverter()
        {
            CamelCaseText = false;
        }
    }
}
