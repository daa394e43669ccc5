/*
 * Resolves a library placeholder name to a concrete library reference and its default namespace by
 * looking it up in a fixed table holding one entry. The six-argument overload does the work. It
 * fills the namespace and a resolution note that includes this assembly's version. The
 * five-argument overload calls it and discards the note. A null or unknown name returns null and
 * leaves both outputs null.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{D0D60036-7759-4150-B369-C0E6565CF461}")]
    public class DataSourcesAppV3SecondLevelResolution : ISecondLevelPlaceholderResolution2
    {
        /// <summary>
        /// Maps a placeholder name to a tuple of library title, version, vendor and namespace;
        /// Item1 to Item3 form the returned reference and Item4 becomes the default namespace.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, string, string, string>> _dictResolutions =
            new Dictionary<string, Tuple<string, string, string, string>>
            {
                {
                    "DatasourceAppV3",
                    new Tuple<string, string, string, string>("Datasource ApplicationV3 Access", "4.7.0.0",
                        "ELREVIA", LMC.DriverLibNamespace)
                }
            };

        public string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver,
            string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace, out string stResolutionInfo)
        {
            // Both outputs are cleared first, so each early return below hands back null for them.
            stDefaultNamespace = null;
            stResolutionInfo = null;
            // Needed because Dictionary.TryGetValue throws ArgumentNullException for a null key.
            if (stPlaceholderName == null)
                return null;
            Tuple<string, string, string, string> tuple;
            if (!_dictResolutions.TryGetValue(stPlaceholderName, out tuple))
                return null;
            stDefaultNamespace = tuple.Item4;
            stResolutionInfo = string.Format(Strings.LibResolutionByDataSourcesAppV3,
                GetType().Assembly.GetName().Version);
            return tuple.Item1 + ", " + tuple.Item2 + " (" + tuple.Item3 + ")";
        }

        public string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver,
            string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace)
        {
            string resolutionInfo;
            return ResolvePlaceholder(tarset, typeGuidFirstLevelResolver, stPlaceholderName, stDefaultLibrary, out stDefaultNamespace, out resolutionInfo);
        }
    }
}
