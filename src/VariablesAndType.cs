/*
 * Builds the provider's in-memory type model. Variables pair a name with a data type, and data
 * types are scalars, structures, arrays or enumerations that share a name and byte size through
 * BaseDataType. Scalar sizes come from a fixed name table or from the length inside STRING(n) and
 * WSTRING(n). Array sizes are the element size multiplied by every dimension's extent.
 * Enumerations build their base type as a scalar from its name, and structures keep members in the
 * order Add is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using IVariable = PELTELOR.ElreVia.DataSourcesObject.Provider.IVariable;
using IDataType = PELTELOR.ElreVia.DataSourcesObject.Provider.IDataType;
using IArrayDimension = PELTELOR.ElreVia.DataSourcesObject.Provider.IArrayDimension;
using IArrayType = PELTELOR.ElreVia.DataSourcesObject.Provider.IArrayType;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    /// <summary>
    /// Pairs a name with its type; every variable reports BrowseAccess.All whatever its type.
    /// </summary>
    internal class Variable : IVariable
    {
        private string _name;
        private IDataType _type;
        private bool _bImplicitlyAdded;

        internal Variable(string name, IDataType type) : this(name, type, false)
        {
        }
        /// <summary>
        /// The two-argument constructor passes false for the implicitly-added flag.
        /// </summary>
        internal Variable(string name, IDataType type, bool bImplicitlyAdded)
        {
            _name = name;
            _type = type;
            _bImplicitlyAdded = bImplicitlyAdded;
        }

        //IVariable interface
        public string Name
        {
            get
            {
                return _name;
            }
        }
        public IDataType Type
        {
            get
            {
                return _type;
            }
        }
        public BrowseAccess MaximalAccess
        {
            get
            {
                return BrowseAccess.All;
            }
        }
        public bool ImplicitlyAdded
        {
            get
            {
                return _bImplicitlyAdded;
            }
        }
    }

    /// <summary>
    /// Shares name and size across all kinds; the size setter is internal so ArrayType can replace
    /// the size it passed to this constructor with its computed total.
    /// </summary>
    internal abstract class BaseDataType : IDataType
    {
        private string _name;
        private int _iSize;
        protected BaseDataType(string name, int iSize)
        {
            _name = name;
            _iSize = iSize;
        }

        //IDataType interface
        public string Name
        {
            get
            {
                return _name;
            }
        }
        public int Size
        {
            get
            {
                return _iSize;
            }
            internal set
            {
                _iSize = value;
            }
        }
    }

    internal class ScalarType : BaseDataType
    {
        private static Dictionary<string, int> s_scalarTypes = new Dictionary<string, int>();

        /// <summary>
        /// The base size is looked up from name, e.g. "DINT" gives 4 whatever iSize holds.
        /// </summary>
        internal ScalarType(string name, int iSize) : base(name, GetSizeOfScalarType(name))
        {
        }

        private static int GetSizeOfScalarType(string stTypeName)
        {
            #region ScalarType fill up sizes of scalar types
            // The shared static table is filled on first use, while it is still empty, and reused
            // by every later lookup.
            if (s_scalarTypes.Count == 0)
            {
                s_scalarTypes.Add("BOOL", 1);
                s_scalarTypes.Add("BIT", 1);
                s_scalarTypes.Add("BYTE", 1);
                s_scalarTypes.Add("WORD", 2);
                s_scalarTypes.Add("DWORD", 4);
                s_scalarTypes.Add("LWORD", 8);
                s_scalarTypes.Add("SINT", 1);
                s_scalarTypes.Add("INT", 2);
                s_scalarTypes.Add("DINT", 4);
                s_scalarTypes.Add("LINT", 8);
                s_scalarTypes.Add("USINT", 1);
                s_scalarTypes.Add("UINT", 2);
                s_scalarTypes.Add("UDINT", 4);
                s_scalarTypes.Add("ULINT", 8);
                s_scalarTypes.Add("REAL", 4);
                s_scalarTypes.Add("LREAL", 8);
                s_scalarTypes.Add("STRING", 81);
                s_scalarTypes.Add("WSTRING", 162);
                s_scalarTypes.Add("ENUM", 4);
                s_scalarTypes.Add("DATE", 4);
                s_scalarTypes.Add("LDATE", 8);
                s_scalarTypes.Add("TIME", 4);
                s_scalarTypes.Add("LTIME", 8);
                s_scalarTypes.Add("TIME_OF_DAY", 4);
                s_scalarTypes.Add("TIMEOFDAY", 4);
                s_scalarTypes.Add("TOD", 4);
                s_scalarTypes.Add("DT", 4);
                s_scalarTypes.Add("DATE_AND_TIME", 4);
                s_scalarTypes.Add("DATEANDTIME", 4);
                s_scalarTypes.Add("POINTER", 4); // always? no way to get the real pointer size currently..
                s_scalarTypes.Add("REFERENCE", 4);// always? no way to get the real pointer size currently..
                s_scalarTypes.Add("LTIME_OF_DAY", 8);
                s_scalarTypes.Add("LTOD", 8);
                s_scalarTypes.Add("LDT", 8);
                s_scalarTypes.Add("LDATE_AND_TIME", 8);
            }
            #endregion

            int iStrLen;
            // Sized strings take their length from the text between the parentheses: "STRING(20)"
            // splits into "STRING" and "20", giving 20 + 1 = 21 bytes. A non-numeric length falls
            // through to the table lookup.
            if (stTypeName.StartsWith("STRING(") && Int32.TryParse(stTypeName.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries)[1], out iStrLen))
            {
                return iStrLen + 1;
            }
            // "WSTRING(20)" gives 20 * 2 + 2 = 42 bytes.
            if (stTypeName.StartsWith("WSTRING(") && Int32.TryParse(stTypeName.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries)[1], out iStrLen))
            {
                return iStrLen * 2 + 2;
            }

            // The lookup is exact and case-sensitive, so a name missing from the table, such as
            // "int", throws KeyNotFoundException.
            return s_scalarTypes[stTypeName];
        }
    }

    /// <summary>
    /// Keeps the size it is given; its members and base type are only recorded and do not change
    /// that size.
    /// </summary>
    internal class Structure : BaseDataType, IStructuredType2
    {
        private IDataType _baseType;
        private List<IVariable> _variables = new List<IVariable>();
        private string _baseTypeName = String.Empty;

        internal Structure(string name, string baseTypeName, IDataType baseType, int iSize) : base(name, iSize)
        {
            _baseTypeName = baseTypeName;
            _baseType = baseType;
        }

        /// <summary>
        /// Members are appended in call order with duplicates kept, and MemberCount counts them
        /// all.
        /// </summary>
        internal void Add(IVariable var)
        {
            _variables.Add(var);
        }

        public IEnumerable<IVariable> Members
        {
            get
            {
                return _variables;
            }
        }

        public int MemberCount
        {
            get
            {
                return _variables.Count;
            }
        }
        public string BaseTypeName
        {
            get
            {
                return _baseTypeName;
            }
        }

        public IDataType BaseType
        {
            get
            {
                return _baseType;
            }
        }
    }

    internal class ArrayType : BaseDataType, IArrayType
    {
        private IDataType _baseDataType;
        private int _iMemberCount;
        internal ArrayType(string name, int iSize, IDataType baseDataType, PELTELOR.ElreVia.Core.LanguageModel.IArrayDimension[] dimensions, IScope scope) : base(name, iSize)
        {
            _arrayDimension = new List<ArrayDimension>();
            _baseDataType = baseDataType;
            int iElementSize = _baseDataType.Size;

            bool bOK;
            // Each extent is upper - lower + 1, and the element size is multiplied by every
            // extent: a base size of 2 with dimensions 1..10 and 0..2 gives 2 * 10 * 3 = 60 bytes.
            foreach (PELTELOR.ElreVia.Core.LanguageModel.IArrayDimension ddim in dimensions)
            {
                int iDimLowerBound = ddim.LowerBorderInt(out bOK, scope);
                int iDimUpperBound = ddim.UpperBorderInt(out bOK, scope);
                _arrayDimension.Add(new ArrayDimension(iDimLowerBound, iDimUpperBound));
                iElementSize = iElementSize * (iDimUpperBound  - iDimLowerBound + 1);
            }
            // The member count is the product of the same extents, 10 * 3 = 30 in that example;
            // with no dimensions it stays 0 and the size stays the base size.
            _iMemberCount = 0;
            foreach (ArrayDimension ddim in _arrayDimension)
            {
                if (_iMemberCount == 0)
                {
                    _iMemberCount = ddim.UpperBound - ddim.LowerBound + 1;
                }
                else
                {
                    _iMemberCount = ((ddim.UpperBound - ddim.LowerBound + 1) * _iMemberCount);
                }
            }

            // This overwrites the iSize given to the constructor with the computed total.
            Size = iElementSize;
        }

        List<ArrayDimension> _arrayDimension;

        //IArrayType interface
        public IDataType Base
        {
            get
            {
                return _baseDataType;
            }
        }
        public IArrayDimension[] Dimensions
        {
            get
            {
                // Returns a new array on each read, while the dimension objects inside are the
                // stored ones.
                return _arrayDimension.ToArray();
            }
        }

        #region IStructuredType interface
        /// <summary>
        /// Array elements are not listed as members and reading this throws NotSupportedException;
        /// MemberCount, Base and Dimensions describe the array instead.
        /// </summary>
        public IEnumerable<IVariable> Members
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        public int MemberCount
        {
            get
            {
                return _iMemberCount;
            }
        }
        #endregion
    }

    /// <summary>
    /// CurrentPos starts at the lower bound and can be set to any value; nothing here keeps it
    /// within the bounds.
    /// </summary>
    internal class ArrayDimension : IArrayDimension
    {
        int _iLowerBound;
        int _iUpperBound;
        int _iCurrentPos;

        public ArrayDimension(int iLowerBound, int iUpperBound)
        {
            _iLowerBound = iLowerBound;
            _iUpperBound = iUpperBound;
            _iCurrentPos = _iLowerBound;
        }
        public int UpperBound
        {
            get
            {
                return _iUpperBound;
            }
        }
        public int LowerBound
        {
            get
            {
                return _iLowerBound;
            }
        }
        public int CurrentPos
        {
            get
            {
                return _iCurrentPos;
            }
            set
            {
                _iCurrentPos = value;
            }
        }
        /// <summary>
        /// Counts both ends inclusively, e.g. bounds -2..3 give 3 + 1 - (-2) = 6.
        /// </summary>
        public int Elements
        {
            get
            {
                return _iUpperBound + 1 - _iLowerBound;
            }
        }
    }
    /// <summary>
    /// Stores the values as given; ValueCount returns the count passed in, not the length of the
    /// values array.
    /// </summary>
    internal class EnumType : BaseDataType, IEnumerationType
    {
        private readonly string _stBaseTypeName;
        private readonly int _iCount;
        private readonly EnumValue[] _values;
        private readonly IDataType _baseType;

        public EnumType(string stName, int iCount, EnumValue[] values, string stBaseTypeName, int iSize) : base(stName, iSize)
        {
            _stBaseTypeName = stBaseTypeName;
            _iCount = iCount;
            _values = values;
            // The base type's size comes from the scalar table for stBaseTypeName, not from iSize,
            // and a base name missing from that table throws here.
            _baseType = new ScalarType(stBaseTypeName, iSize);
        }
        #region IEnumerationType Members
        public string BaseTypeName
        {
            get
            {
                return _stBaseTypeName;
            }
        }
        public IEnumerable<IEnumerationValue> Enumerations
        {
            get
            {
                return _values;
            }
        }
        public int ValueCount
        {
            get
            {
                return _iCount;
            }
        }

        public IDataType BaseType
        {
            get
            {
                return _baseType;
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds a name with its numeric value as a long.
    /// </summary>
    internal class EnumValue : IEnumerationValue
    {
        private readonly long _value;
        private readonly string _name;

        public EnumValue(long value, string name)
        {
            _value = value;
            _name = name;
        }
        #region IEnumerationValue Members
        public string Name
        {
            get
            {
                return _name;
            }
        }
        public long Value
        {
            get
            {
                return _value;
            }
        }
        #endregion

    }
}
