using System;
using Example;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.TargetSettings;
using Xunit;
using static Example.ExampleProject;

namespace Tests
{
    public class SettingsArchiveTests
    {
        [Fact]
        public void J10_StoresAndReloadsTheSettings()
        {
            Start();
            var example = Create();
            var settings = new Settings { ApplicationPath = App1Path, ApplicationGuid = example.App1Guid, OtherProjectPath = "/p/Other.project", PointerSize = 2 };
            settings.DownloadIds.Set(example.App1Context.CodeId, example.App1Context.DataId);
            settings.AddAddressInfo("GVL.a", new AbsoluteAddressInfo(1, 8, 3, 1));
            settings.AddAddressInfo("GVL.st.b", new RelativeAddressInfo(4, 0, 2));
            settings.AddAddressInfo("GVL.Speed", new PropertyAddressInfo(2, 0x100, 0x140, 1, 16, 4));
            var c = (CommunicationObject)settings.Communication;
            c.AddressDerivationType = PlcCommAddressDerivation.Dynamic;
            c.DynSettingVarName = "GVL.stConnection";
            c.TargetAddress = "0301.1001";
            c.CommunicationBufferSize = 9000;
            c.UpdateWhileInStop = true;
            c.NetworkScanFlags = PlcCommNetworkScanSearchTypeFlags.RestrictToNetworkLocation | PlcCommNetworkScanSearchTypeFlags.SearchAll;
            c.NetworkScanNodeName = "Node";
            c.NetworkScanTargetId = "0A1B 2C3D";
            c.NetworkScanTargetVersion = "1.2.3.4";
            c.NetworkScanTargetType = 4102;
            c.NetworkScanChildOf = "Rack";
            c.TCPConnectionIPAddressAndPort = "127.0.0.1:11740";
            c.CredentialsProvision = CredentialsUserPasswordProvision.Fixed;
            c.Username = "me";
            c.Password = "pw";

            var back = ObjectArchive.Reload<Settings>(ObjectArchive.Store(settings));

            Assert.Equal((App1Path, example.App1Guid, true, "/p/Other.project", 2), (back.ApplicationPath, back.ApplicationGuid, back.ApplicationFromCurrentProject, back.OtherProjectPath, back.PointerSize));
            Assert.Equal((example.App1Context.CodeId, example.App1Context.DataId), (back.DownloadIds.CodeGuid, back.DownloadIds.DataGuid));
            Assert.Equal(settings.Guids.ProviderProgramGuid, back.Guids.ProviderProgramGuid);
            Assert.Equal(3, back.AddressInfoCount);
            Assert.Equal("Area: 1, Offset: 8, BitOffset: 3, Size: 1", back.GetAddressInfo("gvl.a").ToString());
            Assert.Equal("Offset: 4, BitOffset: 0, Size: 2", back.GetAddressInfo("GVL.ST.B").ToString());
            var property = (IPropertyAddressInfo)back.GetAddressInfo("GVL.Speed");
            Assert.Equal((2, 0x100, 0x140, 1, 16, 4), (property.AreaProperty, property.OffsetGet, property.OffsetSet, property.AreaInstance, property.OffsetInstance, property.Size));
            var b = (CommunicationObject)back.Communication;
            Assert.Equal((PlcCommAddressDerivation.Dynamic, "GVL.stConnection", "0301.1001", 9000, true), (b.AddressDerivationType, b.DynSettingVarName, b.TargetAddress, b.CommunicationBufferSize, b.UpdateWhileInStop));
            Assert.Equal((c.NetworkScanFlags, NetworkLocationType.DirectChildOfAddress, "Node", "0A1B 2C3D", "1.2.3.4", 4102, "Rack", "127.0.0.1:11740"),
                (b.NetworkScanFlags, b.NetworkLocation, b.NetworkScanNodeName, b.NetworkScanTargetId, b.NetworkScanTargetVersion, b.NetworkScanTargetType, b.NetworkScanChildOf, b.TCPConnectionIPAddressAndPort));
            Assert.Equal((CredentialsUserPasswordProvision.Fixed, "me", "pw"), (b.CredentialsProvision, b.Username, b.Password));
            Assert.True(back.DownloadIds.UpToDate);

            Settings clone = ObjectArchive.Clone(settings);
            settings.ApplicationGuid = example.App2Guid;
            Assert.NotSame(settings.DownloadIds, clone.DownloadIds);
            Assert.True(clone.DownloadIds.UpToDate);
            Assert.False(settings.DownloadIds.UpToDate);
            Assert.Equal("me", ((CommunicationObject)clone.Communication).Username);
        }

        [Theory]
        [InlineData("3.5.3.0", PlcCommAddressDerivation.Dynamic, PlcCommAddressDerivation.UseRealInvokeAddress)]
        [InlineData("3.5.4.0", PlcCommAddressDerivation.Dynamic, PlcCommAddressDerivation.UseUserDefinedAddress)]
        [InlineData("3.5.13.0", PlcCommAddressDerivation.Dynamic, PlcCommAddressDerivation.UseUserDefinedAddress)]
        [InlineData("3.5.14.0", PlcCommAddressDerivation.Dynamic, PlcCommAddressDerivation.Dynamic)]
        [InlineData(null, PlcCommAddressDerivation.Dynamic, PlcCommAddressDerivation.Dynamic)]
        [InlineData("3.5.3.0", PlcCommAddressDerivation.UseTcpIpConnectionDataOfKnownDevice, PlcCommAddressDerivation.UseTcpIpConnectionDataOfKnownDevice)]
        [InlineData("3.5.3.0", PlcCommAddressDerivation.FromApplication, PlcCommAddressDerivation.FromApplication)]
        public void StoredForAnOlderVersionTheAddressTypeIsDowngraded(string version, PlcCommAddressDerivation stored, PlcCommAddressDerivation read)
        {
            var settings = new Settings();
            ((CommunicationObject)settings.Communication).AddressDerivationType = stored;

            var back = ObjectArchive.Reload<Settings>(ObjectArchive.Store(settings, version == null ? null : new Version(version)));

            Assert.Equal(read, ((CommunicationObject)back.Communication).AddressDerivationType);
        }

        [Fact]
        public void MissingEntriesReadAsTheirDefaults()
        {
            var settings = new Settings { ApplicationGuid = Guid.NewGuid(), PointerSize = 8 };
            settings.DownloadIds.Set(Guid.NewGuid(), Guid.NewGuid());
            var c = (CommunicationObject)settings.Communication;
            c.AddressDerivationType = PlcCommAddressDerivation.Dynamic;
            c.DynSettingVarName = "GVL.stConnection";
            c.TCPConnectionIPAddressAndPort = "127.0.0.1:11740";
            ArchivedObject archived = ObjectArchive.Write(settings);
            var communication = (ArchivedObject)archived["Communication"];
            foreach (string entry in new[] { "AddrType", "DynSettingVarName", "TcpAddr" })
                Assert.True(communication.Entries.Remove(entry));
            Assert.True(archived.Entries.Remove("PointerSize") && archived.Entries.Remove("DownloadIds"));

            var back = (Settings)ObjectArchive.Read(archived);

            var b = (CommunicationObject)back.Communication;
            Assert.Equal((PlcCommAddressDerivation.Address, "", null), (b.AddressDerivationType, b.DynSettingVarName, b.TCPConnectionIPAddressAndPort));
            Assert.Equal((0, Guid.Empty), (back.PointerSize, back.DownloadIds.CodeGuid));
            Assert.True(back.DownloadIds.UpToDate);
        }

        [Theory]
        [InlineData("0A1B 2C3D", 0x0A1B2C3Du, "1.2.3.4", 0x01020304u)]
        [InlineData("ff00 00ff", 0xFF0000FFu, "255.0.0.255", 0xFF0000FFu)]
        [InlineData("0A1B2C3D", 0u, "1.2.3", 0u)]
        [InlineData("0A1B 2C3G", 0u, "1.2.3.256", 0u)]
        [InlineData("0A1B  2C3D", 0u, "1.2.x.4", 0u)]
        public void TargetIdAndVersionAsNumbers(string id, uint idNumber, string version, uint versionNumber)
        {
            var c = new CommunicationObject { NetworkScanTargetId = id, NetworkScanTargetVersion = version };
            Assert.Equal((idNumber, versionNumber), (c.TargetIdAsNumber, c.TargetVersionAsNumber));
        }
    }
}
