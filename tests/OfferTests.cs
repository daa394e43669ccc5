using System;
using Example;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using Xunit;

namespace Tests
{
    public class OfferTests
    {
        /// <summary>
        /// OEM customization section from which the factory reads its name.
        /// </summary>
        const string OemSection = "DataSourcesProviderApplicationV3";

        [Fact]
        public void FactoryOffersTheProviderUnlessTheDeviceHidesIt()
        {
            ExampleProject.Start();
            var example = ExampleProject.Create();
            IProviderFactory factory = Browse.FindFactory();

            Assert.Equal("ELREVIA ApplicationV3", factory.Name);
            // A ProviderName value in this section replaces the default name; it is removed in
            // finally so other tests see the default.
            ExampleProject.Engine.OEMCustomization.SetValue(OemSection, "ProviderName", "Custom AppV3");
            try { Assert.Equal("Custom AppV3", factory.Name); }
            finally { ExampleProject.Engine.OEMCustomization.RemoveValue(OemSection, "ProviderName"); }

            // The second application is offered and the first refused.
            Assert.True(factory.IsSupported(example.ProjectHandle, example.App2Guid));
            Assert.False(factory.IsSupported(example.ProjectHandle, example.App1Guid));
            Assert.True(factory.AcceptsProviderSettings(example.Settings));
            Assert.False(factory.AcceptsProviderSettings(new ForeignSettings()));
            // Null settings are rejected with an exception rather than false.
            Assert.Throws<ArgumentNullException>(() => factory.AcceptsProviderSettings(null));
            Assert.IsType<Provider>(factory.Create());
            Assert.Equal(2000, factory.Ordinal);
            Assert.Equal(new[] { "DatasourceAppV3" }, factory.AssociatedLibraryNamespaces);
        }

        [Fact]
        public void HideSettingIsRegisteredFromLanguageModel3518On()
        {
            ExampleProject.Start();
            var example = ExampleProject.Create();
            HostTargetSettingsProvider settings = ExampleProject.TargetSettingsProvider;
            var instance = new TargetSettingsProvider();
            try
            {
                settings.RemoveSetting(ExampleProject.HideSetting);
                ComponentManager.Singleton.SetPlugInVersion(ExampleProject.LanguageModelMgrPlugIn, new Version(3, 5, 17, 9));
                instance.OnAllSystemInstancesAvailable();
                Assert.Null(settings.GetSetting(ExampleProject.HideSetting));
            }
            finally
            {
                ComponentManager.Singleton.SetPlugInVersion(ExampleProject.LanguageModelMgrPlugIn, new Version(3, 5, 18, 0));
                instance.OnAllSystemInstancesAvailable();
            }

            var setting = Assert.IsType<TargetSetting>(settings.GetSetting(ExampleProject.HideSetting));
            // Registered with default 0 and tied to an add-on package with a minimum version.
            Assert.Equal(0, setting.DefaultValue);
            Assert.Equal("ELREVIA Communication", setting.AddOn.PackageName);
            Assert.Equal(new Version(4, 6, 0, 0), setting.AddOn.MinimumVersion);
            // The registered setting is the same instance that LocalTargetSettings exposes.
            Assert.Same(setting, LocalTargetSettings.HideApplicationV3Driver);
            // Read through each device's meta object, Device1 hides the driver and Device2 does
            // not.
            Assert.True(new Targetsettings(ExampleProject.Objects.GetMetaObjectStub(example.ProjectHandle, example.Device1Guid)).HideApplicationV3Driver);
            Assert.False(new Targetsettings(ExampleProject.Objects.GetMetaObjectStub(example.ProjectHandle, example.Device2Guid)).HideApplicationV3Driver);
        }

        // Unregistered, the raw key is read from the settings of the device, found through the device object.
        [Fact]
        public void HideFlag_WithoutTheRegisteredSettingTheDeviceValueIsRead()
        {
            ExampleProject.Start();
            var example = ExampleProject.Create();
            var unset = new DeviceIdent(4096, Guid.NewGuid().ToString(), "1.0.0.0");
            var hidden = new DeviceIdent(4096, Guid.NewGuid().ToString(), "1.0.0.0");
            // Only the hidden device gets the raw key, set to 1; the other has no value.
            ExampleProject.TargetSettingsManager.Settings.SetValue(hidden, ExampleProject.HideSetting, "1");
            Guid unsetApp = AddDeviceWithApplication(example, unset), hiddenApp = AddDeviceWithApplication(example, hidden);
            IProviderFactory factory = new ProviderFactory();
            try
            {
                // Removed, so the factory must fall back to reading the device value.
                ExampleProject.TargetSettingsProvider.RemoveSetting(ExampleProject.HideSetting);
                Assert.True(factory.IsSupported(example.ProjectHandle, unsetApp));
                Assert.False(factory.IsSupported(example.ProjectHandle, hiddenApp));
            }
            finally
            {
                // Registers the setting again for other tests.
                new TargetSettingsProvider().OnAllSystemInstancesAvailable();
            }
            // An application outside any device has no target settings to read.
            Guid looseApp = ExampleProject.Objects.AddObject(example.ProjectHandle, Guid.Empty, "Loose", new PlcApplication());
            // The missing device surfaces as ArgumentNullException rather than a false result.
            Assert.Throws<ArgumentNullException>(() => factory.IsSupported(example.ProjectHandle, looseApp));
        }

        /// <summary>
        /// Builds a device, its Plc Logic and an application under the project root and returns the
        /// application's id; the ident id in the device name keeps each device's name distinct.
        /// </summary>
        static Guid AddDeviceWithApplication(ExampleProject example, DeviceIdent ident)
        {
            Guid device = ExampleProject.Objects.AddObject(example.ProjectHandle, Guid.Empty, "Dev" + ident.Id, new PlcDevice { DeviceIdentification = ident });
            Guid logic = ExampleProject.Objects.AddObject(example.ProjectHandle, device, "Plc Logic", new PlcLogic());
            return ExampleProject.Objects.AddObject(example.ProjectHandle, logic, "App", new PlcApplication());
        }

        class ForeignSettings : IProviderSettings
        {
            public bool SupportsFeature(EFeatures feature) => false;
        }
    }
}
