/*
 * Supplies the alarm state transition info as two fixed global variable expressions. ExprActive
 * names the transition counter and ExprHistoric names the storage counter. Both come from
 * constants and hold no state, so every instance yields the same pair of strings.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourcesObject.Provider;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    [TypeGuid("{BDA11B5A-6FC3-434C-B688-9DB5017E412D}")]
    [StorageVersion("3.5.16.0")]
    public class AppV3TrasnsitionInfo : GenericObject2, IAlarmStateTransitionInfo
    {
        private const string GLOBAL_TRANSITION_COUNTER_VARIABLE = "AlarmGlobals.g_diAlarmStateTransitionCounter";
        private const string ALARM_STORAGE_COUNTER_VARIABLE = "AlarmGlobals.g_diAlarmStorageCounter";

        public AppV3TrasnsitionInfo() : base()
        {
        }

        public string ExprActive
        {
            get
            {
                return GLOBAL_TRANSITION_COUNTER_VARIABLE;
            }
        }

        public string ExprHistoric
        {
            get
            {
                return ALARM_STORAGE_COUNTER_VARIABLE;
            }
        }
    }

}
