/*
 * Bit flags, one bit each, so several errors combine by OR; No_Error is zero.
 */
using System;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    [Flags]
    enum ApplicationV3DataModelBuilderError : System.UInt32
    {
        No_Error = 0x00,
        NoCompileContext = 0x01,
        WrongCodeOrDataGuid = 0x02,
        NoAddressInfoError = 0x04	
    }
}
