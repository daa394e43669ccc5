/*
 * Holds the communication settings of a PLC data source as a persistent object. These cover the
 * target address and how that address is derived, network-scan criteria, buffer size, a TCP
 * endpoint, a dynamic-setting variable name and user/password credentials. The object framework
 * serializes and deep-copies each private field by key, and the public interface properties read
 * and write those same fields. The network location and address derivation are stored as long
 * through private conversion properties. BeforeSerialize may rewrite the address derivation before
 * the base class writes the archive.
 */
using System;
using System.Globalization;

using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.DeviceIdentification;
using PELTELOR.ElreVia.OnlineWin;
using PELTELOR.ElreVia.ObjectsWin;
using PELTELOR.ElreVia.PlcLogicEngine;
using PELTELOR.ElreVia.Engine;
using PELTELOR.ElreVia.DataSourcesProviderPlugin;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.Core.Runtime;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.NumberConversion;
using PELTELOR.ElreVia.DeviceObjectAdditionalBrowseInfo;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.TargetSettings;


namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
	#region Communication Object

	[TypeGuid("{732B4E00-4A0A-471B-98AD-B7A88E06F953}")]
	[StorageVersion("3.5.10.0")]
	public class CommunicationObject : GenericObject2, 
		IPlcDataSourceCommunication3, IPlcDataSourceCommunication2, IPlcDataSourceCommunication,
		IProviderCredentialsUserPassword, IProviderCredentials, IDataSourceCommunication
	{
		#region Members

		/// <summary>
		/// Integer target type matched by a network scan, exposed as NetworkScanTargetType.
		/// </summary>
		[DefaultSerialization("TargetType")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.10.0")]
		int _nTargetType = 0;

		/// <summary>
		/// Raw bits of PlcCommNetworkScanSearchTypeFlags; the NetworkScanFlags setter stores them
		/// and derives _nwLocationType from them in the same step.
		/// </summary>
		[DefaultSerialization("SearchFlags")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.10.0")]
		uint _uiNetworkScanFlags;

		[DefaultSerialization("UpdateInStopMode")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.10.0")]
		bool _bUpdateWhileStopped = false;

		/// <summary>
		/// Persisted under NetworkLocationType by SerializeNetworkLocation; otherwise it is
		/// assigned only by the NetworkScanFlags setter.
		/// </summary>
		NetworkLocationType _nwLocationType;

		[DefaultSerialization("TcpAddr")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.10.0")]
		[StorageDefaultValue(null)]
		string _tcpAddress = null;

		/// <summary>
		/// Assigned in the constructor and by deserialization under Credentials; the credential
		/// properties below all forward to it.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("Credentials")]
		[StorageVersion("3.5.10.0")]
		IProviderCredentialsUserPassword _credentials;

		// Dummy to read older projects:

		[DefaultSerialization("ServiceBufferSize")]
		[StorageVersion("3.5.10.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private int StorageDummy2 { get { return 0; } set { } }

		/// <summary>
		/// Values read under this key and under ServiceBufferSize are discarded, and writing stores
		/// false or 0, so archives holding these keys load without a real field behind them.
		/// </summary>
		[DefaultSerialization("LoginDevice")]
		[StorageVersion("3.5.10.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private bool StorageDummy1 { get { return false; } set { } }

		/// <summary>
		/// Converts through int, so a stored long outside the int range is truncated before the
		/// enum cast; 0x100000001 becomes 1.
		/// </summary>
		[DefaultSerialization("NetworkLocationType")]
		[StorageVersion("3.5.10.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private long SerializeNetworkLocation
		{
			get 
			{
				return (long)_nwLocationType;
			}
			set 
			{
				_nwLocationType = (NetworkLocationType)(int)value;
			}
		}

		/// <summary>
		/// Carries _addressSource, which has no serialization attribute of its own, under the
		/// AddrType key, with 3L declared as its default value.
		/// </summary>
		[DefaultSerialization("AddrType")]
		[StorageVersion("3.5.10.0")]
		[StorageDefaultValue(3L)]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private long SerializeAddressSourceType
		{
			get
			{
				return (long)_addressSource; 
			}
			set
			{
				_addressSource = (PlcCommAddressDerivation)(int)value;
			}
		}

		/// <summary>
		/// The address derivation must be adjusted before base.BeforeSerialize writes the fields,
		/// otherwise the unadjusted value is stored.
		/// </summary>
		public override void BeforeSerialize(IArchiveVersionInfo info)
		{
			TestAddrTypeCompatibility(info);
			base.BeforeSerialize(info);
		}

		private void TestAddrTypeCompatibility(IArchiveVersionInfo info)
		{
			if (info != null && _addressSource > PlcCommAddressDerivation.UseTcpIpConnectionDataOfKnownDevice)
			{
				if (Utilities.CheckObjectVersionLessThan(info, this, new Version(3, 5, 4, 0)))
				{
					_addressSource = PlcCommAddressDerivation.UseRealInvokeAddress;
				}
				else if (Utilities.CheckObjectVersionLessThan(info, this, new Version(3, 5, 14, 0)))
				{
					_addressSource = PlcCommAddressDerivation.UseUserDefinedAddress;
				}
			}
		}

		[DefaultSerialization("TargetAddr")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.10.0")]
		string _stAddress = string.Empty;

		/// <summary>
		/// Default of 50 * 1000 = 50000.
		/// </summary>
		[DefaultSerialization("InitCommBufSize")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.10.0")]
		int _initCommBufSize = 50 * 1000;

		[DefaultSerialization("NodeName")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.10.0")]
		string _stNodeName = string.Empty;

		[DefaultSerialization("TargetId")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.10.0")]
		string _stTargetId = string.Empty;

		[DefaultSerialization("TargetVersion")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.10.0")]
		string _stTargetVersion = string.Empty;

		[DefaultSerialization("NetworkChildOf")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.10.0")]
		string _stNetworkChildOf = string.Empty;

		PlcCommAddressDerivation _addressSource = PlcCommAddressDerivation.UseUserDefinedAddress;

		[DefaultSerialization("DynSettingVarName")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.5.14.0")]
		[StorageDefaultValue("")]
		string _dynSettingVarName = string.Empty;
		#endregion


		#region Constructor
		public CommunicationObject()
		{
            SerializeAddressSourceType = (long)PlcCommAddressDerivation.UseUserDefinedAddress;
			// Reading APEnvironment here builds its dependency bag on first use.
			_credentials = APEnvironment.CreateProviderCredentialsUserPassword();
		}
		#endregion


		#region Properties

		public string TargetAddress { get { return _stAddress; }
			set { _stAddress = value; }
		}

		public uint TargetIdAsNumber	
		{
			get
			{
				try
				{
					// Expects four hex pairs with a space at index 4: "12AB 34CD" yields
					// 0x12AB34CD. Any other length or layout returns 0.
					if (_stTargetId.Length != 9 || _stTargetId.IndexOf(' ') != 4)
						return 0;
					byte b1 = byte.Parse(_stTargetId.Substring(0, 2), NumberStyles.HexNumber);
					byte b2 = byte.Parse(_stTargetId.Substring(2, 2), NumberStyles.HexNumber);
					byte b3 = byte.Parse(_stTargetId.Substring(5, 2), NumberStyles.HexNumber);
					byte b4 = byte.Parse(_stTargetId.Substring(7, 2), NumberStyles.HexNumber);
					uint uli = ((uint)b1 << 24) | ((uint)b2 << 16) | ((uint)b3 << 8) | (uint)b4;
					return uli;
				}
				catch
				{
					// Parse failures such as a non-hex digit also give 0, so 0 means the ID is
					// unusable.
					return 0;
				}
			}
		}

		public uint TargetVersionAsNumber
		{
			get
			{
				try
				{
					string[] st = this._stTargetVersion.Split('.');
					if (st.Length != 4)	// we expect something like this 01.23.02.88
						return 0;
					byte b1 = byte.Parse(st[0]);
					byte b2 = byte.Parse(st[1]);
					byte b3 = byte.Parse(st[2]);
					byte b4 = byte.Parse(st[3]);
					uint uli = ((uint)b1 << 24) | ((uint)b2 << 16) | ((uint)b3 << 8) | (uint)b4;
					return uli;
				}
				catch
				{
					return 0;
				}
			}
		}

		public int InitialCommBufferSize
		{
			get { return _initCommBufSize; }
			set { _initCommBufSize = value; }
		}

		// IPlcDataSourceCommunication3

		public NetworkLocationType NetworkLocation { get { return _nwLocationType; } }

		// private & internal 

		public bool SearchByNetworkLocation
		{
			get
			{
				// True when either network-location flag is set.
				return (NetworkScanFlags & (PlcCommNetworkScanSearchTypeFlags.NetworkLocationChild |
					PlcCommNetworkScanSearchTypeFlags.NetworkLocationChildOrChildOfChild)) != 0;
			}
		}
		public bool UpdateWhileInStop 
		{
			get { return _bUpdateWhileStopped; }
			set { _bUpdateWhileStopped = value; }
		}

		public string[] PossibleSearchTypes
		{
			// A new array is built on every call.
			get { return new string[] { Strings.FirstFoundDevice, Strings.ExactlyFoundDevice }; }
		}

		internal string[] PossibleNetworkLocationTypes
		{
			get	{ return new string[] { Strings.DirectChildOfPlc, Strings.DirectChildOfAddress, Strings.DirectChildOfPlcOrAddress }; }
		}

		#endregion

		#region IPlcDataSourceCommunication Members

		/// <summary>
		/// Alias of TargetAddress.
		/// </summary>
		public string Address
		{
			get
			{
				return TargetAddress;
			}
			set
			{
				TargetAddress = value;
			}
		}

		/// <summary>
		/// Alias of InitialCommBufferSize; no range check, so zero or negative values are stored as
		/// given.
		/// </summary>
		public int CommunicationBufferSize
		{
			get
			{
				return InitialCommBufferSize;
			}
			set
			{
				InitialCommBufferSize = value;
			}
		}

		#endregion

		#region IProviderCredentials Members

		public IProviderCredentialsUserPassword Credentials
		{
			get { return _credentials; }
		}

		#endregion

        #region IDataSourceCommunication Members

		/// <summary>
		/// Values set here are only adjusted for older archives later, in BeforeSerialize.
		/// </summary>
		public PlcCommAddressDerivation AddressDerivationType
		{
			get { return _addressSource; }
			set { _addressSource = value; }
		}

		public PlcCommNetworkScanSearchTypeFlags NetworkScanFlags
		{
			get { return (PlcCommNetworkScanSearchTypeFlags)_uiNetworkScanFlags; }
			set
			{
				// Raw bits first, then the location. Child together with ChildOrChildOfChild gives
				// DirectChildOfPlcOrAddress, and ChildOrChildOfChild alone gives
				// DirectChildOfAddress. Anything else, including Child alone, gives
				// DirectChildOfPlc.
				_uiNetworkScanFlags = (uint)value;
				if ((value & PlcCommNetworkScanSearchTypeFlags.NetworkLocationChildOrChildOfChild) != 0)
				{
					if ((value & PlcCommNetworkScanSearchTypeFlags.NetworkLocationChild) != 0)
					{
						_nwLocationType = NetworkLocationType.DirectChildOfPlcOrAddress;
					}
					else
					{
						_nwLocationType = NetworkLocationType.DirectChildOfAddress;
					}
				}
				else
				{
					_nwLocationType = NetworkLocationType.DirectChildOfPlc;
				}
			}
		}

		public string NetworkScanNodeName
		{
			get { return _stNodeName; }
			set { _stNodeName = value; }
		}

		public int NetworkScanTargetType
		{
			get { return _nTargetType; }
			set { _nTargetType = value; }
		}

		public string NetworkScanTargetId
		{
			get { return _stTargetId; }
			set { _stTargetId = value; }
		}

		public string NetworkScanTargetVersion
		{
			get { return _stTargetVersion; }
			set { _stTargetVersion = value; }
		}

		public string NetworkScanChildOf
		{
			get { return _stNetworkChildOf; }
			set { _stNetworkChildOf = value; }
		}

		/// <summary>
		/// Null unless set; no format is checked.
		/// </summary>
		public string TCPConnectionIPAddressAndPort
		{
			get { return _tcpAddress; }
			set { _tcpAddress = value; }
		}

		public string DynSettingVarName
		{
			get { return _dynSettingVarName; }
			set { _dynSettingVarName = value; }
		}

		#endregion

		#region IProviderCredentialsUserPassword

		public CredentialsUserPasswordProvision CredentialsProvision
		{
			// Forwards to the same object that Credentials returns, so changes through either path
			// meet.
			get { return _credentials.CredentialsProvision; }
			set { _credentials.CredentialsProvision = value; }
		}

		public string Username
		{
			get { return _credentials.Username; }
			set { _credentials.Username = value; }
		}

		public string Password
		{
			get { return _credentials.Password; }
			set { _credentials.Password = value; }
		}
		#endregion
	}
	#endregion


}
