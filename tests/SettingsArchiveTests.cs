/*
 * Stores the provider's Settings through ObjectArchive and reads them back, then checks that every
 * stored value survives the round trip. The tests cover a plain Store/Reload, a Clone, a Store for
 * an older version and an archive with entries removed. Most tests begin with Start and Create to
 * get the example project. DownloadIds.UpToDate is checked after each round trip, and after a
 * clone whose original is moved to another application. CommunicationObject turns the network scan
 * target id and version into numbers, and the last test checks that conversion.
 */
using System;
using System.Linq;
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
        public void StoresAndReloadsTheSettings()
        {
            Start();
            var example = Create();
            Settings settings = example.Settings;
            // The browse result is thrown away; Count() makes the whole sequence be enumerated.
            // The call runs for what it leaves in settings, which Stored and the UpToDate check
            // below then read.
            new Provider().Browse(settings, null, example.ProjectHandle, example.DataSourceGuid).ToplevelVariables.Count();
            settings.OtherProjectPath = "/p/Other.project";
            // This is the relative kind of address info that Stored reads back under "GVL.st.b".
            settings.AddAddressInfo("GVL.st.b", new RelativeAddressInfo(4, 0, 2));
            CommunicationObject c = settings._Communication;
            c.AddressDerivationType = PlcCommAddressDerivation.Dynamic;
            c.DynSettingVarName = "GVL.stConnection";
            c.TargetAddress = "0301.1001";
            c.CommunicationBufferSize = 9000;
            c.UpdateWhileInStop = true;
            // Two flags are combined so that the round trip has to keep a multi-bit value, not
            // just one enum member.
            c.NetworkScanFlags = PlcCommNetworkScanSearchTypeFlags.RestrictToNetworkLocation | PlcCommNetworkScanSearchTypeFlags.SearchAll;
            c.NetworkScanNodeName = "Node";
            c.NetworkScanTargetId = "0A1B 2C3D";
            c.NetworkScanTargetVersion = "1.2.3.4";
            c.NetworkScanTargetType = 4102;
            c.NetworkScanChildOf = "Rack";
            c.TCPConnectionIPAddressAndPort = "127.0.0.1:11740";
            c.CredentialsProvision = CredentialsUserPasswordProvision.Fixed;
            c.Username = "me";

            // Store and then Reload is the same path a saved project takes, so every value set
            // above must come back from the archive.
            var back = ObjectArchive.Reload<Settings>(ObjectArchive.Store(settings));

            // Comparing one joined string checks all values at once, and a failure shows the whole
            // line of both sides.
            Assert.Equal(Stored(settings), Stored(back));
            Assert.True(back.DownloadIds.UpToDate);
        }

        // Every value the settings store, with an address info of each kind (absolute, relative, property).
        static string Stored(Settings s)
        {
            CommunicationObject c = s._Communication;
            // string.Join uses each value's ToString, so address infos and enums are compared by
            // their text.
            return string.Join("|", s.ApplicationPath, s.ApplicationGuid, s.ApplicationFromCurrentProject, s.OtherProjectPath, s.PointerSize, s.Guids.ProviderProgramGuid,
                s.DownloadIds.CodeGuid, s.DownloadIds.DataGuid, s.AddressInfoCount, s.GetAddressInfo("GVL.iCounter"), s.GetAddressInfo("GVL.st.b"), s.GetAddressInfo("GVL.Speed"),
                c.AddressDerivationType, c.DynSettingVarName, c.TargetAddress, c.CommunicationBufferSize, c.UpdateWhileInStop, c.NetworkScanFlags, c.NetworkLocation,
                c.NetworkScanNodeName, c.NetworkScanTargetId, c.NetworkScanTargetVersion, c.NetworkScanTargetType, c.NetworkScanChildOf, c.TCPConnectionIPAddressAndPort,
                c.CredentialsProvision, c.Username);
        }

        [Fact]
        public void ACloneReadsTheDownloadIdsOfItsOwnApplication()
        {
            Start();
            var example = Create();
            // App1's ids make settings that point at App1 count as up to date.
            example.Settings.DownloadIds.Set(example.App1Context.CodeId, example.App1Context.DataId);

            // The clone is taken before the original's guid changes. It keeps reading the ids for
            // App1, while the original now points at App2 and is no longer up to date.
            Settings clone = ObjectArchive.Clone(example.Settings);
            example.Settings.ApplicationGuid = example.App2Guid;

            Assert.True(clone.DownloadIds.UpToDate);
            Assert.False(example.Settings.DownloadIds.UpToDate);
        }

        [Theory]
        [InlineData("3.5.3.0", PlcCommAddressDerivation.Dynamic, PlcCommAddressDerivation.UseRealInvokeAddress)]
        [InlineData("3.5.4.0", PlcCommAddressDerivation.Dynamic, PlcCommAddressDerivation.UseUserDefinedAddress)]
        [InlineData("3.5.14.0", PlcCommAddressDerivation.Dynamic, PlcCommAddressDerivation.Dynamic)]
        [InlineData(null, PlcCommAddressDerivation.Dynamic, PlcCommAddressDerivation.Dynamic)]
        [InlineData("3.5.3.0", PlcCommAddressDerivation.UseTcpIpConnectionDataOfKnownDevice, PlcCommAddressDerivation.UseTcpIpConnectionDataOfKnownDevice)]
        public void StoredForAnOlderVersionTheAddressTypeIsDowngraded(string version, PlcCommAddressDerivation stored, PlcCommAddressDerivation read)
        {
            var settings = new Settings();
            ((CommunicationObject)settings.Communication).AddressDerivationType = stored;

            // A null row passes no version to Store instead of parsing one.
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
            // Write yields the archive as a tree of ArchivedObject entries, so entries can be
            // removed before reading. Each Remove must return true, so the test fails if an
            // entry's name changes.
            ArchivedObject archived = ObjectArchive.Write(settings);
            var communication = (ArchivedObject)archived["Communication"];
            foreach (string entry in new[] { "AddrType", "DynSettingVarName", "TcpAddr" })
                Assert.True(communication.Entries.Remove(entry));
            Assert.True(archived.Entries.Remove("PointerSize") && archived.Entries.Remove("DownloadIds"));

            var back = (Settings)ObjectArchive.Read(archived);

            var b = (CommunicationObject)back.Communication;
            // Expected defaults: the type reads Address, the variable name reads as "" and the TCP
            // address reads as null.
            Assert.Equal((PlcCommAddressDerivation.Address, "", null), (b.AddressDerivationType, b.DynSettingVarName, b.TCPConnectionIPAddressAndPort));
            Assert.Equal((0, Guid.Empty), (back.PointerSize, back.DownloadIds.CodeGuid));
            // With no DownloadIds entry, CodeGuid is Guid.Empty and the ids still count as up to
            // date.
            Assert.True(back.DownloadIds.UpToDate);
        }

        [Theory]
        [InlineData("0A1B 2C3D", 0x0A1B2C3Du, "1.2.3.4", 0x01020304u)]
        [InlineData("0A1B2C3D", 0u, "1.2.3", 0u)]
        [InlineData("0A1B 2C3G", 0u, "1.2.3.256", 0u)]
        [InlineData("0A1B2 C3D", 0u, "1.2.3.4", 0x01020304u)]
        public void TargetIdAndVersionAsNumbers(string id, uint idNumber, string version, uint versionNumber)
        {
            var c = new CommunicationObject { NetworkScanTargetId = id, NetworkScanTargetVersion = version };
            Assert.Equal((idNumber, versionNumber), (c.TargetIdAsNumber, c.TargetVersionAsNumber));
        }
    }
}
