using System;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    [SystemInterface("PELTELOR.ElreVia.DataSourcesProviderApplicationV3.TargetSettingsProvider")]
    [TypeGuid("{87bcfd40-2af9-4285-9fa5-23a422410231}")]
    public class TargetSettingsProvider : ISystemInstanceRequiresInitialization
    {

        #region Fields
        private readonly Guid LanguageModelMgrId = new Guid("{F0B1693D-58CA-4ef3-A79F-D3CB923FF030}");
        private readonly Version NO_VERSION = new Version();
        private readonly Guid PackageId = new Guid("{FE851B02-F348-4B9C-BA56-79F30FC3AF71}");
        private readonly string PACKAGE_NAME = "ELREVIA Communication";
        /// <summary>
        /// Passed unchanged as the documentation string of the registered setting.
        /// </summary>
        private const string DOC_HideApplicationV3Driver = "If this value is set to true, then it is not possible to insert a datasource object of type 'ELREVIA ApplicationV3' below datasources.";
        #endregion

        #region Methods

        public void OnAllSystemInstancesAvailable()
        {
            // The empty string is the runtime-component requirement argument, and NO_VERSION is
            // the required runtime version argument; both are forwarded as they are.
            AddTargetSettingForAddon(this.PackageId, new Version("4.6.0.0"), LocalTargetSettings.HIDE_APPLICATIONV3_DRIVER, LocalTargetSettings.DEFAULT_HIDEAPPLICATIONV3DRIVER, DOC_HideApplicationV3Driver, string.Empty, this.NO_VERSION);
        }

        private void AddTargetSettingForAddon(
    System.Guid gdPackageId,
    System.Version minimumPackageVersion,
    string stPath,
    object defaultValue,
    string stDocumentation,
    string stRtlCmpRequirements,
    System.Version requiredRtsVersion)
        {
            var plugInVersions = ComponentManager.Singleton.PlugInCache.GetPlugInVersionsFast(this.LanguageModelMgrId);
            var languageModelMgrVersion = APEnvironment.Profile.GetVersionConstraint(this.LanguageModelMgrId).FindVersionFast(plugInVersions);
            if (languageModelMgrVersion >= new Version(3, 5, 18, 0))
            {
                var provider = APEnvironment.TargetSettingsProvider;
                var managerInt = APEnvironment.TargetSettingsMgr;
                var withAddOn = managerInt.GetType().GetMethod("CreateAddOnInformation", BindingFlags.Instance | BindingFlags.Public);
                // Picks the six-parameter CreateSetting overload whose return type is not
                // IRegisteredTargetSetting. First throws InvalidOperationException if no such
                // overload exists.
                var withoutAddOn = managerInt.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(m => m.Name == "CreateSetting" && m.GetParameters().Length == 6)
                    .First(m => m.ReturnType != typeof(IRegisteredTargetSetting));
                var addSetting = provider.GetType().GetMethod("AddSetting", BindingFlags.Instance | BindingFlags.Public);

                if (withAddOn != null && withoutAddOn != null && addSetting != null)
                {
                    // The argument arrays must match the reflected signatures in count, order and
                    // type, because Invoke checks them only at run time. The add-on object
                    // returned here becomes the sixth CreateSetting argument, and that setting is
                    // then added at top level with a null parent path.
                    var addOn = withAddOn.Invoke(managerInt, new object[] { /* gdPackageId */gdPackageId, PACKAGE_NAME, /* veMinimum */minimumPackageVersion });
                    var setting = withoutAddOn.Invoke(managerInt, new object[] { /* stPath */stPath,  /* defValue */defaultValue, /* stDocumentation */stDocumentation, /* stRtlCmpRequirements */stRtlCmpRequirements, /* veRequiredRTS */ requiredRtsVersion, /* addOnInfo */addOn });
                    addSetting.Invoke(provider, new object[] { /* setting */setting, /* parentPath */null });
                }
            }
        }

        #endregion
    }
}
