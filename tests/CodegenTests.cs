using System;
using System.Linq;
using Example;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.TargetSettings;
using Xunit;
using static Example.ExampleProject;

namespace Tests
{
    public class CodegenTests
    {
        /// <summary>
        /// Symbols part that leads every expected settings initializer; the same two assignments
        /// are expected again as the after-concurrent statements.
        /// </summary>
        const string Symbols = "symbols := (pRootNodes := ADR(__providerSymbols.symbolsRootArr), iRootNodeCount := __providerSymbols.symbolsRootCount)";
        /// <summary>
        /// Created on first use and shared by the theories through Generate; Start must run before
        /// Create, so both happen inside the factory.
        /// </summary>
        static readonly Lazy<ExampleProject> s_example = new Lazy<ExampleProject>(() => { Start(); return Create(); });

        [Fact]
        public void GeneratesTheDriverConfigurationOfTheDataSource()
        {
            Start();
            var example = Create();
            // Fixed ids make the GUID members predictable: data1 is the first group as a number,
            // 0x01020304 = 16909060, and the all-f id shows that the fields print unsigned, data1
            // 4294967295 rather than -1.
            example.App1Context.CodeId = new Guid("01020304-0506-0708-090a-0b0c0d0e0f10");
            example.App1Context.DataId = new Guid("ffffffff-fffe-fffd-fcfb-fafff8f7f6f5");
            // Appears in the initializer as dataSourceIndex := 3.
            example.DataSource.Index = 3;
            ((CommunicationObject)example.Settings.Communication).TargetAddress = "0301.1001";
            var provider = (Provider)Browse.FindFactory().Create();
            // Count enumerates the browse's top-level variables so the browse runs through; the
            // number itself is discarded.
            provider.Browse(example.Settings, null, example.ProjectHandle, example.DataSourceGuid).ToplevelVariables.Count();

            IProviderCodegeneration generation = provider.CreateCodegeneration();
            // Initialize must come before any Get or Create call below, which read the settings
            // and data source passed here.
            generation.Initialize(example.Settings, example.DataSource, new LanguageModelBuilder());

            Assert.Equal("DatasourceAppV3.DriverCfg", generation.GetSettingsTypeName().ToString());
            Assert.Equal("DatasourceAppV3.Driver", generation.GetDriverTypeName().ToString());
            IProviderVariableDeclartion variable = generation.Variables.Single();
            // The driver configuration variable gets a name and type but no initial value of its
            // own.
            Assert.Equal(("AppV3SourceProviderVar0", "DatasourceAppV3.DriverCfg", (IExpression)null), (variable.VariableName.ToString(), variable.Type, variable.InitialValue));
            string communication = "communication := (bUseDynamicAddressResolution := FALSE, appIdentification := (stAppName := 'App1', "
                + "gdCode := (data1 := 16909060, data2 := 1286, data3 := 1800, data4 := [9, 10, 11, 12, 13, 14, 15, 16]), "
                + "gdData := (data1 := 4294967295, data2 := 65534, data3 := 65533, data4 := [252, 251, 250, 255, 248, 247, 246, 245])), "
                + "udiCommBufferSize := 50000, stPlcAddr := '0301.1001')";
            string rest = "devInfo := (x16BitPointers := FALSE, x64BitPointers := TRUE), dataSourceIndex := 3, credentialInfo := (xCredentialsAtRuntime := FALSE)";
            // With the compiler version in effect here, the initializer ends with pConnectionSetup
            // := 0, since no dynamic connection variable is set.
            Assert.Equal("(" + Symbols + ", " + communication + ", " + rest + ", pConnectionSetup := 0)", generation.CreateSettingsInstanceInitialization().ToString());
            Assert.Empty(((IProviderCodegenerationAdditionalInitializeDecl)generation).CreateAdditionalPragmaStatements());
            Assert.Equal(new[]
            {
                "AppV3SourceProviderVar0.symbols.pRootNodes := ADR(__providerSymbols.symbolsRootArr);",
                "AppV3SourceProviderVar0.symbols.iRootNodeCount := __providerSymbols.symbolsRootCount;",
            }, ((IProviderCodegenerationOnlineChangeAfterConcurrent)generation).CreateAfterConcurrentStatements(variable.VariableName).Select(s => s.ToString()));

            Version version = CompilerVersion.CompilerVersion;
            try
            {
                CompilerVersion.CompilerVersion = new Version(3, 5, 13, 9);
                Assert.Equal("(" + Symbols + ", " + communication + ", " + rest + ")", generation.CreateSettingsInstanceInitialization().ToString());
            }
            finally
            {
                CompilerVersion.CompilerVersion = version;
            }
        }

        const string ScanInfo = "bUseDynamicAddressResolution := TRUE, scanInfo := (udiSearchedDeviceId := 169552957, udiSearchedDeviceType := 4102, "
            + "udiSearchedDeviceVersion := 16909060, wsDeviceNodeName := \"Line $\"A$\"\", stParentRelations := 'Rack 1', udiSearchFlags := 179), appIdentification";

        /// <summary>
        /// Each row gives the derivation, the connection variable, whether scanInfo and stPlcAddr
        /// are expected, and the expected pConnectionSetup; an empty variable name under Dynamic
        /// gives 0, as if none were set.
        /// </summary>
        [Theory]
        [InlineData(PlcCommAddressDerivation.NetworkScan, "GVL.stConnection", true, false, "0")]
        [InlineData(PlcCommAddressDerivation.FromApplication, null, true, false, "0")]
        [InlineData(PlcCommAddressDerivation.AddressFromThisDevice, null, false, true, "0")]
        [InlineData(PlcCommAddressDerivation.Dynamic, "GVL.aConnections[2]", false, false, "ADR(GVL.aConnections[2])")]
        [InlineData(PlcCommAddressDerivation.Dynamic, "", false, false, "0")]
        public void InitialisesTheCommunicationOfEachAddressDerivation(PlcCommAddressDerivation derivation, string variable, bool scan, bool plcAddress, string connection)
        {
            Settings settings = NewSettings();
            var c = (CommunicationObject)settings.Communication;
            c.AddressDerivationType = derivation;
            c.DynSettingVarName = variable;
            c.TargetAddress = "0301.1001";
            c.CommunicationBufferSize = 8000;
            c.NetworkScanNodeName = "Line \"A\"";
            c.NetworkScanTargetId = "0A1B 2C3D";
            c.NetworkScanTargetVersion = "1.2.3.4";
            c.NetworkScanTargetType = 4102;
            c.NetworkScanChildOf = "Rack 1";
            c.NetworkScanFlags = PlcCommNetworkScanSearchTypeFlags.UseNodeName | PlcCommNetworkScanSearchTypeFlags.UseTargetId
                | PlcCommNetworkScanSearchTypeFlags.RestrictToNetworkLocation | PlcCommNetworkScanSearchTypeFlags.RestrictToNetworkLocationIncludingPlc
                | PlcCommNetworkScanSearchTypeFlags.SearchAll;

            string init = Generate(settings, out string[] pragmas);

            // Only NetworkScan and FromApplication switch on dynamic address resolution with
            // scanInfo; the others start with a static appIdentification.
            Assert.Contains("communication := (" + (scan ? ScanInfo : "bUseDynamicAddressResolution := FALSE, appIdentification := (stAppName := 'App', "), init);
            // Only AddressFromThisDevice carries the fixed PLC address.
            Assert.Contains("udiCommBufferSize := 8000" + (plcAddress ? ", stPlcAddr := '0301.1001')" : ")"), init);
            Assert.EndsWith("pConnectionSetup := " + connection + ")", init);
            if (connection == "0")
                Assert.Empty(pragmas);
            else
                Assert.Matches(@"^\{assert\(hastype\(variable: GVL\.aConnections\[2\], DatasourceAppV3\.ConnectionSetup\), '([^'$]|\$')*\$'AppV3Source\$'([^'$]|\$')*'\)\}$", pragmas.Single());
        }

        /// <summary>
        /// Fixed credentials are written out with IEC escaping, ' as $' and $ as $$, while Asked
        /// only sets xCredentialsAtRuntime; pointer size 2 sets x16BitPointers and 4 sets neither
        /// flag.
        /// </summary>
        [Theory]
        [InlineData(CredentialsUserPasswordProvision.Fixed, 2, "(xCredentialsAtRuntime := FALSE, credentials := (stPassword := 'it$'s $$ecret', stUser := 'me'))", "TRUE, x64BitPointers := FALSE")]
        [InlineData(CredentialsUserPasswordProvision.Asked, 4, "(xCredentialsAtRuntime := TRUE)", "FALSE, x64BitPointers := FALSE")]
        public void InitialisesCredentialsAndPointerSize(CredentialsUserPasswordProvision provision, int pointerSize, string credentials, string pointers)
        {
            Settings settings = NewSettings();
            settings.PointerSize = pointerSize;
            var c = (CommunicationObject)settings.Communication;
            c.CredentialsProvision = provision;
            c.Username = "me";
            c.Password = "it's $ecret";

            string init = Generate(settings, out _);

            // Anchoring on pConnectionSetup checks that credentialInfo is the last part before it.
            Assert.Contains("devInfo := (x16BitPointers := " + pointers + "), dataSourceIndex := 0, credentialInfo := " + credentials + ", pConnectionSetup", init);
        }

        static Settings NewSettings()
        {
            // The expected stAppName 'App' in the theories is the last segment of this path.
            var settings = new Settings { ApplicationPath = "PLC1.Plc Logic.App" };
            settings.DownloadIds.Set(Guid.Empty, Guid.Empty);
            return settings;
        }

        static string Generate(Settings settings, out string[] pragmas)
        {
            IProviderCodegeneration generation = new Provider().CreateCodegeneration();
            generation.Initialize(settings, s_example.Value.DataSource, new LanguageModelBuilder());
            pragmas = ((IProviderCodegenerationAdditionalInitializeDecl)generation).CreateAdditionalPragmaStatements().Select(p => p.ToString()).ToArray();
            return generation.CreateSettingsInstanceInitialization().ToString();
        }
    }
}
