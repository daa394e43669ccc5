// Stand-in for the host IDE: one marker type for each namespace the plug-in imports without using a type of it.

namespace PELTELOR.ElreVia.Controls
{
    /// <summary>
    /// Empty static marker classes, one per namespace, so that each namespace exists and a using
    /// directive naming it compiles.
    /// </summary>
    public static class ControlsNamespaceMarker { }
}

namespace PELTELOR.ElreVia.Core.Engine
{
    public static class CoreEngineNamespaceMarker { }
}

namespace PELTELOR.ElreVia.Core.Logic
{
    public static class CoreLogicNamespaceMarker { }
}

namespace PELTELOR.ElreVia.Core.NumberConversion
{
    public static class CoreNumberConversionNamespaceMarker { }
}

namespace PELTELOR.ElreVia.Core.Runtime
{
    public static class CoreRuntimeNamespaceMarker { }
}

namespace PELTELOR.ElreVia.Core.Utilities
{
    public static class CoreUtilitiesNamespaceMarker { }
}

namespace PELTELOR.ElreVia.DataSourcesObject.Communication
{
    public static class DataSourcesObjectCommunicationNamespaceMarker { }
}

namespace PELTELOR.ElreVia.DataSourcesProviderPlugin
{
    public static class DataSourcesProviderPluginNamespaceMarker { }
}

namespace PELTELOR.ElreVia.DeviceIdentification
{
    public static class DeviceIdentificationNamespaceMarker { }
}

namespace PELTELOR.ElreVia.DeviceIdentificationObject
{
    public static class DeviceIdentificationObjectNamespaceMarker { }
}

namespace PELTELOR.ElreVia.DeviceObjectAdditionalBrowseInfo
{
    public static class DeviceObjectAdditionalBrowseInfoNamespaceMarker { }
}

namespace PELTELOR.ElreVia.Engine
{
    public static class EngineNamespaceMarker { }
}

namespace PELTELOR.ElreVia.ObjectsWin
{
    public static class ObjectsWinNamespaceMarker { }
}

namespace PELTELOR.ElreVia.Online
{
    public static class OnlineNamespaceMarker { }
}

namespace PELTELOR.ElreVia.OnlineWin
{
    public static class OnlineWinNamespaceMarker { }
}

namespace PELTELOR.ElreVia.PlcLogicEngine
{
    public static class PlcLogicEngineNamespaceMarker { }
}
