/*
 * Drives the provider's code generation, the archiving of its settings and its response to host
 * events, printing what each returns. Run creates its own Provider through Browse.FindFactory.
 * GenerateCode browses the data source's settings and prints the declarations and initialisations
 * for several communication setups, leaving those changes on example.Settings. StoreSettings then
 * archives these settings and reads them back. KeepCurrent works on a project from a new
 * ExampleProject.Create, because it removes App1. State, Name and Ids format archive contents and
 * enumeration values for the printout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TargetSettings;

namespace Example
{
    /// <summary>
    /// The host's use of the provider to generate the driver configuration, to keep data sources
    /// current through the plug-in's event watcher and to store and reload the settings,
    /// printing what comes back.
    /// </summary>
    public static class Generation
    {
        public static void Run(ExampleProject example)
        {
            // This Provider is separate from the one that Browse.Run creates.
            var provider = (Provider)Browse.FindFactory().Create();
            GenerateCode(example, provider);
            StoreSettings(example);
            // The event watcher's run removes an application, so it gets a project of its own.
            KeepCurrent(ExampleProject.Create());
        }

        static void GenerateCode(ExampleProject example, Provider provider)
        {
            // As before a build: the data source's settings are browsed, which takes the download ids and
            // the pointer size from App1's compile context.
            Settings settings = example.Settings;
            // Count() enumerates the browsed top-level variables; the number itself is not used.
            provider.Browse(settings, null, example.ProjectHandle, example.DataSourceGuid).ToplevelVariables.Count();
            IProviderCodegeneration generation = provider.CreateCodegeneration();
            // Initialize is called once, and every later call in this method goes to the same
            // generation object.
            generation.Initialize(settings, example.DataSource, new LanguageModelBuilder());
            Console.WriteLine("Code generation for " + ExampleProject.DataSourceName + ": settings type " + generation.GetSettingsTypeName()
                + ", driver type " + generation.GetDriverTypeName());
            foreach (IProviderVariableDeclartion v in generation.Variables)
                Console.WriteLine("Variable: " + v.VariableName + " : " + v.Type + (v.InitialValue == null ? ";" : " := " + v.InitialValue + ";"));

            // The communication object is changed in place between the Print calls while
            // generation is not initialized again, so each Print call follows one set of changes
            // to the same settings.
            var communication = (CommunicationObject)settings.Communication;
            communication.AddressDerivationType = PlcCommAddressDerivation.NetworkScan;
            // Four search flags are combined; Name prints this value as
            // "UseNodeName|UseTargetId|UseTargetVersion|SearchFirst".
            communication.NetworkScanFlags = PlcCommNetworkScanSearchTypeFlags.UseNodeName | PlcCommNetworkScanSearchTypeFlags.UseTargetId
                | PlcCommNetworkScanSearchTypeFlags.UseTargetVersion | PlcCommNetworkScanSearchTypeFlags.SearchFirst;
            communication.NetworkScanNodeName = "PLC1-Node";
            communication.NetworkScanTargetId = "0000 0001";
            communication.NetworkScanTargetVersion = "3.5.18.0";
            communication.NetworkScanTargetType = 4096;
            // Fixed provision stores the user name and password in the settings; the Asked and
            // None cases below change only the provision mode.
            communication.CredentialsProvision = CredentialsUserPasswordProvision.Fixed;
            communication.Username = "operator";
            communication.Password = "it's secret";
            Print("network scan, fixed credentials", generation);

            // The scan fields set above stay in place; only the derivation, TargetAddress and the
            // provision change.
            communication.AddressDerivationType = PlcCommAddressDerivation.Address;
            communication.TargetAddress = "0301.1001";
            communication.CredentialsProvision = CredentialsUserPasswordProvision.Asked;
            Print("fixed address, credentials asked at run time", generation);

            communication.AddressDerivationType = PlcCommAddressDerivation.Dynamic;
            communication.DynSettingVarName = "GVL.stConnection";
            communication.CredentialsProvision = CredentialsUserPasswordProvision.None;
            Print("dynamic connection variable, no credentials", generation);

            Version version = ExampleProject.CompilerVersion.CompilerVersion;
            ExampleProject.CompilerVersion.CompilerVersion = new Version(3, 5, 13, 0);
            Print("compiler 3.5.13.0", generation);
            ExampleProject.CompilerVersion.CompilerVersion = version;

            // The cast throws if generation lacks this interface, and Single requires exactly one
            // generated variable, whose name is passed in.
            var onlineChange = (IProviderCodegenerationOnlineChangeAfterConcurrent)generation;
            Console.WriteLine("After an online change:");
            foreach (IStatement statement in onlineChange.CreateAfterConcurrentStatements(generation.Variables.Single().VariableName))
                Console.WriteLine("  " + statement);
        }

        static void Print(string label, IProviderCodegeneration generation)
        {
            // The cast below throws InvalidCastException if generation does not implement
            // IProviderCodegenerationAdditionalInitializeDecl.
            Console.WriteLine("Initialisation (" + label + "):\n  " + generation.CreateSettingsInstanceInitialization());
            foreach (IStatement pragma in ((IProviderCodegenerationAdditionalInitializeDecl)generation).CreateAdditionalPragmaStatements())
                Console.WriteLine("  pragma " + pragma);
        }

        /// <summary>
        /// Recompiles App1 with new download ids and changes PLC1's scan information, then compiles
        /// App2, which holds the data source. It prints the settings' ids and scan fields before
        /// and after. It then changes App1's code and removes App1, printing what the language
        /// model manager recorded each time.
        /// </summary>
        static void KeepCurrent(ExampleProject example)
        {
            Settings settings = example.Settings;
            var communication = (CommunicationObject)settings.Communication;
            communication.AddressDerivationType = PlcCommAddressDerivation.AutomaticCommunication;
            // The host rebuilds App1 (new download ids) and the user changes PLC1's scan information.
            example.App1Context.CodeId = Guid.NewGuid();
            example.App1Context.DataId = Guid.NewGuid();
            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App1Guid, example.App1Context);
            example.Device1.CommunicationSettings.ScanInformation = new ScanInformation
            {
                DeviceName = "PLC1-Line2", TargetID = "0000 0007", TargetVersion = "3.5.19.0", TargetType = "4102", TargetName = "Demo PLC"
            };
            Console.WriteLine("Before building " + ExampleProject.Device2Name + "." + ExampleProject.App2Name + ": " + State(example));

            // Messages stored before this point are skipped, and of the new ones only those keyed
            // by the compiler category are printed.
            int messages = ExampleProject.MessageStorage.Messages.Count;
            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);
            Console.WriteLine("Compiler messages:");
            foreach (IMessage m in ExampleProject.MessageStorage.Messages.Skip(messages).Where(m => m.Key == ExampleProject.CompilerCategory).Select(m => m.Value))
                Console.WriteLine("  " + m.Severity + ": " + m.Text);
            Console.WriteLine("After: " + State(example) + " (App1's ids " + Ids(example.App1Context.CodeId, example.App1Context.DataId) + ")");
            Console.WriteLine("Browse result: " + string.Join(", ", example.DataSource.LastBrowseResult.ToplevelVariables.Select(v => v.Name))
                + "; " + example.DataSource.LastBrowseResult.DataTypes.Count() + " data types");

            // Baseline counts, so only the removals and suppressions that ChangeCode causes are
            // printed.
            int removed = ExampleProject.LanguageModel.RemovedLanguageModels.Count;
            int suppressed = ExampleProject.Engine.SuppressUpdateLanguageModelCount;
            ExampleProject.LanguageModel.ChangeCode(example.App1Guid);
            Console.WriteLine("Code of " + ExampleProject.App1Path + " changed: " + State(example) + "; language model updates suppressed "
                + (ExampleProject.Engine.SuppressUpdateLanguageModelCount - suppressed) + " time(s), language model removed for "
                + string.Join(", ", ExampleProject.LanguageModel.RemovedLanguageModels.Skip(removed).Select(r => ExampleProject.Objects.GetMetaObjectStub(r.Item1, r.Item2).Name)));

            // The same baseline approach applies to the language models handed back when App1 is
            // removed; entries with Item2 set print as removed.
            int put = ExampleProject.LanguageModel.PutLanguageModels.Count;
            ExampleProject.Objects.RemoveObject(example.ProjectHandle, example.App1Guid);
            Console.WriteLine(ExampleProject.App1Path + " removed: language models handed back for "
                + string.Join(", ", ExampleProject.LanguageModel.PutLanguageModels.Skip(put).Select(p => ((HostObject)p.Item1).Name + (p.Item2 ? " (removed)" : ""))));
        }

        // What the host sees of the data source's settings: its stored download ids and communication.
        static string State(ExampleProject example)
        {
            // The download ids are read not through a property but from the archive that
            // ObjectArchive.Write produces, under "DownloadIds" with "CodeGuid" and "DataGuid".
            var communication = (CommunicationObject)example.Settings.Communication;
            var ids = (ArchivedObject)ObjectArchive.Write(example.Settings)["DownloadIds"];
            return "ids " + Ids((Guid)ids["CodeGuid"], (Guid)ids["DataGuid"]) + ", " + Name(communication.AddressDerivationType) + " scan: flags "
                + Name(communication.NetworkScanFlags) + ", node " + communication.NetworkScanNodeName + ", target id " + communication.NetworkScanTargetId
                + ", type " + communication.NetworkScanTargetType + ", version " + communication.NetworkScanTargetVersion;
        }

        // One name per value of the host's enumerations, which have several names for some values.
        static readonly Dictionary<PlcCommAddressDerivation, string> s_derivations = new[]
        {
            PlcCommAddressDerivation.Undefined, PlcCommAddressDerivation.UseRealInvokeAddress, PlcCommAddressDerivation.AddressFromThisDevice,
            PlcCommAddressDerivation.Address, PlcCommAddressDerivation.NetworkScan, PlcCommAddressDerivation.FromApplication,
            PlcCommAddressDerivation.UseTcpIpConnectionDataOfKnownDevice, PlcCommAddressDerivation.Dynamic,
        }.Zip(new[] { "Undefined", "UseRealInvokeAddress", "AddressFromThisDevice", "Address", "NetworkScan", "FromApplication (automatic)",
            "UseTcpIpConnectionDataOfKnownDevice", "Dynamic" }, (v, n) => new { v, n }).ToDictionary(x => x.v, x => x.n);

        /// <summary>
        /// Values missing from s_derivations fall back to the enumeration's own ToString.
        /// </summary>
        static string Name(PlcCommAddressDerivation d) => s_derivations.TryGetValue(d, out string n) ? n : d.ToString();

        /// <summary>
        /// Each name is turned into its flag value by Enum.Parse at call time, so every name must
        /// exist in PlcCommNetworkScanSearchTypeFlags.
        /// </summary>
        static readonly string[] s_flags = { "UseNodeName", "UseTargetId", "UseTargetVersion", "UseTargetType", "RestrictToNetworkLocation",
            "RestrictToNetworkLocationIncludingPlc", "SearchFirst", "SearchAll", "ScanInterfaceTcpIp", "CoBox_ibsCM_udpidentify", "NameService", "BcastGateway" };

        static string Name(PlcCommNetworkScanSearchTypeFlags flags)
        {
            // A name is kept when its value shares any bit with flags: UseNodeName | SearchFirst
            // prints "UseNodeName|SearchFirst", and no match prints "none".
            string[] names = s_flags.Where(n => (flags & (PlcCommNetworkScanSearchTypeFlags)Enum.Parse(typeof(PlcCommNetworkScanSearchTypeFlags), n)) != 0).ToArray();
            return names.Length == 0 ? "none" : string.Join("|", names);
        }

        /// <summary>
        /// Shows the first 8 hex digits of each guid; "none" appears only when both are empty, and
        /// a single empty one prints as "00000000..".
        /// </summary>
        static string Ids(Guid code, Guid data) => code == Guid.Empty && data == Guid.Empty ? "none" : code.ToString().Substring(0, 8) + "../" + data.ToString().Substring(0, 8) + "..";

        /// <summary>
        /// Sets fixed credentials with a user name, archives the settings to bytes, reloads them
        /// and prints the copy. It then checks that re-archiving gives the same result and stores
        /// clones for two older target versions.
        /// </summary>
        static void StoreSettings(ExampleProject example)
        {
            Settings settings = example.Settings;
            var communication = (CommunicationObject)settings.Communication;
            communication.CredentialsProvision = CredentialsUserPasswordProvision.Fixed;
            communication.Username = "operator";
            byte[] data = ObjectArchive.Store(settings);
            var back = ObjectArchive.Reload<Settings>(data);
            Console.WriteLine("Settings stored (" + data.Length + " bytes) and read back:");
            Console.WriteLine("  " + back.ApplicationPath + " {" + back.ApplicationGuid + "}, current project " + back.ApplicationFromCurrentProject
                + ", other project '" + back.OtherProjectPath + "', " + back.AddressInfoCount + " address infos (GVL.aValues: " + back.GetAddressInfo("GVL.aValues")
                + "; GVL.Speed: " + back.GetAddressInfo("GVL.Speed") + ")");
            Console.WriteLine("  " + Describe((CommunicationObject)back.Communication));
            var ids = (ArchivedObject)ObjectArchive.Write(back)["DownloadIds"];
            // The pointer size is read from the archive entry "PointerSize"; GenerateCode's browse
            // took it from App1's compile context.
            Console.WriteLine("  download ids " + Ids((Guid)ids["CodeGuid"], (Guid)ids["DataGuid"]) + ", pointer size " + ObjectArchive.Write(back)["PointerSize"]
                + "; stored again, the same archive: " + SameArchive(settings, back));

            foreach (Version target in new[] { new Version(3, 5, 3, 0), new Version(3, 5, 13, 0) })
            {
                // Each store works on a clone of settings for the given target version, and only
                // the reloaded clone's communication is printed.
                var back2 = ObjectArchive.Reload<Settings>(ObjectArchive.Store(ObjectArchive.Clone(settings), target));
                Console.WriteLine("Stored for " + target + ": " + Describe((CommunicationObject)back2.Communication));
            }
        }

        /// <summary>
        /// TargetIdAsNumber and TargetVersionAsNumber print as 8 uppercase hex digits.
        /// </summary>
        static string Describe(CommunicationObject c)
            => Name(c.AddressDerivationType) + " (" + c.DynSettingVarName + "), address " + c.TargetAddress + ", buffer " + c.CommunicationBufferSize
               + ", scan " + Name(c.NetworkScanFlags) + " node " + c.NetworkScanNodeName + " id " + c.NetworkScanTargetId + " (" + c.TargetIdAsNumber.ToString("X8")
               + ") version " + c.NetworkScanTargetVersion + " (" + c.TargetVersionAsNumber.ToString("X8") + ") type " + c.NetworkScanTargetType
               + ", credentials " + c.CredentialsProvision + " " + c.Username;

        // Stored again, the read-back settings give the same archive.
        static bool SameArchive(Settings a, Settings b)
        {
            // Text renders an archive as a canonical string: object entries are sorted by key, map
            // entries are rendered and then sorted, and other values go through Convert.ToString,
            // so entry order does not affect the comparison.
            string Text(object v) => v is ArchivedObject o ? "{" + string.Join(";", o.Entries.OrderBy(e => e.Key).Select(e => e.Key + "=" + Text(e.Value))) + "}"
                : v is ArchivedMap m ? "[" + string.Join(";", m.Select(e => Text(e.Key) + ":" + Text(e.Value)).OrderBy(s => s)) + "]" : Convert.ToString(v);
            return Text(ObjectArchive.Write(a)) == Text(ObjectArchive.Write(b));
        }
    }
}
