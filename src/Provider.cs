/*
 * Acts as the ApplicationV3 data source provider. It creates the settings, the settings control
 * and the code generation objects, and it builds the data model through one builder that it owns.
 * Browse initializes that builder and returns it. Validate may reinitialize the same builder. The
 * browse-info properties read whatever the latest initialization left behind, so their results
 * depend on which of those calls ran last. Settings passed in must be this assembly's Settings
 * type, which ProviderFactory.AcceptsProviderSettings checks.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Logic;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Utilities;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DataSourcesObject;
using PELTELOR.ElreVia.DataSourcesObject.Communication;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.TargetSettings;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    public class Provider : IProvider2, IProviderWithDynamicName, IProviderValidateSettings, IOnlineConnectionErrorInfoProvider
    {
        /// <summary>
        /// Used as the raw message text of an error in Validate, so that error carries this key
        /// rather than a localized sentence.
        /// </summary>
        internal readonly string WRONGCODEORDATAGUID = "WrongCodeOrDataGuid";
        internal readonly string APPLICATIONNOTFOUND = "ApplicationNotFound";
        /// <summary>
        /// Shared by Browse and Validate; each call re-initializes it, replacing the state a
        /// previous caller may still be reading.
        /// </summary>
        private ApplicationV3DataModelBuilder _builder = new ApplicationV3DataModelBuilder();

        #region IProvider Members

        /// <summary>
        /// Create a control for UI.
        /// </summary>
        /// <returns>The control for the UI.</returns>
        public IProviderSettingsControl CreateSettingsControl()
        {
            return new SettingsControl();
        }

        /// <summary>
        /// Create the settings object.
        /// </summary>
        /// <returns>the settings object</returns>
        public IProviderSettings CreateSettings()
        {
            return new Settings();
        }


        public IProviderCodegeneration CreateCodegeneration()
        {
            return new Codegeneration();
        }

        public IDataModelInformation Browse(IProviderSettings settings, IProviderCredentialsProvider credentialsProvider,
            int projectHandle, Guid objectGuidContext)
        {
            // set flag to 'true'
            return Browse(settings, credentialsProvider, projectHandle, objectGuidContext, true);
        }

        public IDataModelInformation Browse(IProviderSettings settings, IProviderCredentialsProvider credentialsProvider,
            int projectHandle, Guid objectGuidContext, bool bContainsEnumType)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            // Throws InvalidCastException for settings of another provider.
            Settings appSettings = (Settings)settings;
            _builder.Initialize(appSettings, projectHandle, objectGuidContext, ProviderValidationType.Normal, bContainsEnumType);
            // The builder itself is returned, not a copy, so a later Browse or Validate on this
            // provider changes the object the caller holds.
            return _builder;
        }

        public IEnumerable<IAdditionalBrowseInfo> AdditionalBrowseInfo
        {
            // Null until an initialization has produced additional browse info; the three
            // properties below follow the same rule.
            get { return _builder.AddtionalBrowseInfo != null ? _builder.AddtionalBrowseInfo.AdditionalBrowseInfos : null; }
        }

        public IEnumerable<IAlarmConfigTextListInfo> TextListsInfo
        {
            get { return _builder.AddtionalBrowseInfo != null ? _builder.AddtionalBrowseInfo.AlarmConfigTextListInfos : null; }
        }

        public IEnumerable<IImagePoolInfo> ReferencedImages
        {
            get { return _builder.AddtionalBrowseInfo != null ? _builder.AddtionalBrowseInfo.ImagePoolInfos : null; }
        }

        public IEnumerable<ILibraryInfo> NecessaryLibraryInfos
        {
            get
            {
                // Always exactly one entry, built fresh on each read.
                return new List<ILibraryInfo>() { new PlaceholderLibraryInfo() };
            }
        }

        public IEnumerable<ITaskDescription> Tasks
        {
            get { return _builder.AddtionalBrowseInfo != null ? _builder.AddtionalBrowseInfo.TaskDescriptions : null; }
        }

        public string GetDynamicName(IProviderSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            Settings appsettings = (Settings)settings;

            string projName = appsettings.ApplicationPath;
            string providerInfo = appsettings.OtherProjectPath;
            // For the current project the localized project label replaces the other-project path,
            // which may then be empty.
            if (appsettings.ApplicationFromCurrentProject)
                providerInfo = Strings.CurrentProject;

            // E.g. "ELREVIA ApplicationV3 (Current project): App.Path" with the default name.
            return String.Format("{0} ({1}): {2}", ProviderFactory.ProviderName, providerInfo, projName);
        }

        public bool GetErrorInformation(uint uiErrorCode, out string stMoreAccurateErrorInformation)
        {
            // No extra text is offered for any error code: the result is always false with an
            // empty string.
            stMoreAccurateErrorInformation = String.Empty;

            return false;
        }

        public int GetStatusCode()
        {
            return 1;
        }

        public bool Validate(IProviderSettings settings, int projectHandle, Guid objectGuidContext,
            ProviderValidationType validationType, out IEnumerable<IProviderSettingError> errors)
        {
            // The list is published before any check, so every return leaves errors non-null and
            // entries added later still show up in it.
            List<IProviderSettingError> retValue = new List<IProviderSettingError>();
            errors = retValue;

            bool bRetVal = true;

            Settings appSettings = (Settings)settings;
            // #58344 (MouseAction validation)
            if (validationType == ProviderValidationType.MouseActionPrompt)
            {
                // Mouse action prompts only check that a communication using dynamic symbol file
                // addressing names its variable; any other communication or derivation passes.
                IPlcDataSourceCommunication3 viscomPlcComm = appSettings.Communication as IPlcDataSourceCommunication3;
                if (viscomPlcComm != null && viscomPlcComm.AddressDerivationType == PlcCommAddressDerivation.DynamicSymbolFile)
                {
                    if (string.IsNullOrEmpty(viscomPlcComm.DynSettingVarName))
                    {
                        retValue.Add(new ProviderSettingError(Strings.ErrorMissingDynVariableAddress, null, null));
                        return false;
                    }
                }

                return true;
            }

            // Branches run in order: a missing other-project path is reported first. Address
            // proposals for another project open it and match the application. Address proposals
            // for the current project pass. Every other case builds the data model.
            if (!appSettings.ApplicationFromCurrentProject && string.IsNullOrEmpty(appSettings.OtherProjectPath))
            {
                retValue.Add(new ProviderSettingError(Strings.OtherApplicationNotPathSetError, null, null));
                bRetVal = false;
            }
            else if (!appSettings.ApplicationFromCurrentProject &&
                     validationType == ProviderValidationType.AddressProposal)
            {
                // Returns false without adding any entry to errors when the project cannot be
                // opened.
                IProject project = Utilities.OpenProjectWithCheck(appSettings.OtherProjectPath);
                if (project == null)
                    return false;

                string stPath;
                Guid guid = ApplicationV3DataModelBuilder.FindAppGuidInProject(project.Handle, appSettings.ApplicationPath,
                    out stPath);
                if (guid == Guid.Empty)
                {
                    // Reported through the message service instead of the errors list, which stays
                    // empty.
                    APEnvironment.MessageService.Error(
                        string.Format(Strings.ApplicationNotFoundError, appSettings.ApplicationPath),
                        "ApplicationNotFoundError");
                    return false;
                }

                // A path that now resolves to an application other than the stored ApplicationGuid
                // fails silently, with no entry in errors.
                if (guid != appSettings.ApplicationGuid)
                    return false;
            }
            else if (appSettings.ApplicationFromCurrentProject && 
                    validationType == ProviderValidationType.AddressProposal)
            {
                return true; // so nothing has to be validated
            }
            else
            {
                // Enum types are always included here, matching the default Browse overload.
                _builder.Initialize(appSettings, projectHandle, objectGuidContext, validationType, true);

                IEnumerable<ITopLevelVariableWithNestedInfo> infos = _builder.ToplevelVariables;
                if (_builder.Error != ApplicationV3DataModelBuilderError.No_Error)
                {
                    // Error is a flag set, so each flag is tested alone; NoCompileContext together
                    // with NoAddressInfoError adds two entries.
                    if ((_builder.Error & ApplicationV3DataModelBuilderError.NoCompileContext) ==
                        ApplicationV3DataModelBuilderError.NoCompileContext)
                    {
                        retValue.Add(new ProviderSettingError(Strings.NoCompileInfoError, null, null));
                    }

                    // The wrong code or data GUID case is reported only when the application comes
                    // from another project.
                    if (!appSettings.ApplicationFromCurrentProject &&
                        (((_builder.Error & ApplicationV3DataModelBuilderError.WrongCodeOrDataGuid) ==
                          ApplicationV3DataModelBuilderError.WrongCodeOrDataGuid)))
                    {
                        retValue.Add(new ProviderSettingError(WRONGCODEORDATAGUID, null, null));
                    }

                    if ((_builder.Error & ApplicationV3DataModelBuilderError.NoAddressInfoError) ==
                        ApplicationV3DataModelBuilderError.NoAddressInfoError)
                    {
                        retValue.Add(new ProviderSettingError(Strings.NoAddressInfoError, null, null));
                    }

                    // Any nonzero error fails validation, even a flag that added no entry, which
                    // leaves errors empty.
                    bRetVal = false;
                }
            }

            return bRetVal;
        }

        #endregion

        /// <summary>
        /// Carries a fixed text as a data model message whose severity is always Error.
        /// </summary>
        private class DataModelMsg : IDataModelMessage
        {
            private string _msg;

            public DataModelMsg(string stMessage)
            {
                _msg = stMessage;
            }

            public string Text
            {
                get
                {
                    return _msg;
                }
            }

            public Severity Severity
            {
                get { return Severity.Error; }
            }
        }
    }
}
