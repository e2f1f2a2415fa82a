/*
 * Shared Json.NET settings: camelCase property names and enum texts by default, Version values as
 * strings, and null values left out.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EVTARA.FIT.Zalronex
{
    public class JsonSettings
    {
        private static JsonSerializerSettings _JsonSettings;
        public static JsonSerializerSettings Default
        {
            get
            {
                // Built on first use and then shared by every later caller.
                if (_JsonSettings == null)
                    _JsonSettings = NewDefault();

                return _JsonSettings;
            }
        }

        /// <summary>
        /// Each call builds a new settings object with its own resolver and converters; passing
        /// false keeps C# property names and declared enum names.
        /// </summary>
        public static JsonSerializerSettings NewDefault(Boolean camelCase = true)
        {
            return new JsonSerializerSettings
            {
                ContractResolver = new JsonDotNetContractResolver { CamelCasePropertyNames = camelCase },
                Converters =
                    {
                        new StringEnumConverter { CamelCaseText = camelCase },
                        new VersionConverter()
                    },
                NullValueHandling = NullValueHandling.Ignore
            };
        }
    }
}
