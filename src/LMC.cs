/*
 * Fixed IEC names of a driver library: its namespace, its types, a program and the components of
 * its structures. Constants are grouped by the type or substructure they belong to, with the more
 * deeply nested names prefixed by the names of their enclosing groups.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    /// <summary>
    /// contains the predefined IEC names of the driver library
    /// </summary>
    static class LMC 
    {
        /// <summary>
        /// Namespace name of the driver library, followed by the names of its driver type.
        /// </summary>
        internal const string DriverLibNamespace = "DatasourceAppV3";
        internal const string DriverType = "Driver";

        /// <summary>
        /// Name of the connection setup type, which DriverCfg also holds through its
        /// pConnectionSetup component.
        /// </summary>
        internal const string DriverConnectionSetupType = "ConnectionSetup";

        /// <summary>
        /// The __providerSymbols program and its two components, a root array and a root count.
        /// </summary>
        internal const string ProviderSymbolsPrg = "__providerSymbols";
        internal const string ProviderSymbolsRootArrComponent = "symbolsRootArr";
        internal const string ProviderSymbolsRootNrComponent = "symbolsRootCount";

        /// <summary>
        /// The DriverCfg type followed by its direct components: symbols, communication, device
        /// info, data source index and connection setup.
        /// </summary>
        internal const string DriverCfgType = "DriverCfg";
        internal const string DriverCfgSymbolsComponent = "symbols";
        internal const string DriverCfgCommComponent = "communication";
        internal const string DriverCfgDeviceInfoComponent = "devInfo";
        internal const string DriverCfgDatasourceIndexComponent = "dataSourceIndex";
        internal const string DriverCfgConnectionSetupComponent = "pConnectionSetup";

        /// <summary>
        /// Subcomponents of the symbols component, a root node pointer paired with a root node
        /// count.
        /// </summary>
        internal const string DriverCfgSymbolsPtrSubComponent = "pRootNodes";
        internal const string DriverCfgSymbolsNrSubComponent = "iRootNodeCount";

        /// <summary>
        /// Subcomponents of the device info component, one for 64-bit and one for 16-bit pointers.
        /// </summary>
        internal const string DriverCfgDeviceInfo64BitPtrSubComponent = "x64BitPointers";
        internal const string DriverCfgDeviceInfo16BitPtrSubComponent = "x16BitPointers";

        /// <summary>
        /// Subcomponents of the communication component: dynamic address resolution and the network
        /// scan info structure.
        /// </summary>
        internal const string DriverCfgCommUseDynamicAddrSubComponent = "bUseDynamicAddressResolution";
        internal const string DriverCfgCommNetworkScanSubComponent = "scanInfo";

        /// <summary>
        /// Further communication subcomponents, for application identification and buffer size.
        /// </summary>
        internal const String DriverCfgCommAppIdentSubComponent = "appIdentification";
        internal const String DriverCfgCommCommBuffersizeSubComponent = "udiCommBufferSize";

        internal const String DriverCfgCommPlcAddrSubComponent = "stPlcAddr";

        /// <summary>
        /// Components of the network scan info structure: device id, type, version, node name,
        /// parent relations and search flags.
        /// </summary>
        internal const String DriverCfgCommNetworkScanDeviceIdComponent = "udiSearchedDeviceId";
        internal const String DriverCfgCommNetworkScanDeviceTypeComponent = "udiSearchedDeviceType";
        internal const String DriverCfgCommNetworkScanDeviceVersionComponent = "udiSearchedDeviceVersion";
        internal const String DriverCfgCommNetworkScanNodeNameComponent = "wsDeviceNodeName";
        internal const String DriverCfgCommNetworkScanParentRelationsComponent = "stParentRelations";
        internal const String DriverCfgCommNetworkScanSearchFlagsComponent = "udiSearchFlags";

        /// <summary>
        /// Struct <c>AppIdentification</c>
        /// </summary> 
        internal const String DriverCfgCommAppIdentAppNameSubComponent = "stAppName";
        /// <summary>
        /// Code and data GUID components of the application identification structure, listed
        /// alongside its application name.
        /// </summary>
        internal const String DriverCfgCommAppIdentCodeGuidSubComponent = "gdCode";
        internal const String DriverCfgCommAppIdentDataGuidSubComponent = "gdData";

        /// <summary>
        /// The credential info component, a flag for runtime credentials, and the user and password
        /// fields nested under credentials.
        /// </summary>
        internal const string DriverCfgCredentialsComponent = "credentialInfo";
        internal const string DriverCfgCredentialsAtRuntimeSubComponent = "xCredentialsAtRuntime";
        internal const string DriverCfgCredentialsSubComponent = "credentials";
        internal const string DriverCfgCredentialsUserSubComponent = "stUser";
        internal const string DriverCfgCredentialsPasswordSubComponent = "stPassword";
    }

}
