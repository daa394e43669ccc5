using System;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
	////
	/// OurScanInfo
	/// 
	/// We need to check whether the network scan info set in the initializations subtree is valid, hence
	/// this wrapper.
	/// This wrapper's methods returns either a string or, if a required property is not initialized,
	/// an "invalid" value and then supplies a default value.
	////
	internal class OurScanInfo
	{
		internal OurScanInfo(DeviceObject.IScanInformation scanInfo)
		{
			_deviceName = scanInfo.DeviceName;
			_ipAddressAndPort = scanInfo.IPAddressAndPort;
			_targetId = new OptionalString(scanInfo.TargetID);
			_targetVersion = new OptionalString(scanInfo.TargetVersion);
			_targetType = new OptionalString(scanInfo.TargetType);
			_targetName = new OptionalString(scanInfo.TargetName);
		}

		/// <summary>
		/// Name only: the IP address and port stay null and all Target values keep their invalid
		/// defaults.
		/// </summary>
		internal OurScanInfo(String deviceName)
		{
			_deviceName = deviceName;
		}

		internal String IPAddressAndPort
		{
			get
			{
				return _ipAddressAndPort;
			}
		}

		internal String DeviceName
		{
			get
			{
				return _deviceName;
			}
		}

		internal OptionalString TargetId
		{
			get
			{
				return _targetId;
			}
		}

		internal OptionalString TargetVersion
		{
			get
			{
				return _targetVersion;
			}
		}

		internal OptionalString TargetType
		{
			get
			{
				return _targetType;
			}
		}

		internal OptionalString TargetName
		{
			get
			{
				return _targetName;
			}
		}

		readonly String _deviceName;
		readonly String _ipAddressAndPort;
		/// <summary>
		/// The defaults are invalid. The scan-information constructor replaces them with valid
		/// wrappers, even when the values it gets are null.
		/// </summary>
		readonly OptionalString _targetId = new OptionalString();
		readonly OptionalString _targetVersion = new OptionalString();
		readonly OptionalString _targetType = new OptionalString();
		readonly OptionalString _targetName = new OptionalString();
	}
}
