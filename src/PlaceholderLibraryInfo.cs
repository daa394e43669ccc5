/*
 * Describes the one library the provider requires. It gives the placeholder and library name, a
 * fixed default resolution and insertion as a system library. Provider.NecessaryLibraryInfos hands
 * out a fresh instance each time.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DataSourcesObject.Provider;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    public class PlaceholderLibraryInfo : IPlaceholderLibraryInfo
    {
        public PlaceholderLibraryInfo()
        {
        }

        public string DefaultResolution
        {
            get
            {
                return "Datasource ApplicationV3 Access, 3.5.9.0 (Example Automation GmbH)";
            }
        }

        public bool InsertAsSystemLibrary
        {
            get
            {
                return true;
            }
        }

        public string LibraryName
        {
            get
            {
                return "DatasourceAppV3";
            }
        }

        public string PlaceholderName
        {
            get
            {
                // Matches the key in the second-level resolution table, which is how this
                // placeholder gets resolved there.
                return "DatasourceAppV3";
            }
        }

        public Guid ResolverGuid
        {
            get
            {
                return Guid.Empty;
            }
        }
    }
}
