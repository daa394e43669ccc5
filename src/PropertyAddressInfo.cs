/*
 * Carries six integers for a property's address, named for the area and get and set offsets of the
 * property, the area and offset of the instance, and a size. The values are set once through the
 * constructor and are only read after that, through the properties or ToString. Attributes give
 * each field a serialization name and mark it for copying by value when the object is duplicated.
 */
using deviceobject = PELTELOR.ElreVia.DeviceObject;
using core = PELTELOR.ElreVia.Core;
using objects = PELTELOR.ElreVia.Core.Objects;
using languagemodel = PELTELOR.ElreVia.Core.LanguageModel;
using providerv3 = PELTELOR.ElreVia.DataSourcesObject.Provider;
using componentmodel = PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
	[componentmodel.TypeGuid("{2B916423-7C78-4DA2-AB83-4F1146BA1AB2}")]	
	[core.StorageVersion("3.5.10.0")]
	public class PropertyAddressInfo : objects.GenericObject2, languagemodel.IPropertyAddressInfo
	{
		/// <summary>
		/// The serialization name is given explicitly and is separate from the field name;
		/// DuplicationMethod.Value copies the integer as it is.
		/// </summary>
		[objects.DefaultSerialization("AreaProperty"), core.StorageVersion("3.5.10.0"), objects.DefaultDuplication(objects.DuplicationMethod.Value)]
		private int _iAreaProperty;

		[objects.DefaultSerialization("OffsetGet"), core.StorageVersion("3.5.10.0"), objects.DefaultDuplication(objects.DuplicationMethod.Value)]
		private int _iOffsetGet;
	
		[objects.DefaultSerialization("OffsetSet"), core.StorageVersion("3.5.10.0"), objects.DefaultDuplication(objects.DuplicationMethod.Value)]
		private int _iOffsetSet;

		[objects.DefaultSerialization("AreaInstance"), core.StorageVersion("3.5.10.0"), objects.DefaultDuplication(objects.DuplicationMethod.Value)]
		private int _iAreaInstance;

		[objects.DefaultSerialization("OffsetInstance"), core.StorageVersion("3.5.10.0"), objects.DefaultDuplication(objects.DuplicationMethod.Value)]
		private int _iOffsetInstance;

		[objects.DefaultSerialization("Size"), core.StorageVersion("3.5.10.0"), objects.DefaultDuplication(objects.DuplicationMethod.Value)]
		private int _iSize;

		/// <summary>
		/// Leaves all six values at zero.
		/// </summary>
		public PropertyAddressInfo()
		{
		}

		/// <summary>
		/// Arguments follow the field order: property area, get offset, set offset, instance area,
		/// instance offset, size. No range checks are made, so negative values are kept.
		/// </summary>
		public PropertyAddressInfo(int iAreaProperty, int iOffsetGet, int iOffsetSet, int iAreaInstance, int iOffsetInstance, int iSize)
		{
			_iAreaProperty = iAreaProperty;
			_iOffsetGet = iOffsetGet;
			_iOffsetSet = iOffsetSet;
			_iAreaInstance = iAreaInstance;
			_iOffsetInstance = iOffsetInstance;
			_iSize = iSize;
		}

		/// <summary>
		/// All six properties are read-only, so the constructor is their only setter.
		/// </summary>
		public int AreaProperty
		{
			get
			{
				return _iAreaProperty;
			}
		}

		public int OffsetGet
		{
			get
			{
				return _iOffsetGet;
			}
		}

		public int OffsetSet
		{
			get
			{
				return _iOffsetSet;
			}
		}

		public int AreaInstance
		{
			get
			{
				return _iAreaInstance;
			}
		}

		public int OffsetInstance
		{
			get
			{
				return _iOffsetInstance;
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
		/// Example: new PropertyAddressInfo(1, 2, 3, 4, 5, 6) gives "AreaProperty: 1, OffsetGet: 2,
		/// OffsetSet: 3, AreaInstance: 4, OffsetInstance: 5, Size: 6".
		/// </summary>
		public override string ToString()
		{
			return "AreaProperty: " + AreaProperty.ToString() +
					", OffsetGet: " + OffsetGet.ToString() +
					", OffsetSet: " + OffsetSet.ToString() +
					", AreaInstance: " + AreaInstance.ToString() +
					", OffsetInstance: " + OffsetInstance.ToString() +
					", Size: " + Size.ToString();
		}
	}
}
