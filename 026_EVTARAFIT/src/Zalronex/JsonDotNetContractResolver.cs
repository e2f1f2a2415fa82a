/*
 * Names JSON properties in camelCase, or as written in C# when CamelCasePropertyNames is false,
 * and lets Json.NET fill properties whose setter is not public.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace EVTARA.FIT.Zalronex
{
    public class JsonDotNetContractResolver : CamelCasePropertyNamesContractResolver
    {
        public JsonDotNetContractResolver()
        {
            CamelCasePropertyNames = true;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);

            // For a property Json.NET would not write to, GetSetMethod(true) finds a setter of any
            // access level. A private set, as on GeolocationInfo, still gets filled from JSON,
            // while a getter-only property stays read-only.
            if (!prop.Writable)
            {
                var property = member as PropertyInfo;
                if (property != null)
                {
                    var hasPublicSetter = property.GetSetMethod(true) != null;
                    prop.Writable = hasPublicSetter;
                }
            }
            return prop;
        }

        protected override String ResolvePropertyName(String propertyName)
        {
            // With the flag off, names keep their C# form, e.g. SerialNo rather than serialNo.
            if (CamelCasePropertyNames)
                return base.ResolvePropertyName(propertyName);
            else
                return propertyName;
        }

        public Boolean CamelCasePropertyNames { get; set; }
    }
}
