/*
 * Looks up the target settings for one device object and exposes whether the ApplicationV3 driver
 * is hidden. The constructor checks that the stub describes a device, resolves its device
 * identification, and fetches the matching target settings once into _ts. HideApplicationV3Driver
 * then evaluates against that cached set.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    internal class Targetsettings
    {
        #region Variables
        private ITargetSettings _ts;
        #endregion

        #region Constructor
        public Targetsettings(IMetaObjectStub mosDevice)
        {
            if (mosDevice == null)
                throw new ArgumentNullException("mosDevice");
            // Rejects stubs whose object type is not assignable to IDeviceObject, so the later
            // cast in GetDeviceIdentification cannot fail for a mismatched type.
            if (!typeof(IDeviceObject).IsAssignableFrom(mosDevice.ObjectType))
                throw new ArgumentException("No device object passed", "mosDevice");

            Initialize(GetDeviceIdentification(mosDevice));
        }

        private void Initialize(IDeviceIdentification devIdent)
        {
            _ts = APEnvironment.TargetSettingsMgr.Settings.GetTargetSettingsById(devIdent);
        }
        #endregion

        #region Properties

        public bool HideApplicationV3Driver
        {
            get
            {
                return LocalTargetSettings.HideApplicationV3DriverHelp(_ts);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the identification from the first IDeviceProperty on the stub, which avoids
        /// loading the object. Only if the stub has none is the object loaded for reading; there,
        /// the no-simulation identification is preferred when IDeviceObject5 is implemented.
        /// </summary>
        private static IDeviceIdentification GetDeviceIdentification(IMetaObjectStub mosDevice)
        {
            foreach (IObjectProperty property in mosDevice.Properties)
            {
                if (property is IDeviceProperty)
                {
                    return ((IDeviceProperty)property).DeviceIdentification;
                }
            }

            IDeviceObject moDevice = (IDeviceObject)APEnvironment.ObjectMgr.GetObjectToRead(mosDevice.ProjectHandle, mosDevice.ObjectGuid).Object;
            IDeviceObject5 devObj5 = moDevice as IDeviceObject5;
            if (devObj5 != null)
                return devObj5.DeviceIdentificationNoSimulation;
            else
                return moDevice.DeviceIdentification;
        }
        #endregion
    }
}
