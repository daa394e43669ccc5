// Stand-in for the host IDE: data source objects and the data source provider interfaces, with plain implementations.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Compiler;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.TargetSettings;

namespace PELTELOR.ElreVia.DataSourcesObject
{
    public interface IDataSourcesObject { }

    public interface IDataSourceObject
    {
        IMetaObject MetaObject { get; }
        int Index { get; }
        IProviderSettings ProviderSettings { get; }
        IDataModelInformation LastBrowseResult { get; set; }
        IEnumerable<IAdditionalBrowseInfo> LastAdditionalBrowseInfoResult { set; }
    }

    public class DataSourcesFolder : HostObject, IDataSourcesObject { }

    public class DataSource : HostObject, IDataSourceObject, ILanguageModelProvider
    {
        public int Index { get; set; }
        public IProviderSettings ProviderSettings { get; set; }
        public IDataModelInformation LastBrowseResult { get; set; } = new DataModelInformation();
        public IEnumerable<IAdditionalBrowseInfo> LastAdditionalBrowseInfoResult { get; set; }
    }
}

namespace PELTELOR.ElreVia.DataSourcesObject.Provider
{
    public enum ProviderValidationType { Normal = 0, NormalInit = Normal, AddressProposal = 1, MouseActionPrompt = 2, SecondUpdateBeforeSynchronization = 3 }
    public enum EFeatures { Archiving, Initialization, Browser }
    [Flags]
    public enum DataModelInformationFlags { LowLevelVars = 1 }
    public enum BrowseAccess { All = 3 }
    public enum CredentialsUserPasswordProvision { None = 0, Fixed = 1, Asked = 2 }

    public interface IProviderFactory
    {
        Icon SmallIcon { get; }
        Icon LargeIcon { get; }
        string Name { get; }
        IProvider Create();
        bool IsSupported(int projectHandle, Guid applicationGuid);
        bool AcceptsProviderSettings(IProviderSettings settings);
        IEnumerable<string> AssociatedLibraryNamespaces { get; }
        int Ordinal { get; }
    }

    public interface IProvider
    {
        IProviderSettingsControl CreateSettingsControl();
        IProviderSettings CreateSettings();
        IProviderCodegeneration CreateCodegeneration();
        IDataModelInformation Browse(IProviderSettings settings, IProviderCredentialsProvider credentialsProvider, int projectHandle, Guid objectGuidContext);
        IEnumerable<IAdditionalBrowseInfo> AdditionalBrowseInfo { get; }
        IEnumerable<IAlarmConfigTextListInfo> TextListsInfo { get; }
        IEnumerable<IImagePoolInfo> ReferencedImages { get; }
        IEnumerable<ILibraryInfo> NecessaryLibraryInfos { get; }
        IEnumerable<ITaskDescription> Tasks { get; }
    }

    public interface IProvider2 : IProvider
    {
        IDataModelInformation Browse(IProviderSettings settings, IProviderCredentialsProvider credentialsProvider, int projectHandle, Guid objectGuidContext, bool containsEnumType);
    }

    public interface IProviderWithDynamicName
    {
        string GetDynamicName(IProviderSettings settings);
    }

    public interface IProviderValidateSettings
    {
        bool Validate(IProviderSettings settings, int projectHandle, Guid objectGuidContext, ProviderValidationType validationType, out IEnumerable<IProviderSettingError> errors);
    }

    public interface IOnlineConnectionErrorInfoProvider
    {
        bool GetErrorInformation(uint errorCode, out string moreAccurateErrorInformation);
        int GetStatusCode();
    }

    public interface IProviderCredentialsProvider { }

    public interface IProviderSettings
    {
        bool SupportsFeature(EFeatures feature);
    }

    public interface IProviderSettingsWithCommunication : IProviderSettings
    {
        IDataSourceCommunication Communication { get; }
    }

    public interface IAddressInfoProviderSettings : IProviderSettings
    {
        void AddAddressInfo(string variable, IAddressInfo addressInfo);
        IAddressInfo GetAddressInfo(string variable);
        int AddressInfoCount { get; }
    }

    public interface IProviderSettingsControl
    {
        void Initialize(IProviderSettingsControlHost host);
        void Reload();
        Control Control { get; }
        void UpdateProviders();
    }

    public interface IProviderSettingsControlHost
    {
        IProviderSettings GetSettingsToRead();
        IProviderSettings GetSettingsToModify();
        void PerformUndoAction(IUndoableAction action);
        void BeginCompoundAction(string description);
        void EndCompoundAction();
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
    }

    public interface IProviderSettingError
    {
        string Message { get; }
        ISourcePosition SourcePosition { get; }
        Control PositionControl { get; }
    }

    public interface IProviderCodegeneration
    {
        void Initialize(IProviderSettings settings, IDataSourceObject containingDatasource, ILanguageModelBuilder6 lmb);
        IExpression GetSettingsTypeName();
        IExpression GetDriverTypeName();
        IStructureInitialization CreateSettingsInstanceInitialization();
        IEnumerable<IProviderVariableDeclartion> Variables { get; }
        void GenerateAdditionalLanguageModel(ILanguageModel lm);
    }

    public interface IProviderCodegeneration2 : IProviderCodegeneration { }

    public interface IProviderCodegenerationAdditionalInitializeDecl
    {
        IEnumerable<IStatement> CreateAdditionalPragmaStatements();
    }

    public interface IProviderCodegenerationOnlineChangeAfterConcurrent
    {
        IEnumerable<IStatement> CreateAfterConcurrentStatements(IExpression settingsInstance);
    }

    public interface IProviderVariableDeclartion
    {
        IVariableExpression VariableName { get; }
        string Type { get; }
        IExpression InitialValue { get; }
    }

    public interface IVariablesAndDataTypes
    {
        IEnumerable<IVariable> ToplevelVariables { get; }
        IEnumerable<IDataType> DataTypes { get; }
    }

    public interface IDataModelInformation : IVariablesAndDataTypes
    {
        IEnumerable<IDataModelMessage> Messages { get; }
        DataModelInformationFlags Flags { get; }
        void FillObject(IDataSourceObject dataSource);
    }

    public interface IDataModelMessage
    {
        string Text { get; }
        Severity Severity { get; }
    }

    public interface ITopLevelVariableWithNestedInfo { }

    public interface IVariable : ITopLevelVariableWithNestedInfo
    {
        string Name { get; }
        IDataType Type { get; }
        BrowseAccess MaximalAccess { get; }
        bool ImplicitlyAdded { get; }
    }

    public interface IDataType
    {
        string Name { get; }
        int Size { get; }
    }

    public interface IStructuredType2 : IDataType
    {
        IEnumerable<IVariable> Members { get; }
        int MemberCount { get; }
        string BaseTypeName { get; }
        IDataType BaseType { get; }
    }

    public interface IArrayType : IDataType
    {
        IDataType Base { get; }
        IArrayDimension[] Dimensions { get; }
        IEnumerable<IVariable> Members { get; }
        int MemberCount { get; }
    }

    public interface IArrayDimension
    {
        int UpperBound { get; }
        int LowerBound { get; }
        int CurrentPos { get; set; }
        int Elements { get; }
    }

    public interface IEnumerationType : IDataType
    {
        string BaseTypeName { get; }
        IEnumerable<IEnumerationValue> Enumerations { get; }
        int ValueCount { get; }
        IDataType BaseType { get; }
    }

    public interface IEnumerationValue
    {
        string Name { get; }
        long Value { get; }
    }

    public interface IAdditionalBrowseInfo { }
    public interface IAlarmConfigTextListInfo { }
    public interface IImagePoolInfo { }
    public interface ITaskDescription { }
    public interface IAlarmConfigInfo { }

    public interface IAlarmConfigInfo2 : IAlarmConfigInfo
    {
        IAlarmStateTransitionInfo StateTransitionInfo { set; }
    }

    public interface IAlarmStateTransitionInfo
    {
        string ExprActive { get; }
        string ExprHistoric { get; }
    }

    public interface IAdditionalBrowseInfoSet
    {
        IEnumerable<IAdditionalBrowseInfo> AdditionalBrowseInfos { get; }
        IEnumerable<IAlarmConfigTextListInfo> AlarmConfigTextListInfos { get; }
        IEnumerable<IImagePoolInfo> ImagePoolInfos { get; }
        IEnumerable<ITaskDescription> TaskDescriptions { get; }
        IEnumerable<IAlarmConfigInfo> AlarmConfigInfos { get; }
    }

    public interface IELREVIAApplicationAdditionalBrowseInfoProvider
    {
        void Initialize(int projectHandle, Guid applicationGuid);
        IAdditionalBrowseInfoSet DeriveAdditionalBrowseInfo();
    }

    public interface ILibraryInfo
    {
        string LibraryName { get; }
        bool InsertAsSystemLibrary { get; }
    }

    public interface IPlaceholderLibraryInfo : ILibraryInfo
    {
        string DefaultResolution { get; }
        string PlaceholderName { get; }
        Guid ResolverGuid { get; }
    }

    public interface IDataSourceCommunication { }

    public interface IPlcDataSourceCommunication : IDataSourceCommunication
    {
        string Address { get; }
        int CommunicationBufferSize { get; }
    }

    public interface IPlcDataSourceCommunication2 : IPlcDataSourceCommunication
    {
        PlcCommAddressDerivation AddressDerivationType { get; }
        PlcCommNetworkScanSearchTypeFlags NetworkScanFlags { get; }
        string NetworkScanNodeName { get; }
        int NetworkScanTargetType { get; }
        string NetworkScanTargetId { get; }
        string NetworkScanTargetVersion { get; }
        string NetworkScanChildOf { get; }
        string TCPConnectionIPAddressAndPort { get; }
    }

    public interface IPlcDataSourceCommunication3 : IPlcDataSourceCommunication2
    {
        string DynSettingVarName { get; }
    }

    public interface IProviderCredentials { }

    public interface IProviderCredentialsUserPassword : IProviderCredentials
    {
        CredentialsUserPasswordProvision CredentialsProvision { get; set; }
        string Username { get; set; }
        string Password { get; set; }
    }

    public interface IProviderCredentialsControl
    {
        void Initialize(IProviderCredentialsControlHost host);
        void Reload();
        Control Control { get; }
    }

    public interface IProviderCredentialsControlHost
    {
        void PerformUndoAction(IUndoableAction action);
        void BeginCompoundAction(string description);
        void EndCompoundAction();
        IProviderCredentials GetSettingsToRead();
        IProviderCredentials GetSettingsToModify();
    }

    public class DataModelInformation : IDataModelInformation
    {
        public IEnumerable<IVariable> ToplevelVariables { get; set; } = new IVariable[0];
        public IEnumerable<IDataType> DataTypes { get; set; } = new IDataType[0];
        public IEnumerable<IDataModelMessage> Messages { get; set; } = new IDataModelMessage[0];
        public DataModelInformationFlags Flags { get; set; }
        public void FillObject(IDataSourceObject dataSource) { }
    }

    public class AdditionalBrowseInfoSet : IAdditionalBrowseInfoSet
    {
        public IEnumerable<IAdditionalBrowseInfo> AdditionalBrowseInfos { get; set; } = new IAdditionalBrowseInfo[0];
        public IEnumerable<IAlarmConfigTextListInfo> AlarmConfigTextListInfos { get; set; } = new IAlarmConfigTextListInfo[0];
        public IEnumerable<IImagePoolInfo> ImagePoolInfos { get; set; } = new IImagePoolInfo[0];
        public IEnumerable<ITaskDescription> TaskDescriptions { get; set; } = new ITaskDescription[0];
        public IEnumerable<IAlarmConfigInfo> AlarmConfigInfos { get; set; } = new IAlarmConfigInfo[0];
    }

    [TypeGuid("{5E0B8C43-2F5D-4B1E-9A57-3C0D4E6F7A81}")]
    [StorageVersion("3.5.10.0")]
    public class ProviderCredentialsUserPassword : GenericObject2, IProviderCredentialsUserPassword
    {
        [DefaultSerialization("Provision"), StorageVersion("3.5.10.0"), DefaultDuplication(DuplicationMethod.Deep)]
        public CredentialsUserPasswordProvision CredentialsProvision { get; set; }
        [DefaultSerialization("Username"), StorageVersion("3.5.10.0"), DefaultDuplication(DuplicationMethod.Deep)]
        public string Username { get; set; } = string.Empty;
        [DefaultSerialization("Password"), StorageVersion("3.5.10.0"), DefaultDuplication(DuplicationMethod.Deep)]
        public string Password { get; set; } = string.Empty;
    }

    // Provision combo, user and password boxes; every edit goes to the host as an undo action.
    public class CredentialsUserPasswordControl : UserControl, IProviderCredentialsControl
    {
        readonly ComboBox _provision = new ComboBox { Name = "_provision", DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        readonly TextBox _user = new TextBox { Name = "_user", Dock = DockStyle.Top };
        readonly TextBox _password = new TextBox { Name = "_password", Dock = DockStyle.Top, UseSystemPasswordChar = true };
        IProviderCredentialsControlHost _host;
        bool _loading;

        public CredentialsUserPasswordControl()
        {
            _provision.Items.AddRange(Enum.GetNames(typeof(CredentialsUserPasswordProvision)));
            Controls.AddRange(new Control[] { _password, _user, _provision });
            Height = _provision.Height + _user.Height + _password.Height;
            _provision.SelectedIndexChanged += (s, e) => Edit(c => c.CredentialsProvision, (c, v) => c.CredentialsProvision = v, (CredentialsUserPasswordProvision)Math.Max(0, _provision.SelectedIndex));
            _user.TextChanged += (s, e) => Edit(c => c.Username, (c, v) => c.Username = v, _user.Text);
            _password.TextChanged += (s, e) => Edit(c => c.Password, (c, v) => c.Password = v, _password.Text);
        }

        public Control Control => this;

        public void Initialize(IProviderCredentialsControlHost host) { _host = host; Reload(); }

        public void Reload()
        {
            var c = _host?.GetSettingsToRead() as IProviderCredentialsUserPassword;
            _loading = true;
            try
            {
                _provision.SelectedIndex = c == null ? -1 : (int)c.CredentialsProvision;
                if (_user.Text != (c?.Username ?? "")) _user.Text = c?.Username ?? "";
                if (_password.Text != (c?.Password ?? "")) _password.Text = c?.Password ?? "";
                _user.Enabled = _password.Enabled = c != null && c.CredentialsProvision == CredentialsUserPasswordProvision.Fixed;
            }
            finally { _loading = false; }
        }

        void Edit<T>(Func<IProviderCredentialsUserPassword, T> get, Action<IProviderCredentialsUserPassword, T> set, T value)
        {
            if (_loading || _host == null)
                return;
            var c = _host.GetSettingsToModify() as IProviderCredentialsUserPassword;
            if (c == null) { Reload(); return; }
            T old = get(c);
            if (Equals(old, value))
                return;
            _host.BeginCompoundAction("");
            try { _host.PerformUndoAction(new CredentialsAction<T>(this, set, value, old)); }
            finally { _host.EndCompoundAction(); }
        }

        class CredentialsAction<T> : IUndoableAction
        {
            readonly CredentialsUserPasswordControl _control;
            readonly Action<IProviderCredentialsUserPassword, T> _set;
            readonly T _new, _old;
            public CredentialsAction(CredentialsUserPasswordControl control, Action<IProviderCredentialsUserPassword, T> set, T newValue, T oldValue) { _control = control; _set = set; _new = newValue; _old = oldValue; }
            public string Description => string.Empty;
            public object Undo() { Assign(_old); return null; }
            public object Redo() { Assign(_new); return null; }
            public bool Merge(IUndoableAction action) => false;
            void Assign(T value)
            {
                if (_control._host?.GetSettingsToModify() is IProviderCredentialsUserPassword c)
                    _set(c, value);
                _control.Reload();
            }
        }
    }
}
