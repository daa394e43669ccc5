namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    /// <summary>
    /// The type of the restriction.
    /// </summary>
    public enum NetworkLocationType : int
    {
        /// <summary>
        /// Application / plc logic must be a direct child of the device,
        /// this device may or may not be multi-address device.
        /// </summary>
        DirectChildOfPlc = 0,
        /// <summary>
        /// Application / plc logic must be on a address device,
        /// but may be multi address or not. 
        /// </summary>
        DirectChildOfAddress = 1,
        /// <summary>
        /// Application / plc logic may be a direct child of a device or may be on an address object.
        /// </summary>
        DirectChildOfPlcOrAddress = 2,
    }
}
