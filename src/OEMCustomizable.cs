/*
 * Supplies the driver name, which an OEM customization entry under key "ProviderName" in this
 * section replaces when present; otherwise the built-in name is used.
 */
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    internal static class OEMCustomizable
    {
        private const string CustomizationSection = "DataSourcesProviderApplicationV3";

        internal static string DriverName
        {
            get
            {
                return GetCustomizableValue("ProviderName", "ELREVIA ApplicationV3");
            }
        }

        private static T GetCustomizableValue<T>(string customizationKey, T defaultValue)
        {
            IEngine3 engine = (IEngine3)APEnvironment.Engine;
            if (engine.OEMCustomization.HasValue(CustomizationSection, customizationKey))
                return (T)engine.OEMCustomization.GetValue(CustomizationSection, customizationKey);

            return defaultValue;
        }
    }
}
