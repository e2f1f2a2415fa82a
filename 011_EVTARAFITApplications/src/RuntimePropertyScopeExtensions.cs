/*
 * Shortcuts that fix the property type to string, so string-valued properties are read, cleared
 * and tested by name alone; each one forwards to the generic member with T set to string.
 */
namespace EVTARA.FIT.Applications
{
    public static class RuntimePropertyScopeExtensions
    {
        public static string GetProperty(this IRuntimePropertyScope scope, string propertyName)
        {
            return scope.GetProperty<string>(propertyName);
        }

        public static void ClearProperty(this IRuntimePropertyScope scope, string propertyName)
        {
            scope.ClearProperty<string>(propertyName);
        }

        public static bool IsPropertySet(this IRuntimePropertyScope scope, string propertyName)
        {
            return scope.IsPropertySet<string>(propertyName);
        }
    }
}
