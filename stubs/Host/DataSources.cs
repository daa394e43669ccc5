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

    [Serializable]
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

    // An entry of an additional browse info set (browse info, text list, image pool or task), named by the host program.
    public class BrowseInfoItem : IAdditionalBrowseInfo, IAlarmConfigTextListInfo, IImagePoolInfo, ITaskDescription
    {
        public string Name { get; set; }
        public override string ToString() => Name;
    }

    public class AlarmConfigInfo : IAlarmConfigInfo2
    {
        public string Name { get; set; }
        public IAlarmStateTransitionInfo StateTransitionInfo { get; set; }
        public override string ToString() => Name;
    }

    // Gives the additional browse info set the host program put in for an application, else an empty one.
    public class AdditionalBrowseInfoProvider : IELREVIAApplicationAdditionalBrowseInfoProvider
    {
        static readonly Dictionary<Guid, IAdditionalBrowseInfoSet> s_sets = new Dictionary<Guid, IAdditionalBrowseInfoSet>();
        public static void SetBrowseInfo(Guid applicationGuid, IAdditionalBrowseInfoSet set) { lock (s_sets) s_sets[applicationGuid] = set; }
        public int ProjectHandle { get; private set; } = -1;
        public Guid ApplicationGuid { get; private set; }
        public void Initialize(int projectHandle, Guid applicationGuid) { ProjectHandle = projectHandle; ApplicationGuid = applicationGuid; }
        public IAdditionalBrowseInfoSet DeriveAdditionalBrowseInfo() { lock (s_sets) return s_sets.TryGetValue(ApplicationGuid, out var s) ? s : new AdditionalBrowseInfoSet(); }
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
}
