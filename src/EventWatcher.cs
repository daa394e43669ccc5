/*
 * Keeps the data source objects of the primary project in step with the applications they read
 * from, driven by three host events hooked in OnAllSystemInstancesAvailable. When an application's
 * code changes, data sources pointing to it only get their download ids reset, with language model
 * updates suppressed. Before a compile, the compiled application's object tree is searched for
 * data sources; each one with stale download ids or outdated automatic communication settings is
 * reported in the compiler messages and fully updated. When an application object is removed, the
 * language models of data sources pointing to it are handed back to the language model manager.
 * Every update runs through UpdateDataSourceObject, which writes the object back through
 * DoSetObject whenever it was opened for modification.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourcesObject;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.TargetSettings;
using IVariable = PELTELOR.ElreVia.DataSourcesObject.Provider.IVariable;
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    /// <summary>
    /// Registered as a system instance; the class does nothing until OnAllSystemInstancesAvailable
    /// hooks its handlers.
    /// </summary>
    [TypeGuid("{D97FE026-5ADC-462F-A050-6E5DBF5F6F4C}")]
    [SystemInterface("PELTELOR.ElreVia.DataSourcesProviderApplicationV3.EventWatcher")]
    internal class EventWatcher : ISystemInstanceRequiresInitialization
    {
        /// <summary>
        /// Hooks the three handlers that drive every update in this class.
        /// </summary>
        public void OnAllSystemInstancesAvailable()
        {
            APEnvironment.ObjectMgr.ObjectRemoved += OnObjectRemoved;
            APEnvironment.LanguageModelMgr.BeforeCompile += OnBeforeCompile;
            APEnvironment.LanguageModelMgr.CodeChanged += OnCodeChanged;
        }

        /// <summary>
        /// Returns early when the application has no compile context or no primary project is open.
        /// Otherwise each data source found is refreshed on its own, and its exceptions are
        /// swallowed so that one failing data source does not stop the others.
        /// </summary>
        private void OnCodeChanged(object sender, CompileEventArgs e)
        {
            if (APEnvironment.LanguageModelMgr.GetCompileContext(e.ApplicationGuid) == null)
                return;

            if (APEnvironment.Engine.Projects.PrimaryProject == null)
                return;
            ICollection<IDataSourceObject> col;
            // The project-handle overload collects only data sources whose settings name this
            // application as one from the current project, and it skips data sources inside the
            // application itself.
            if (IsDataSourceInterestedInApplication(APEnvironment.Engine.Projects.PrimaryProject.Handle, e.ApplicationGuid, out col))
            {
                foreach (IDataSourceObject dsRef in col)
                {
                    try
                    {
                        // Only reset the guids when refreshing data source objects after changes in the language model.
                        // The full update happens on compile, so reloading the guids here would only cost performance.
                        UpdateDatasourceFlags updateFlags = UpdateDatasourceFlags.ResetGuidsOnly | UpdateDatasourceFlags.NoUpdateLanguageModel;
                        // UpdateDataSourceObject works on a stub, so the stub is looked up again
                        // from the data source's own project handle and object guid.
                        UpdateDataSourceObject(APEnvironment.ObjectMgr.GetMetaObjectStub(dsRef.MetaObject.ProjectHandle, dsRef.MetaObject.ObjectGuid), updateFlags);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns early when there is no primary project or the application guid is empty.
        /// Otherwise the data sources are gathered from the application's object tree in the
        /// primary project, and only those needing work are updated.
        /// </summary>
        private void OnBeforeCompile(object sender, CompileEventArgs e)
        {
            if (APEnvironment.Engine.Projects.PrimaryProject == null)
                return;
            if (e.ApplicationGuid == Guid.Empty)
                return;
            IMetaObjectStub mosApplication = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, e.ApplicationGuid);
            List<IMetaObjectStub> lstDataSources = new List<IMetaObjectStub>();
            // The application node itself is included if it is a data source, along with every
            // nested data source at any depth.
            CollectDatasources(mosApplication, lstDataSources);
            // The UpdatingDatasources heading is added once, just before the first data source
            // that needs an update. It is not added at all if none needs one.
            bool bFirst = true;
            foreach (IMetaObjectStub mosDSO in lstDataSources)
            {
                IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(mosDSO.ProjectHandle, mosDSO.ObjectGuid);
                IDataSourceObject ds = mo.Object as IDataSourceObject;
                // Data sources of other providers carry other settings types and are skipped here.
                Settings settings = ds.ProviderSettings as Settings;
                if (settings == null)
                    continue;

                // Reasons are collected so one message can name them all. For example, stale ids
                // plus changed automatic communication give the two reason strings joined by ", ",
                // formatted with the object name.
                List<string> updatesRequired = new List<string>();
                if (!settings.DownloadIds.UpToDate)
                    updatesRequired.Add(Strings.SourceAppRecompiled);
                if (!AutoCommunicationUpToDate(settings, mosDSO.ProjectHandle))
                    updatesRequired.Add(Strings.AutoCommSettingsChanged);

                if (updatesRequired.Count > 0)
                {
                    if (bFirst)
                    {
                        APEnvironment.MessageStorage.AddMessage(APEnvironment.CompilerMessageCategory, new Message(Strings.UpdatingDatasources, Severity.Text));
                        bFirst = false;
                    }

                    string sMessage = string.Format(Strings.DataSourceUpdateNotificationPattern, mosDSO.Name, string.Join(", ", updatesRequired));
                    APEnvironment.MessageStorage.AddMessage(APEnvironment.CompilerMessageCategory, new Message(sMessage, Severity.Information));

                    // A failed update becomes a warning, so the remaining data sources are still
                    // processed and the compile goes on.
                    try
                    {
                        UpdateDataSourceObject(mosDSO, UpdateDatasourceFlags.NothingSpecial);
                    }
                    catch (Exception ex)
                    {
                        string sMessageError = string.Format(Strings.ExceptionWhileUpdating, mosDSO.Name, ex.Message);
                        APEnvironment.MessageStorage.AddMessage(APEnvironment.CompilerMessageCategory, new Message(sMessageError, Severity.Warning));
                    }
                }
            }
        }

        /// <summary>
        /// Bit flags that can be combined. NothingSpecial (0) does a full update: download ids,
        /// communication settings and browse results. ResetGuidsOnly only resets the download ids.
        /// NoUpdateLanguageModel suppresses the language model update while the object is written
        /// back.
        /// </summary>
        [Flags]
        private enum UpdateDatasourceFlags
        {
            NothingSpecial = 0,
            ResetGuidsOnly = 1,
            NoUpdateLanguageModel = 2,
        }

        /// <summary>
        /// Opens the data source for modification, changes its settings according to the flags, and
        /// then writes it back in the finally block. An exception from opening is reported and
        /// rethrown; other exceptions propagate after the write-back.
        /// </summary>
        private void UpdateDataSourceObject(IMetaObjectStub mosDSO, UpdateDatasourceFlags updateFlags)
        {
            IMetaObject mo = null;
            try
            {
                try
                {
                    mo = APEnvironment.ObjectMgr.GetObjectToModify(mosDSO.ProjectHandle, mosDSO.ObjectGuid);
                }
                catch (Exception ex)
                {
                    // On this path mo is still null, so the finally block's DoSetObject does
                    // nothing.
                    APEnvironment.MessageService.Error(string.Format(Strings.DatasourceObjectCannotBeUpdated_Error, mosDSO.Name),
                        "DatasourceObjectCannotBeUpdated_Error",
                        ex);
                    throw ex;
                }
                IDataSourceObject ds = mo.Object as IDataSourceObject;
                Settings settings = ds.ProviderSettings as Settings;
                if (settings != null)
                {
                    // A set ResetGuidsOnly bit wins over everything else: nothing but the download
                    // ids is touched, and the browse below is skipped too.
                    if ((updateFlags & UpdateDatasourceFlags.ResetGuidsOnly) == UpdateDatasourceFlags.ResetGuidsOnly)
                    {
                        settings.DownloadIds.Reset();
                    }
                    else
                    {
                        settings.DownloadIds.Update();

                        // Update plc communication parameters only if the application is contained
                        // in the current project containing the data source:
                        if (settings.ApplicationFromCurrentProject)
                        {
                            // Only these two derivation types take their values from the
                            // application's device. Settings with any other derivation type keep
                            // their stored communication values.
                            if (settings._Communication.AddressDerivationType == PlcCommAddressDerivation.AddressFromThisDevice ||
                                settings._Communication.AddressDerivationType == PlcCommAddressDerivation.AutomaticCommunication)
                            {
                                // If the application no longer exists, the stored communication
                                // settings are left unchanged.
                                if (APEnvironment.ObjectMgr.ExistsObject(mo.ProjectHandle, settings.ApplicationGuid))
                                {
                                    IMetaObjectStub mosDevice = Utilities.GetOwningDevice(mo.ProjectHandle, settings.ApplicationGuid);

                                    if (settings._Communication.AddressDerivationType == PlcCommAddressDerivation.AddressFromThisDevice)
                                    {
                                        settings._Communication.Address = Utilities.GetDeviceCommAddress(mosDevice);
                                    }
                                    else
                                    {
                                        // Automatic communication copies all the scan fields
                                        // through ScanInfoUtil. These are the same fields
                                        // AutoCommunicationUpToDate compares, so a later compile
                                        // sees them as up to date.
                                        OurScanInfo scanInfo = Utilities.GetDeviceCommScanInfo(mosDevice);
                                        ScanInfoUtil info = new ScanInfoUtil(scanInfo);
                                        info.AssignTo(settings._Communication);
                                    }
                                }
                            }
                        }
                    }
                }

                // The browse runs only on a full update, because it rebuilds the stored browse
                // results.
                if ((updateFlags & UpdateDatasourceFlags.ResetGuidsOnly) == 0)
                {
                    // Update provider specific information provided by the DataSource's settings and
                    // store it within the object:
                    IDataModelInformation datamodelInfo = null;
                    IEnumerable<IAdditionalBrowseInfo> addBrowseInfoList = null;
                    Provider provider = new Provider();
                    bool retrieveSubRanges = false;
                    // Sub-ranges are requested whenever the previous browse result contains at
                    // least one enumeration type.
                    foreach (IDataType dt in ds.LastBrowseResult.DataTypes)
                    {
                        if (dt is IEnumerationType)
                        {
                            retrieveSubRanges = true;
                        }
                    }
                    datamodelInfo = provider.Browse(settings, null, mosDSO.ProjectHandle, mosDSO.ObjectGuid, retrieveSubRanges);

                    //we need to read all root variables because loading them triggers loading additional browse information
                    IEnumerable<IVariable> dummy = datamodelInfo.ToplevelVariables;
                    // Reading this before ToplevelVariables has been enumerated would miss the
                    // browse information that loading those variables produces.
                    addBrowseInfoList = provider.AdditionalBrowseInfo;
                    // When the browse had no compile context, the stored results are kept rather
                    // than replaced by that browse's output.
                    if ((datamodelInfo as ApplicationV3DataModelBuilder).Error != ApplicationV3DataModelBuilderError.NoCompileContext)
                    {
                        ds.LastBrowseResult = datamodelInfo;
                        ds.LastAdditionalBrowseInfoResult = addBrowseInfoList;
                    }
                }
            }
            finally
            {
                // This runs in finally, so an object already opened for modification is still
                // passed to SetObject when a later step throws.
                DoSetObject(mo, (updateFlags & UpdateDatasourceFlags.NoUpdateLanguageModel) == UpdateDatasourceFlags.NoUpdateLanguageModel);
            }
        }

        /// <summary>
        /// Writes the object back, doing nothing for a null object. Begin and End of the language
        /// model suppression are paired in try/finally, so the suppression ends even if SetObject
        /// throws.
        /// </summary>
        private void DoSetObject(IMetaObject mo, bool bNoUpdateLanguageModel)
        {
            if (mo != null)
            {
                try
                {
                    if (bNoUpdateLanguageModel)
                    {
                        APEnvironment.Engine.BeginSuppressUpdateLanguageModel();
                    }
                    APEnvironment.ObjectMgr.SetObject(mo, true, null);
                }
                finally
                {
                    if (bNoUpdateLanguageModel)
                    {
                        APEnvironment.Engine.EndSuppressUpdateLanguageModel();
                    }
                }
                if (bNoUpdateLanguageModel)
                {
                    // Update the languagemodel if it has been loaded before.
                    // This is only required if the IGU over SetObject did not do so already.
                    APEnvironment.LanguageModelMgr.RemoveLanguageModelOfObject(mo.ProjectHandle, mo.ObjectGuid);
                }
            }
        }

        /// <summary>
        /// Returns true, meaning no update is needed, for any derivation type other than automatic
        /// communication, for applications outside the current project, and for missing
        /// applications. Otherwise it compares the device's current scan info with the stored
        /// communication settings.
        /// </summary>
        private bool AutoCommunicationUpToDate(Settings settings, int projectHandle)
        {
            if (settings._Communication.AddressDerivationType != PlcCommAddressDerivation.AutomaticCommunication)
                return true;

            if (!settings.ApplicationFromCurrentProject)
                return true;

            if (!APEnvironment.ObjectMgr.ExistsObject(projectHandle, settings.ApplicationGuid))
                return true; // if the app is removed already we just return true for a better error message in Provider.Login()

            IMetaObjectStub mosDevice = Utilities.GetOwningDevice(projectHandle, settings.ApplicationGuid);
            OurScanInfo cmInfo = Utilities.GetDeviceCommScanInfo(mosDevice);
            ScanInfoUtil info = new ScanInfoUtil(cmInfo);
            return info.IsEquivalent(settings._Communication);
        }

        /// <summary>
        /// Searches every object of the given project for data sources whose settings point to
        /// gdApplication as an application from the current project. The out collection is always
        /// assigned, and it is empty when the method returns false.
        /// </summary>
        private bool IsDataSourceInterestedInApplication(int projectHandle, Guid gdApplication, out ICollection<IDataSourceObject> dsObjects)
        {
            List<IDataSourceObject> col = new List<IDataSourceObject>();
            foreach (Guid gdObject in APEnvironment.ObjectMgr.GetAllObjects(projectHandle))
            {
                IMetaObjectStub mo = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, gdObject);
                // The type is checked on the stub, so objects that are not data sources are never
                // loaded for reading.
                if (typeof(IDataSourceObject).IsAssignableFrom(mo.ObjectType))
                {
                    // Exclude self referencing datasources. This does not make sense and causes exceptions on deleting the sources application
                    if (Utilities.GetOwningApplication(mo.ProjectHandle, mo.ObjectGuid).ObjectGuid == gdApplication)
                        continue;

                    IDataSourceObject ds = (IDataSourceObject)APEnvironment.ObjectMgr.GetObjectToRead(mo.ProjectHandle, mo.ObjectGuid).Object;
                    Settings settings = ds.ProviderSettings as Settings;
                    if (settings != null && settings.ApplicationFromCurrentProject && settings.ApplicationGuid == gdApplication)
                        col.Add(ds);
                }
            }
            dsObjects = col;
            return col.Count > 0;
        }

        /// <summary>
        /// Converts a device's scan info into the six network scan fields of a CommunicationObject,
        /// either to write them (AssignTo) or to compare them (IsEquivalent). Both methods cover
        /// the same fields, so IsEquivalent is true right after AssignTo from the same scan info.
        /// </summary>
        internal class ScanInfoUtil
        {
            /// <summary>
            /// A null scanInfo keeps the defaults: only the ScanInterfaceTcpIp flag, empty strings,
            /// target type 0 and a null TCP address. A non-empty IP address and port is stored
            /// alone. Otherwise a device name scan is set up, with the target id, version and type
            /// added when valid. For example, a TargetType of "4096" yields 4096 plus
            /// ScanTargetTypeHex, while "0x1000" fails int.TryParse and adds neither.
            /// </summary>
            public ScanInfoUtil(OurScanInfo scanInfo)
            {
                if (scanInfo != null)
                {
                    if (string.IsNullOrEmpty(scanInfo.IPAddressAndPort))
                    {
                        _flags |= PlcCommNetworkScanSearchTypeFlags.ScanDeviceName;
                        _devName = scanInfo.DeviceName;
                        if (scanInfo.TargetId.Valid)
                        {
                            _flags |= PlcCommNetworkScanSearchTypeFlags.ScanTargetId;
                            _targetId = scanInfo.TargetId.Value;
                        }
                        if (scanInfo.TargetVersion.Valid)
                        {
                            _flags |= PlcCommNetworkScanSearchTypeFlags.ScanTargetVersion;
                            _targetVer = scanInfo.TargetVersion.Value;
                        }
                        if (scanInfo.TargetType.Valid)
                        {
                            int val;
                            if (int.TryParse(scanInfo.TargetType.Value, out val))
                            {
                                _targetType = val;
                                _flags |= PlcCommNetworkScanSearchTypeFlags.ScanTargetTypeHex;
                            }
                        }
                    }
                    else
                    {
                        _tcpAddr = scanInfo.IPAddressAndPort;
                    }
                }
            }

            internal void AssignTo(CommunicationObject communication)
            {
                communication.NetworkScanFlags = _flags;
                communication.NetworkScanNodeName = _devName;
                communication.NetworkScanTargetId = _targetId;
                communication.NetworkScanTargetType = _targetType;
                communication.NetworkScanTargetVersion = _targetVer;
                communication.TCPConnectionIPAddressAndPort = _tcpAddr;
            }

            /// <summary>
            /// Every field must match exactly, flags included, and strings are compared by value.
            /// Any single difference makes the stored settings count as changed.
            /// </summary>
            internal bool IsEquivalent(CommunicationObject communication)
            {
                return communication.NetworkScanFlags == _flags &&
                    communication.NetworkScanNodeName == _devName &&
                    communication.NetworkScanTargetId == _targetId &&
                    communication.NetworkScanTargetType == _targetType &&
                    communication.NetworkScanTargetVersion == _targetVer &&
                    communication.TCPConnectionIPAddressAndPort == _tcpAddr;
            }

            /// <summary>
            /// These defaults are what AssignTo writes and IsEquivalent compares when the scan info
            /// is null or lacks a field.
            /// </summary>
            private string _devName = string.Empty;
            private string _targetId = string.Empty;
            private string _targetVer = string.Empty;
            private int _targetType;
            /// <summary>
            /// Stays null unless the scan info has an address, so it is equivalent only to a null
            /// TCPConnectionIPAddressAndPort, not to an empty string.
            /// </summary>
            private string _tcpAddr;
            private PlcCommNetworkScanSearchTypeFlags _flags = PlcCommNetworkScanSearchTypeFlags.ScanInterfaceTcpIp;
        }

        /// <summary>
        /// Walks the object tree depth-first, adding a node before its children. A data source
        /// nested under another data source is collected as well.
        /// </summary>
        private void CollectDatasources(IMetaObjectStub mosParent, List<IMetaObjectStub> lstDataSources)
        {
            if (typeof(IDataSourceObject).IsAssignableFrom(mosParent.ObjectType))
                lstDataSources.Add(mosParent);
            foreach (Guid gdChild in mosParent.SubObjectGuids)
            {
                IMetaObjectStub mosChild = APEnvironment.ObjectMgr.GetMetaObjectStub(mosParent.ProjectHandle, gdChild);
                CollectDatasources(mosChild, lstDataSources);
            }
        }

        /// <summary>
        /// Reacts only to removed application objects, and uses the overload that searches the
        /// primary project. Data sources that are not language model providers are skipped.
        /// </summary>
        private void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
        {
            ICollection<IDataSourceObject> col;
            if (e.MetaObject.Object is ApplicationObject.IApplicationObject && IsDataSourceInterestedInApplication(e.MetaObject.ObjectGuid, out col))
            {
                // Since the application is removed we have to remove dependend ILanguageModels or else we get stale ProjectEntrys in the lookup tables of the defaultParser:
                foreach (IDataSourceObject ds in col)
                {
                    if (ds is ILanguageModelProvider)
                        APEnvironment.LanguageModelMgr.PutLanguageModel(ds as ILanguageModelProvider, true);
                }
            }
        }

        /// <summary>
        /// Matches the project-handle overload, but always searches the primary project and checks
        /// the settings type before casting.
        /// </summary>
        private bool IsDataSourceInterestedInApplication(Guid gdApplication, out ICollection<IDataSourceObject> dsObjects)
        {
            List<IDataSourceObject> col = new List<IDataSourceObject>();
            foreach (Guid gdObject in APEnvironment.ObjectMgr.GetAllObjects(APEnvironment.Engine.Projects.PrimaryProject.Handle))
            {
                IMetaObjectStub mo = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, gdObject);
                if (typeof(IDataSourceObject).IsAssignableFrom(mo.ObjectType))
                {
                    // Exclude self referencing datasources. This does not make sense and causes exceptions on deleting the sources application
                    if (Utilities.GetOwningApplication(mo.ProjectHandle, mo.ObjectGuid).ObjectGuid == gdApplication)
                        continue;

                    IDataSourceObject ds = APEnvironment.ObjectMgr.GetObjectToRead(mo.ProjectHandle, mo.ObjectGuid).Object as IDataSourceObject;
                    if (ds.ProviderSettings is Settings)
                    {
                        Settings settings = ds.ProviderSettings as Settings;
                        if (settings.ApplicationFromCurrentProject && settings.ApplicationGuid == gdApplication)
                            col.Add(ds);
                    }
                }
            }
            dsObjects = col;
            return col.Count > 0;
        }
    }
}
