/*
 * Builds a tree node for a device that cannot be selected, copying its icon, name, GUID and
 * project handle from the stub. The children are not the device's direct sub-objects. The node
 * finds the first direct sub-object whose type implements IPlcLogicObject and lists that object's
 * sub-applications as fully built ApplicationProviderSourceNode instances. A device with no such
 * sub-object gets no children.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PlcLogicObject;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
  /// <summary>
  /// Represents a device node inside the ApplicationV3 ProviderSources tree
  /// </summary>
	class DeviceProviderSourceNode : ApplicationV3ProviderSourceNodeBase
	{
    /// <summary>
    /// Device object icon for source nodes
    /// </summary>
		internal static readonly Icon DEVICE_SOURCE_ICON = APEnvironment.Engine.ResourceManager.GetIcon(typeof(DeviceProviderSourceNode), "PELTELOR.ElreVia.DataSourcesProviderApplicationV3.Resources.DeviceSmall.ico");
    
    private Guid _objectGuid;
    private int _nProjectHandle;

    public DeviceProviderSourceNode(IMetaObjectStub mosDev, bool bFillChildren)
    {
      if (mosDev == null)
      {
        throw new ArgumentNullException("mosDev");
      }
      Icon icon = APEnvironment.Engine.Frame?.GetIconForObject(mosDev, false);
      Icon = icon != null ? icon : DEVICE_SOURCE_ICON;
      Name = mosDev.Name;
      _objectGuid = mosDev.ObjectGuid;
      _nProjectHandle = mosDev.ProjectHandle;
      if (bFillChildren)
      {
        FillChildren();
      }
    }

    /// <summary>
    /// ProviderSourcesNode.Selectable passes this value through, so device rows report false while
    /// the application nodes below them report true.
    /// </summary>
    public override bool Selectable
    {
      get { return false; }
    }

    private void FillChildren()
    {
      IMetaObjectStub plclogic = FindPlcLogicObject();
      if (plclogic == null)
      {
        return;
      }
      // Sub-applications are looked up under the PLC logic object's own project handle and GUID,
      // not the device's.
      foreach (IMetaObjectStub stub in Utilities.GetSubApplications(plclogic.ProjectHandle, plclogic.ObjectGuid))
      {
          Add(new ApplicationProviderSourceNode(stub, true));
      }
      
    }

    private IMetaObjectStub FindPlcLogicObject()
    {
      // Fetches the device stub again from the stored handle and GUID and walks its direct
      // sub-objects in SubObjectGuids order. Only the first match is returned, so any later PLC
      // logic object is ignored.
      foreach(Guid subObject in APEnvironment.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).SubObjectGuids)  
      {
        IMetaObjectStub stub = APEnvironment.ObjectMgr.GetMetaObjectStub(_nProjectHandle, subObject);
        // IsAssignableFrom is true for IPlcLogicObject itself and for any type that implements it.
        if (typeof(IPlcLogicObject).IsAssignableFrom(stub.ObjectType))
        {
          return stub;
        }
      }
      return null;    
      
    }
  }
}
