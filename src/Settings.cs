/*
 * Stores a data source provider's settings. These cover which application to read (from the
 * current project, or by path from another project, plus its GUID), the communication object,
 * provider GUIDs, and a table of address infos keyed by upper-cased variable name. DownloadIds
 * records the code and data download ids last taken for that application and compares them with
 * the ids the language model manager currently reports. It reads the application flag and GUID
 * through a back reference to its owning Settings, which Settings sets again after construction,
 * cloning and deserialization.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourcesObject;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    [TypeGuid("{B1D4F2BF-B626-4572-B5A0-14E174B1FD90}")]
    [StorageVersion("3.5.10.0")]
    public class Settings : GenericObject2, IAddressInfoProviderSettings, IProviderSettingsWithCommunication
    {
        [StorageVersion("3.5.10.0")]
        [StorageIgnorable]
        [DefaultSerialization("PointerSize")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private int _pointerSize;

        /// <summary>
        /// Defaults to true, so a new Settings reads from the current project and UpToDate compares
        /// download ids.
        /// </summary>
        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("ApplicationFromCurrentProject")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private bool _bApplicationFromCurrentProject = true;


        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("ApplicationPath")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private string _stApplicationPath = string.Empty;

        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("ApplicationGuid")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private Guid _appGuid = Guid.Empty;

        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("OtherProjectPath")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private string _stOtherProjectPath = string.Empty;




        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("LMGuids")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private ProviderGuids _lmGuids = new ProviderGuids();

        /// <summary>
        /// AddAddressInfo and GetAddressInfo both upper-case the variable name, so lookups through
        /// them ignore case.
        /// </summary>
        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("AddressInfos")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private Dictionary<String, IAddressInfo> _addressInfos = new Dictionary<String, IAddressInfo>();

        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("Communication")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private CommunicationObject _communication = new CommunicationObject();

        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("DownloadIds")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageIgnorable]
        DownloadIds _downloadIds = new DownloadIds();

        public Settings()
        {
            // DownloadIds reads ApplicationFromCurrentProject and ApplicationGuid through its
            // owner; without this call, UpToDate and Update would dereference a null owner.
            _downloadIds.SetOwner(this);
        }

        /// <summary>
        /// Archiving, Initialization and Browser report true; every other feature keeps the initial
        /// false.
        /// </summary>
        public bool SupportsFeature(EFeatures eFeature)
        {
            bool retVal = false;
            switch (eFeature)
            {
                case EFeatures.Archiving:
                case EFeatures.Initialization:
                    retVal = true;
                    break;
                case EFeatures.Browser:
                    retVal = true;
                    break;
            }
            return retVal;
        }

        public override void AfterClone()
        {
            // The owner is set after the base hook runs, so the download ids point at this clone
            // rather than at the Settings they came from.
            base.AfterClone();
            _downloadIds.SetOwner(this);
        }

        public override void AfterDeserialize()
        {
            // The owner field carries no serialization attribute, so after loading it must be set
            // again before UpToDate or Update is read.
            base.AfterDeserialize();
            _downloadIds.SetOwner(this);
        }

        public IDataSourceCommunication Communication
        {
            get
            {
                return _communication;
            }
        }

        /// <summary>
        /// Returns the same object as Communication, typed as the concrete class for internal
        /// callers.
        /// </summary>
        internal CommunicationObject _Communication
        {
            get
            {
                return _communication;
            }
        }

        public bool ApplicationFromCurrentProject
        {
            get
            {
                return _bApplicationFromCurrentProject;
            }
            set
            {
                _bApplicationFromCurrentProject = value;
            }
        }

        public string ApplicationPath
        {
            get
            {
                return _stApplicationPath;
            }
            set
            {
                _stApplicationPath = value;
            }
        }

        public Guid ApplicationGuid
        {
            get
            {
                return _appGuid;
            }
            set
            {
                _appGuid = value;
            }
        }
        public string OtherProjectPath
        {
            get
            {
                return _stOtherProjectPath;
            }
            set
            {
                _stOtherProjectPath = value;
            }
        }

        internal ProviderGuids Guids
        {
            get
            {
                return _lmGuids;
            }
        }

        /// <summary>
        /// Empties the table; GetAddressInfo then returns null for every name until entries are
        /// added again.
        /// </summary>
        internal void ClearAddressInfos()
        {
            _addressInfos.Clear();
        }

        internal DownloadIds DownloadIds
        {
            get
            {
                return _downloadIds;
            }
        }

        internal int PointerSize
        {
            get
            {
                return _pointerSize;
            }
            set
            {
                _pointerSize = value;
            }
        }
        /// <summary>
        /// The first entry wins: "Motor.Speed" added after "MOTOR.SPEED" is ignored rather than
        /// replacing it. A null name throws NullReferenceException from ToUpper.
        /// </summary>
        public void AddAddressInfo(string stVariable, IAddressInfo addressInfo)
        {
            if (!_addressInfos.ContainsKey(stVariable.ToUpper()))
            {
                _addressInfos.Add(stVariable.ToUpper(), addressInfo);
            }
        }

        /// <summary>
        /// Returns null when no entry exists under the upper-cased name; a null name throws from
        /// ToUpper.
        /// </summary>
        public IAddressInfo GetAddressInfo(string stVariable)
        {
            IAddressInfo ai;
            if (_addressInfos.TryGetValue(stVariable.ToUpper(), out ai))
            {
                return ai;
            }
            return null;
        }

        public int AddressInfoCount
        {
            get
            {
                return _addressInfos.Count;
            }
        }

        /// <summary>
        /// Replaces the target's table with this one's entries; the values are the same objects,
        /// not copies.
        /// </summary>
        internal void FillAddressInfos(DataSourcesProviderApplicationV3.Settings settings)
        {
            // Snapshots the source first so the call also works when settings is this instance;
            // otherwise the Clear below would empty the source before anything was copied.
            Dictionary<string, IAddressInfo> copyDictionary = new Dictionary<string, IAddressInfo>();
            foreach (String key in this._addressInfos.Keys)
            {
                copyDictionary.Add(key, this._addressInfos[key]);
            }

            settings._addressInfos.Clear();
            foreach (string key in copyDictionary.Keys)
            {
                settings._addressInfos.Add(key, copyDictionary[key]);
            }
        }
    }

    [TypeGuid("{8EA1BB7D-1EF5-4E4A-B71F-0CE4BE01586E}")]
    [StorageVersion("3.5.10.0")]
    public class DownloadIds : GenericObject2
    {
        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("CodeGuid")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        Guid _codeGuid;

        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("DataGuid")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        Guid _dataGuid;

        /// <summary>
        /// Has no storage attributes; Settings supplies it through SetOwner after construction,
        /// cloning and loading.
        /// </summary>
        Settings _owner;
        internal void SetOwner(Settings owner)
        {
            _owner = owner;
        }
        internal Guid CodeGuid
        {
            get
            {
                return _codeGuid;
            }
        }
        internal Guid DataGuid
        {
            get
            {
                return _dataGuid;
            }
        }

        internal bool UpToDate
        {
            get
            {
                // An application from another project is not compared, so it always counts as
                // current.
                if (!_owner.ApplicationFromCurrentProject)
                {
                    return true;
                }
                Guid codeGuid, dataGuid;
                // Up to date only when both stored ids equal the ids now reported for the owner's
                // application GUID.
                APEnvironment.LanguageModelMgr.GetDownloadIds(_owner.ApplicationGuid, out codeGuid, out dataGuid);
                return _codeGuid == codeGuid && _dataGuid == dataGuid;
            }
        }
        
        /// <summary>
        /// After a reset, UpToDate is false for a current-project application unless the manager
        /// also reports empty ids.
        /// </summary>
        internal void Reset()
        {
            _codeGuid = _dataGuid = Guid.Empty;
        }
        internal void Set(Guid codeGuid, Guid dataGuid)
        {
            _codeGuid = codeGuid;
            _dataGuid = dataGuid;
        }

        /// <summary>
        /// Takes the reported ids only when both are non-empty; otherwise the stored pair stays as
        /// it was, so an empty report does not wipe known ids.
        /// </summary>
        internal void Update()
        {
            Guid codeGuid, dataGuid;
            APEnvironment.LanguageModelMgr.GetDownloadIds(_owner.ApplicationGuid, out codeGuid, out dataGuid);
            if (codeGuid != Guid.Empty && dataGuid != Guid.Empty)
            {
                _codeGuid = codeGuid;
                _dataGuid = dataGuid;
            }
        }
    }
}
