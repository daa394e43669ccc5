/*
 * Pairs a string with a flag that tells whether it was supplied. The one-argument constructor
 * marks it valid even when the string is null; the parameterless one leaves it invalid with a null
 * value.
 */
using System;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    internal class OptionalString
    {
        internal OptionalString(String value)
        {
            _value = value;
            _valid = true;
        }

        internal OptionalString()
        {
            _value = null;
            _valid = false;
        }

        internal String Value
        {
            get
            {
                return _value;
            }
        }

        internal Boolean Valid
        {
            get
            {
                return _valid;
            }
        }

        private readonly String _value;
        private readonly Boolean _valid;
    }
}
