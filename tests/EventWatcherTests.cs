/*
 * Checks how the provider keeps data sources current when applications of the example project are
 * compiled, changed or removed. Compiling the second application updates data sources that read
 * the first one: their download ids, network-scan settings and browse result are refreshed, and
 * compiler messages report it. A code change resets the ids and drops the language model; removing
 * the application puts it back. The tests also cover skipped sources, a missing compile context
 * and a failed update, reading shared message storage that each test clears first.
 */
using System;
using System.Linq;
using Example;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.DataSourcesObject;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.TargetSettings;
using Xunit;
using static Example.ExampleProject;

namespace Tests
{
    public class EventWatcherTests
    {
        [Fact]
        public void KeepsTheDataSourcesOfAnApplicationCurrent()
        {
            var example = NewExample();
            var automatic = (CommunicationObject)example.Settings.Communication;
            // AutomaticCommunication lets the update fill in the network-scan fields checked
            // below.
            automatic.AddressDerivationType = PlcCommAddressDerivation.AutomaticCommunication;
            MessageStorage.Clear();

            // Compiling the second application is what triggers the update of sources reading the
            // first.
            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);

            Assert.Equal(new[] { "Text: Updating data sources...This operation can be cancelled in case of problems", "Information: Notification for data source change: AppV3Source" },
                MessageStorage.GetMessages(CompilerCategory).Select(m => m.Severity + ": " + m.Text));
            // The update copies the first application's code and data ids into the download ids.
            Assert.Equal((example.App1Context.CodeId, example.App1Context.DataId), (example.Settings.DownloadIds.CodeGuid, example.Settings.DownloadIds.DataGuid));
            Assert.Equal((PlcCommNetworkScanSearchTypeFlags.UseNodeName | PlcCommNetworkScanSearchTypeFlags.UseTargetId | PlcCommNetworkScanSearchTypeFlags.UseTargetVersion
                | PlcCommNetworkScanSearchTypeFlags.UseTargetType | PlcCommNetworkScanSearchTypeFlags.ScanInterfaceTcpIp, "PLC1-Node", "0000 0001", "3.5.18.0", 4096),
                (automatic.NetworkScanFlags, automatic.NetworkScanNodeName, automatic.NetworkScanTargetId, automatic.NetworkScanTargetVersion, automatic.NetworkScanTargetType));
            // The browse result is refreshed with the first application's top-level variables, in
            // this order.
            Assert.Equal(new[] { "GVL", "MainTask", "AlarmGlobals" }, example.DataSource.LastBrowseResult.ToplevelVariables.Select(v => v.Name));
            // The updated data source object was written back to the project.
            Assert.Contains(Objects.SetObjectCalls, m => m.ObjectGuid == example.DataSourceGuid);

            // Read beforehand because the engine is shared, so only the change made by ChangeCode
            // is checked.
            int suppressed = ExampleProject.Engine.SuppressUpdateLanguageModelCount;
            ExampleProject.LanguageModel.ChangeCode(example.App1Guid);
            // A code change in the watched application clears both download ids.
            Assert.Equal((Guid.Empty, Guid.Empty), (example.Settings.DownloadIds.CodeGuid, example.Settings.DownloadIds.DataGuid));
            // The change raises the suppress count by exactly one with the depth back at zero, so
            // every suppress was undone, and removes the data source's language model.
            Assert.Equal((suppressed + 1, 0, example.DataSourceGuid), (ExampleProject.Engine.SuppressUpdateLanguageModelCount,
                ExampleProject.Engine.SuppressUpdateLanguageModelDepth, ExampleProject.LanguageModel.RemovedLanguageModels.Last().Item2));

            Objects.RemoveObject(example.ProjectHandle, example.App1Guid);
            // Removing the application puts the data source's language model back, with the flag
            // true.
            Assert.Equal(Tuple.Create((ILanguageModelProvider)example.DataSource, true), ExampleProject.LanguageModel.PutLanguageModels.Last());
        }

        [Fact]
        public void SkipsUpToDateSourcesOtherProvidersOtherProjectsAndSelfReferences()
        {
            var example = NewExample();
            // A data source with settings of another provider type, which the update must skip.
            var foreign = new DataSource { ProviderSettings = new ForeignSettings() };
            Objects.AddObject(example.ProjectHandle, example.DataSourcesGuid, "Foreign", foreign);
            DataSource other = AddDataSource(example, "OtherProject", example.DataSourcesGuid, example.App1Guid, PlcCommAddressDerivation.AutomaticCommunication);
            var otherSettings = (Settings)other.ProviderSettings;
            // Reads an application of another project, so the update leaves it alone.
            otherSettings.ApplicationFromCurrentProject = false;
            Guid folder = Objects.AddObject(example.ProjectHandle, example.App1Guid, "Data Sources", new DataSourcesFolder());
            // A source placed inside the first application itself, which the update must not
            // refresh from its own application.
            DataSource self = AddDataSource(example, "Self", folder, example.App1Guid, PlcCommAddressDerivation.Address);
            MessageStorage.Clear();

            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);

            // Only the main data source is reported; the foreign, other-project and
            // self-referencing ones are skipped.
            Assert.Equal(new[] { "Notification for data source change: AppV3Source" },
                MessageStorage.GetMessages(CompilerCategory).Where(m => m.Severity == Severity.Information).Select(m => m.Text));
            // Skipped sources keep their Stale ids and get no network-scan data.
            Assert.Equal(Stale, otherSettings.DownloadIds.CodeGuid);
            Assert.Equal("", ((CommunicationObject)otherSettings.Communication).NetworkScanNodeName);
            MessageStorage.Clear();
            // A second compile finds everything up to date and writes no messages at all.
            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);
            Assert.Empty(MessageStorage.GetMessages(CompilerCategory));

            // A code change resets only the main source; the skipped ones still hold Stale.
            ExampleProject.LanguageModel.ChangeCode(example.App1Guid);
            Assert.Equal(Guid.Empty, example.Settings.DownloadIds.CodeGuid);
            Assert.Equal(Stale, otherSettings.DownloadIds.CodeGuid);
            Assert.Equal(Stale, ((Settings)self.ProviderSettings).DownloadIds.CodeGuid);

            int put = ExampleProject.LanguageModel.PutLanguageModels.Count;
            Objects.RemoveObject(example.ProjectHandle, example.App1Guid);
            // Only the main data source gets its language model put back.
            Assert.Equal(new object[] { example.DataSource }, ExampleProject.LanguageModel.PutLanguageModels.Skip(put).Select(p => p.Item1));
        }

        [Fact]
        public void WithoutCompileContextTheOldBrowseResultStays()
        {
            var example = NewExample();
            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);
            IDataModelInformation previous = example.DataSource.LastBrowseResult;
            Assert.NotEmpty(previous.ToplevelVariables);
            // Without a compile context for the first application there is nothing to browse.
            ExampleProject.LanguageModel.SetCompileContext(example.App1Guid, null);
            MessageStorage.Clear();

            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);

            // The change is still announced, yet the earlier browse result instance and download
            // ids stay.
            Assert.Contains(MessageStorage.GetMessages(CompilerCategory), m => m.Text == "Notification for data source change: AppV3Source");
            Assert.Same(previous, example.DataSource.LastBrowseResult);
            Assert.Equal(example.App1Context.CodeId, example.Settings.DownloadIds.CodeGuid);
        }

        [Fact]
        public void AFailedUpdateBecomesAWarningAndTheNextSourceIsStillUpdated()
        {
            var example = NewExample();
            DataSource next = AddDataSource(example, "Next", example.DataSourcesGuid, example.App1Guid, PlcCommAddressDerivation.AddressFromThisDevice);
            // A read-only data source makes its update throw.
            Objects.SetReadOnly(example.ProjectHandle, example.DataSourceGuid, true);
            MessageStorage.Clear();
            int errors = MessageService.Errors.Count;

            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);

            IMessage[] messages = MessageStorage.GetMessages(CompilerCategory).ToArray();
            // The failure surfaces among the compiler messages as one warning, not as an error.
            Assert.Equal(new[] { "Text", "Information", "Warning", "Information" }, messages.Select(m => m.Severity.ToString()));
            Assert.Equal("Update data sources was aborted because of exception occured while updating data source AppV3Source. Reason: Object 'AppV3Source' is read-only", messages[2].Text);
            // The error itself goes to the message service under this key.
            Assert.Equal("DatasourceObjectCannotBeUpdated_Error", MessageService.Errors.Skip(errors).Single().Key);
            // The failed source's download ids are not set.
            Assert.Equal(Guid.Empty, example.Settings.DownloadIds.CodeGuid);
            // The next source is still updated: it gets the first application's code id and,
            // deriving its address from this device, the address 0301.1001.
            Assert.Equal((example.App1Context.CodeId, "0301.1001"), (((Settings)next.ProviderSettings).DownloadIds.CodeGuid, ((Settings)next.ProviderSettings)._Communication.Address));
        }

        /// <summary>
        /// A fixed non-empty id given to AddDataSource sources, so the tests can see which sources
        /// an update or reset touched.
        /// </summary>
        static readonly Guid Stale = new Guid("5ca1ab1e-0000-4000-8000-000000000001");

        static ExampleProject NewExample()
        {
            // Start must run before Create for each fresh project.
            Start();
            return Create();
        }

        // A data source of this provider with stale download ids, reading an application of the project.
        static DataSource AddDataSource(ExampleProject example, string name, Guid parent, Guid application, PlcCommAddressDerivation derivation)
        {
            var settings = new Settings { ApplicationPath = App1Path, ApplicationGuid = application };
            settings.DownloadIds.Set(Stale, Stale);
            ((CommunicationObject)settings.Communication).AddressDerivationType = derivation;
            var ds = new DataSource { ProviderSettings = settings };
            Objects.AddObject(example.ProjectHandle, parent, name, ds);
            return ds;
        }

        /// <summary>
        /// Settings of another provider type that support no feature.
        /// </summary>
        class ForeignSettings : IProviderSettings
        {
            public bool SupportsFeature(EFeatures feature) => false;
        }
    }
}
