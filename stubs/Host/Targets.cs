// Stand-in for the host IDE: online manager, target settings, device identification, views and the communication enumerations.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.Core.Online
{
    public interface IOnlineManager
    {
        IGateway GetGateway(Guid gatewayGuid);
    }

    public interface IGateway
    {
        ITargetDescription[] GetCachedDevices();
    }

    public interface ITargetDescription
    {
        string Address { get; }
        TargetIdent Ident { get; }
        string Name { get; }
    }

    public class TargetIdent
    {
        public uint Version { get; set; }
    }

    public class TargetDescription : ITargetDescription
    {
        public string Address { get; set; }
        public TargetIdent Ident { get; } = new TargetIdent();
        public string Name { get; set; }
    }

    public class Gateway : IGateway
    {
        public List<ITargetDescription> CachedDevices { get; } = new List<ITargetDescription>();
        public ITargetDescription[] GetCachedDevices() => CachedDevices.ToArray();
    }

    public class OnlineManager : IOnlineManager
    {
        public Dictionary<Guid, Gateway> Gateways { get; } = new Dictionary<Guid, Gateway>();
        public IGateway GetGateway(Guid gatewayGuid) => Gateways.TryGetValue(gatewayGuid, out Gateway g) ? g : null;
    }
}

namespace PELTELOR.ElreVia.Core.Device
{
    public interface IDeviceIdentification
    {
        string Id { get; }
        string Version { get; }
        int Type { get; }
    }

    [Serializable]
    public class DeviceIdent : IDeviceIdentification
    {
        public DeviceIdent() { }
        public DeviceIdent(int type, string id, string version) { Type = type; Id = id; Version = version; }
        public string Id { get; set; }
        public string Version { get; set; }
        public int Type { get; set; }
    }
}

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IDpiAdapter
    {
        void AdaptControl(Control control);
    }

    public interface ISuppressStandardControlHandling
    {
        bool HandleStandardCommandByView(Guid standardCommand);
    }

    public class HostDpiAdapter : IDpiAdapter
    {
        public void AdaptControl(Control control) { }
    }
}

namespace PELTELOR.ElreVia.Core.TargetSettings
{
    public interface ITargetSettings
    {
        bool GetBoolValue(string path, bool defaultValue);
    }

    public interface IRegisteredTargetSetting
    {
        bool GetBoolValue(ITargetSettings settings);
    }

    public interface ITargetSettingsProvider
    {
        IRegisteredTargetSetting GetSetting(string path);
    }

    public interface ITargetSettingsManager
    {
        TargetSettingsCollection Settings { get; }
    }

    public interface ITargetSettingsUser { }

    // The values of one device's target settings, by path (case-insensitive).
    public class DeviceTargetSettings : ITargetSettings
    {
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public bool GetBoolValue(string path, bool defaultValue)
            => Values.TryGetValue(path, out object v) && v != null ? ToBool(v) : defaultValue;

        // A bool, a number (non-zero is true) or their text.
        internal static bool ToBool(object v) => v is string s && bool.TryParse(s, out bool b) ? b : Convert.ToDecimal(v, CultureInfo.InvariantCulture) != 0;
    }

    public class TargetSettingsCollection
    {
        readonly Dictionary<string, DeviceTargetSettings> _byDevice = new Dictionary<string, DeviceTargetSettings>();

        static string Key(IDeviceIdentification ident) => ident == null ? "" : ident.Type + "|" + ident.Id + "|" + ident.Version;

        // The settings of a device identification, created empty on first use.
        public DeviceTargetSettings GetTargetSettingsById(IDeviceIdentification ident)
        {
            string key = Key(ident);
            if (!_byDevice.TryGetValue(key, out DeviceTargetSettings ts))
                _byDevice[key] = ts = new DeviceTargetSettings();
            return ts;
        }

        public void SetValue(IDeviceIdentification ident, string path, object value) => GetTargetSettingsById(ident).Values[path] = value;
    }

    public class AddOnInformation
    {
        public AddOnInformation(string packageName, Version minimumVersion) { PackageName = packageName; MinimumVersion = minimumVersion; }
        public string PackageName { get; }
        public Version MinimumVersion { get; }
    }

    public class TargetSetting : IRegisteredTargetSetting
    {
        public string Path { get; set; }
        public object DefaultValue { get; set; }
        public AddOnInformation AddOn { get; set; }

        public bool GetBoolValue(ITargetSettings settings)
        {
            bool def = DefaultValue != null && DeviceTargetSettings.ToBool(DefaultValue);
            return settings == null ? def : settings.GetBoolValue(Path, def);
        }
    }

    public class HostTargetSettingsProvider : ITargetSettingsProvider
    {
        readonly Dictionary<string, TargetSetting> _settings = new Dictionary<string, TargetSetting>(StringComparer.OrdinalIgnoreCase);

        public void AddSetting(TargetSetting setting, string parentPath)
        {
            if (!string.IsNullOrEmpty(parentPath))
                setting.Path = parentPath + "\\" + setting.Path;
            _settings[setting.Path] = setting;
        }

        public IRegisteredTargetSetting GetSetting(string path) => _settings.TryGetValue(path, out TargetSetting s) ? s : null;

        public bool RemoveSetting(string path) => _settings.Remove(path);
    }

    public class TargetSettingsManager : ITargetSettingsManager
    {
        public TargetSettingsCollection Settings { get; } = new TargetSettingsCollection();

        public AddOnInformation CreateAddOnInformation(Guid packageId, string packageName, Version minimumVersion)
            => new AddOnInformation(packageName, minimumVersion);

        public TargetSetting CreateSetting(string path, object defaultValue, string documentation, string rtlCmpRequirements, Version requiredRtsVersion, AddOnInformation addOn)
            => new TargetSetting { Path = path, DefaultValue = defaultValue, AddOn = addOn };

        // Creates the setting and registers it at once under parentPath with the shared settings provider.
        public IRegisteredTargetSetting CreateSetting(string path, object defaultValue, string documentation, string rtlCmpRequirements, Version requiredRtsVersion, string parentPath)
        {
            TargetSetting s = CreateSetting(path, defaultValue, documentation, rtlCmpRequirements, requiredRtsVersion, (AddOnInformation)null);
            (ComponentModel.ComponentModel.Singleton.Shared<ITargetSettingsProvider>() as HostTargetSettingsProvider)?.AddSetting(s, parentPath);
            return s;
        }
    }
}

namespace PELTELOR.ElreVia.TargetSettings
{
    public enum PlcCommAddressDerivation
    {
        Undefined = 0,
        UseRealInvokeAddress = 1,
        AddressFromThisDevice = 2,
        DownloadNetworkPath = AddressFromThisDevice,
        Address = 3,
        UseUserDefinedAddress = Address,
        NoPlcAddress = Address,
        NetworkScan = 4,
        ConcreteAddresses = NetworkScan,
        FromApplication = 5,
        AutomaticColocated = FromApplication,
        AutomaticCommunication = FromApplication,
        NetworkScanAndWait = FromApplication,
        UseTcpIpConnectionDataOfKnownDevice = 6,
        Dynamic = 7,
        SymbolicLinkName = Dynamic,
        DynamicSymbolFile = Dynamic,
    }

    [Flags]
    public enum PlcCommNetworkScanSearchTypeFlags : uint
    {
        UseNodeName = 0x1,
        ScanDeviceName = UseNodeName,
        UseTargetId = 0x2,
        ScanTargetId = UseTargetId,
        UseTargetVersion = 0x4,
        ScanTargetVersion = UseTargetVersion,
        TargetVersion = UseTargetVersion,
        UseTargetType = 0x8,
        ScanTargetTypeHex = UseTargetType,
        RestrictToNetworkLocation = 0x10,
        NetworkLocationChildOrChildOfChild = RestrictToNetworkLocation,
        RestrictToNetworkLocationIncludingPlc = 0x20,
        NetworkLocationChild = RestrictToNetworkLocationIncludingPlc,
        SearchFirst = 0x40,
        SearchAll = 0x80,
        ScanInterfaceTcpIp = 0x100,
        CoBox_ibsCM_udpidentify = 0x200,
        NameService = 0x400,
        BcastGateway = 0x800,
    }
}
