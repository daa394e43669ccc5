using System;
using System.Linq;
using Example;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.DataSourcesObject;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TargetSettings;
using Xunit;
using static Example.ExampleProject;

namespace Tests
{
    public class EventWatcherTests
    {
        [Fact]
        public void J9_KeepsTheDataSourcesOfAnApplicationCurrent()
        {
            var example = NewExample();
            var automatic = (CommunicationObject)example.Settings.Communication;
            automatic.AddressDerivationType = PlcCommAddressDerivation.AutomaticCommunication;
            DataSource fromDevice = AddDataSource(example, "FromDevice", example.DataSourcesGuid, example.App1Guid, PlcCommAddressDerivation.AddressFromThisDevice);
            example.App1Context.CodeId = Guid.NewGuid();
            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App1Guid, example.App1Context);
            example.Device1.CommunicationSettings.ScanInformation = new ScanInformation { DeviceName = "Line2", TargetID = "0000 0007", TargetVersion = "3.5.19.0", TargetType = "4102" };
            MessageStorage.Clear();

            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);

            Assert.Equal(new[]
            {
                "Text: Updating data sources...This operation can be cancelled in case of problems",
                "Information: Notification for data source change: AppV3Source",
                "Information: Notification for data source change: FromDevice",
            }, MessageStorage.GetMessages(CompilerCategory).Select(m => m.Severity + ": " + m.Text));
            Assert.Equal((example.App1Context.CodeId, example.App1Context.DataId), (example.Settings.DownloadIds.CodeGuid, example.Settings.DownloadIds.DataGuid));
            Assert.Equal((PlcCommNetworkScanSearchTypeFlags.UseNodeName | PlcCommNetworkScanSearchTypeFlags.UseTargetId | PlcCommNetworkScanSearchTypeFlags.UseTargetVersion
                | PlcCommNetworkScanSearchTypeFlags.UseTargetType | PlcCommNetworkScanSearchTypeFlags.ScanInterfaceTcpIp, "Line2", "0000 0007", "3.5.19.0", 4102),
                (automatic.NetworkScanFlags, automatic.NetworkScanNodeName, automatic.NetworkScanTargetId, automatic.NetworkScanTargetVersion, automatic.NetworkScanTargetType));
            Assert.Equal(new[] { "GVL", "MainTask", "AlarmGlobals" }, example.DataSource.LastBrowseResult.ToplevelVariables.Select(v => v.Name));
            Assert.Equal("0301.1001", ((CommunicationObject)((Settings)fromDevice.ProviderSettings).Communication).Address);
            Assert.Contains(Objects.SetObjectCalls, m => m.ObjectGuid == example.DataSourceGuid);
            MessageStorage.Clear();
            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);
            Assert.Empty(MessageStorage.GetMessages(CompilerCategory));

            int suppressed = ExampleProject.Engine.SuppressUpdateLanguageModelCount, removed = ExampleProject.LanguageModel.RemovedLanguageModels.Count;
            ExampleProject.LanguageModel.ChangeCode(example.App1Guid);
            Assert.Equal((Guid.Empty, Guid.Empty), (example.Settings.DownloadIds.CodeGuid, example.Settings.DownloadIds.DataGuid));
            Assert.Equal(new[] { example.DataSourceGuid, fromDevice.ObjectGuid }.OrderBy(g => g),
                ExampleProject.LanguageModel.RemovedLanguageModels.Skip(removed).Select(r => r.Item2).OrderBy(g => g));
            Assert.Equal(suppressed + 2, ExampleProject.Engine.SuppressUpdateLanguageModelCount);
            Assert.Equal(0, ExampleProject.Engine.SuppressUpdateLanguageModelDepth);

            int put = ExampleProject.LanguageModel.PutLanguageModels.Count;
            Objects.RemoveObject(example.ProjectHandle, example.App1Guid);
            Assert.Equal(new[] { example.DataSource, fromDevice }.OrderBy(d => d.Name), ExampleProject.LanguageModel.PutLanguageModels.Skip(put).Where(p => p.Item2).Select(p => (DataSource)p.Item1).OrderBy(d => d.Name));
        }

        [Fact]
        public void SkipsOtherProvidersOtherProjectsAndSelfReferences()
        {
            var example = NewExample();
            var foreign = new DataSource { ProviderSettings = new ForeignSettings() };
            Objects.AddObject(example.ProjectHandle, example.DataSourcesGuid, "Foreign", foreign);
            DataSource other = AddDataSource(example, "OtherProject", example.DataSourcesGuid, example.App1Guid, PlcCommAddressDerivation.AutomaticCommunication);
            var otherSettings = (Settings)other.ProviderSettings;
            otherSettings.ApplicationFromCurrentProject = false;
            Guid folder = Objects.AddObject(example.ProjectHandle, example.App1Guid, "Data Sources", new DataSourcesFolder());
            DataSource self = AddDataSource(example, "Self", folder, example.App1Guid, PlcCommAddressDerivation.Address);
            MessageStorage.Clear();

            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);

            Assert.Equal(new[] { "Notification for data source change: AppV3Source" },
                MessageStorage.GetMessages(CompilerCategory).Where(m => m.Severity == Severity.Information).Select(m => m.Text));
            Assert.Equal(Stale, otherSettings.DownloadIds.CodeGuid);
            Assert.Equal("", ((CommunicationObject)otherSettings.Communication).NetworkScanNodeName);

            ExampleProject.LanguageModel.ChangeCode(example.App1Guid);
            Assert.Equal(Guid.Empty, example.Settings.DownloadIds.CodeGuid);
            Assert.Equal(Stale, otherSettings.DownloadIds.CodeGuid);
            Assert.Equal(Stale, ((Settings)self.ProviderSettings).DownloadIds.CodeGuid);

            int put = ExampleProject.LanguageModel.PutLanguageModels.Count;
            Objects.RemoveObject(example.ProjectHandle, example.App1Guid);
            Assert.Equal(new object[] { example.DataSource }, ExampleProject.LanguageModel.PutLanguageModels.Skip(put).Select(p => p.Item1));
        }

        [Fact]
        public void WithoutCompileContextTheOldBrowseResultStays()
        {
            var example = NewExample();
            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);
            IDataModelInformation previous = example.DataSource.LastBrowseResult;
            Assert.NotEmpty(previous.ToplevelVariables);
            ExampleProject.LanguageModel.SetCompileContext(example.App1Guid, null);
            MessageStorage.Clear();

            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);

            Assert.Contains(MessageStorage.GetMessages(CompilerCategory), m => m.Text == "Notification for data source change: AppV3Source");
            Assert.Same(previous, example.DataSource.LastBrowseResult);
            Assert.Equal(example.App1Context.CodeId, example.Settings.DownloadIds.CodeGuid);
        }

        [Fact]
        public void AFailedUpdateBecomesAWarningAndTheBuildGoesOn()
        {
            var example = NewExample();
            DataSource next = AddDataSource(example, "Next", example.DataSourcesGuid, example.App1Guid, PlcCommAddressDerivation.Address);
            Objects.SetReadOnly(example.ProjectHandle, example.DataSourceGuid, true);
            MessageStorage.Clear();
            int errors = MessageService.Errors.Count;

            ExampleProject.LanguageModel.Compile(example.ProjectHandle, example.App2Guid, example.App2Context);

            Assert.Contains(MessageStorage.GetMessages(CompilerCategory), m => m.Severity == Severity.Warning
                && m.Text == "Update data sources was aborted because of exception occured while updating data source AppV3Source. Reason: Object 'AppV3Source' is read-only");
            Assert.Equal("DatasourceObjectCannotBeUpdated_Error", MessageService.Errors.Skip(errors).Single().Key);
            Assert.Equal(Guid.Empty, example.Settings.DownloadIds.CodeGuid);
            Assert.Equal(example.App1Context.CodeId, ((Settings)next.ProviderSettings).DownloadIds.CodeGuid);
        }

        static readonly Guid Stale = new Guid("5ca1ab1e-0000-4000-8000-000000000001");

        static ExampleProject NewExample()
        {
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

        class ForeignSettings : IProviderSettings
        {
            public bool SupportsFeature(EFeatures feature) => false;
        }
    }
}
