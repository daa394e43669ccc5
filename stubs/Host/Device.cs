// Stand-in for the host IDE: device, application and PLC logic objects, the device's communication settings, AuthFile.
using System;
using System.IO;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IScanInformation
    {
        string DeviceName { get; }
        string IPAddressAndPort { get; }
        string TargetID { get; }
        string TargetVersion { get; }
        string TargetType { get; }
        string TargetName { get; }
    }

    public interface ICommunicationSettings
    {
        string Address { get; }
        Guid Gateway { get; }
    }

    public interface ICommunicationSettings5 : ICommunicationSettings
    {
        IScanInformation ScanInformation { get; }
        string Name { get; }
    }

    public interface IDeviceObject
    {
        IDeviceIdentification DeviceIdentification { get; }
        ICommunicationSettings CommunicationSettings { get; }
    }

    public interface IDeviceObject5 : IDeviceObject
    {
        IDeviceIdentification DeviceIdentificationNoSimulation { get; }
    }

    public interface IDeviceProperty : IObjectProperty
    {
        IDeviceIdentification DeviceIdentification { get; }
    }

    [Serializable]
    public class ScanInformation : IScanInformation
    {
        public string DeviceName { get; set; }
        public string IPAddressAndPort { get; set; }
        public string TargetID { get; set; }
        public string TargetVersion { get; set; }
        public string TargetType { get; set; }
        public string TargetName { get; set; }
    }

    [Serializable]
    public class CommunicationSettings : ICommunicationSettings5
    {
        public string Address { get; set; }
        public Guid Gateway { get; set; }
        public IScanInformation ScanInformation { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public class DeviceProperty : IDeviceProperty
    {
        public DeviceProperty(IDeviceIdentification ident) { DeviceIdentification = ident; }
        public IDeviceIdentification DeviceIdentification { get; }
    }

    [Serializable]
    public class PlcDevice : HostObject, IDeviceObject5
    {
        IDeviceIdentification _noSimulation;
        public IDeviceIdentification DeviceIdentification { get; set; } = new DeviceIdent();
        // The identification without simulation; the plain one unless set.
        public IDeviceIdentification DeviceIdentificationNoSimulation { get => _noSimulation ?? DeviceIdentification; set => _noSimulation = value; }
        public CommunicationSettings CommunicationSettings { get; set; } = new CommunicationSettings();
        ICommunicationSettings IDeviceObject.CommunicationSettings => CommunicationSettings;
    }
    // A device the IDE keeps out of sight (e.g. an embedded part of another device).
    [Serializable]
    public class HiddenPlcDevice : PlcDevice, IHiddenObject { }
}

namespace PELTELOR.ElreVia.ApplicationObject
{
    public interface IApplicationObject { }

    [Serializable]
    public class PlcApplication : HostObject, IApplicationObject { }
}

namespace PELTELOR.ElreVia.PlcLogicObject
{
    public interface IPlcLogicObject { }

    [Serializable]
    public class PlcLogic : HostObject, IPlcLogicObject { }
}

namespace PELTELOR.ElreVia.Utilities
{
    public static class AuthFile
    {
        public static bool Exists(string path) => !string.IsNullOrEmpty(path) && File.Exists(path);
    }
}
