/*
 * Holds two fixed GUIDs, named EditUndo and EditRedo, available to code in this assembly.
 */
using System;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    static class Guids
    {
        internal static readonly Guid EditUndo = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
        internal static readonly Guid EditRedo = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
    }
}
