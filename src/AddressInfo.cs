/*
 * Holds fixed address descriptions for variables as plain value objects. AbsoluteAddressInfo
 * carries an area, a byte offset, a bit offset and a size. RelativeAddressInfo carries the same
 * values without the area. Both are persisted through the field attributes, are filled only by
 * their constructors, and expose read-only properties, so a value does not change after
 * construction.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using System;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    [TypeGuid("{5C3E358D-9EE3-41A0-9513-AEC69F1B72C5}")]
    [StorageVersion("3.5.10.0")]
    public class AbsoluteAddressInfo : GenericObject2, IAbsoluteAddressInfo
    {
        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("Area")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private int _iArea;

        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("Offset")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private int _iOffset;

        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("BitOffset")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private byte _byBitOffset;

        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("Size")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private int _iSize;

        /// <summary>
        /// Leaves area, offset, bit offset and size at zero.
        /// </summary>
        public AbsoluteAddressInfo() : base()
        {
        }

        /// <summary>
        /// Stores the four values unchanged; no argument is checked or adjusted.
        /// </summary>
        public AbsoluteAddressInfo(int iArea, int iOffset, byte byBitOffset, int iSize)
        {
            _iArea = iArea;
            _iOffset = iOffset;
            _byBitOffset = byBitOffset;
            _iSize = iSize;
        }

        public int Area
        {
            get
            {
                return _iArea;
            }
        }

        public int Offset
        {
            get
            {
                return _iOffset;
            }
        }

        public byte BitOffset
        {
            get
            {
                return _byBitOffset;
            }
        }

        public int Size
        {
            get
            {
                return _iSize;
            }
        }
        /// <summary>
        /// Formats all four values; for example, area 1, offset 16, bit offset 3 and size 1 give
        /// "Area: 1, Offset: 16, BitOffset: 3, Size: 1".
        /// </summary>
        public override string ToString()
        {
            return "Area: " + this.Area + ", Offset: " + this.Offset + ", BitOffset: " + this.BitOffset + ", Size: " + this.Size;
        }
    }




    /// <summary>
    /// Has the same layout as AbsoluteAddressInfo without the area; each of its fields declares
    /// zero as its stored default.
    /// </summary>
    [TypeGuid("{139AE841-CD18-4FB0-B495-93D874E8000E}")]
    [StorageVersion("3.5.10.0")]
    public class RelativeAddressInfo : GenericObject2, ICompoAddressInfo
    {
        [StorageVersion("3.5.10.0")]
        [StorageDefaultValue(0)]
        [DefaultSerialization("Offset")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private int _iOffset;

        [StorageVersion("3.5.10.0")]
        [StorageDefaultValue((Byte)0)]
        [DefaultSerialization("BitOffset")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private byte _byBitOffset;

        [StorageVersion("3.5.10.0")]
        [StorageDefaultValue(0)]
        [DefaultSerialization("Size")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private int _iSize;

        public RelativeAddressInfo() : base()
        {
        }

        public RelativeAddressInfo(int iOffset, byte byBitOffset, int iSize)
        {
            _iOffset = iOffset;
            _byBitOffset = byBitOffset;
            _iSize = iSize;
        }

        public int Offset
        {
            get
            {
                return _iOffset;
            }
        }

        /// <summary>
        /// The stored byte is widened to int here, so the value stays within 0..255.
        /// </summary>
        public int BitOffset
        {
            get
            {
                return _byBitOffset;
            }
        }

        public int Size
        {
            get
            {
                return _iSize;
            }
        }
        /// <summary>
        /// Uses the same format as the absolute form minus the area part, e.g. "Offset: 4,
        /// BitOffset: 0, Size: 2".
        /// </summary>
        public override string ToString()
        {
            return "Offset: " + Offset + ", BitOffset: " + BitOffset + ", Size: " + Size;
        }

        #region ICompoAddressInfo
        /// <summary>
        /// There is no base address to return: any read throws NotSupportedException, so callers
        /// must not follow Base on this type.
        /// </summary>
        public IAddressInfo Base
        {
            get { throw new NotSupportedException(); }
        }
        #endregion
    }
}
