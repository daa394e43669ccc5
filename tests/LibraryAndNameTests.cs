/*
 * Checks the library placeholder this provider resolves and the display name it builds from its
 * settings. Only the DatasourceAppV3 placeholder resolves, filling the namespace and info out
 * values; other or null names give null. The dynamic name shows either the current project or the
 * other project's path, followed by the application path.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LibraryAndNameTests
    {
        [Fact]
        public void ResolvesOnlyTheDatasourcePlaceholder()
        {
            var resolution = new DataSourcesAppV3SecondLevelResolution();
            string ns, info;
            Assert.Equal("Datasource ApplicationV3 Access, 4.7.0.0 (ELREVIA)",
                resolution.ResolvePlaceholder(null, Guid.Empty, "DatasourceAppV3", null, out ns, out info));
            Assert.Equal("DatasourceAppV3", ns);
            Assert.False(string.IsNullOrEmpty(info));
            Assert.Equal("Datasource ApplicationV3 Access, 4.7.0.0 (ELREVIA)",
                resolution.ResolvePlaceholder(null, Guid.Empty, "DatasourceAppV3", null, out ns));
            // Any other name, or null, resolves to nothing and sets the namespace to null.
            Assert.Null(resolution.ResolvePlaceholder(null, Guid.Empty, "Other", null, out ns, out info));
            Assert.Null(ns);
            Assert.Null(resolution.ResolvePlaceholder(null, Guid.Empty, null, null, out ns));

            // The provider needs exactly one library, given by placeholder rather than a fixed
            // library.
            var library = new Provider().NecessaryLibraryInfos.Single();
            Assert.IsType<PlaceholderLibraryInfo>(library);
            Assert.Equal("DatasourceAppV3", ((IPlaceholderLibraryInfo)library).PlaceholderName);
        }

        [Fact]
        public void DynamicNameShowsProjectAndApplication()
        {
            var provider = new Provider();
            var settings = (Settings)provider.CreateSettings();
            settings.ApplicationPath = "Device.App";
            Assert.Equal("ELREVIA ApplicationV3 (current project): Device.App", provider.GetDynamicName(settings));

            // Reading another project puts its path in the parentheses instead of current project.
            settings.ApplicationFromCurrentProject = false;
            settings.OtherProjectPath = "/path/Other.project";
            Assert.Equal("ELREVIA ApplicationV3 (/path/Other.project): Device.App", provider.GetDynamicName(settings));
            Assert.Throws<ArgumentNullException>(() => provider.GetDynamicName(null));
        }
    }
}
