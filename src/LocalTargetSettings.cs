/*
 * Reads the target setting that hides the ApplicationV3 driver. The helper first asks the globally
 * registered setting for its value. If that throws for any reason, it reads the same key straight
 * from the given settings, defaulting to false. With no settings at all, it returns false.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DataSourcesObject;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    [TypeGuid("{6D15AE9A-A89F-44C1-BC9B-F616E81D9382}")]
    internal class LocalTargetSettings : ITargetSettingsUser
    {
        /// <summary>
        /// Same key for the registered lookup and for the raw fallback read.
        /// </summary>
        internal const string HIDE_APPLICATIONV3_DRIVER = @"datasources\hideapplicationV3driver";
        internal const int DEFAULT_HIDEAPPLICATIONV3DRIVER = 0;

        internal static IRegisteredTargetSetting HideApplicationV3Driver
        {
            get
            {
                return APEnvironment.TargetSettingsProvider.GetSetting(HIDE_APPLICATIONV3_DRIVER);
            }
        }

        internal static bool HideApplicationV3DriverHelp(ITargetSettings ts)
        {
            try
            {
                return HideApplicationV3Driver.GetBoolValue(ts);
            }
            catch
            {
                if (ts == null)
                    return false;
                // False when the key is absent, so the driver stays visible by default.
                return ts.GetBoolValue(HIDE_APPLICATIONV3_DRIVER, false);
            }
        }
    }
}
