/*
 * Builds a selectable tree node for an application object, taking its icon, name, GUID and project
 * handle from the given stub. The icon comes from the engine frame when one is available and
 * otherwise falls back to the embedded ApplicationSmall icon. When bFillChildren is true, a child
 * node is added for each sub-application that Utilities.GetSubApplications returns for this
 * object. Each child is built the same way, so one call builds the whole subtree.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
  /// <summary>
  /// Represents an application node inside the ApplicationV3 ProviderSources tree
  /// </summary>
	class ApplicationProviderSourceNode : ApplicationV3ProviderSourceNodeBase
	{
        /// <summary>
        /// Application object icon for source nodes
        /// </summary>
		internal static readonly Icon APPLICATION_SOURCE_ICON = APEnvironment.Engine.ResourceManager.GetIcon(typeof(ApplicationProviderSourceNode), "PELTELOR.ElreVia.DataSourcesProviderApplicationV3.Resources.ApplicationSmall.ico");
    
    private Guid _objectGuid;
    private int _nProjectHandle;

    public ApplicationProviderSourceNode(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mosApp, bool bFillChildren)
    {
      if (mosApp == null)
      {
        throw new ArgumentNullException("mosApp");
      }
      Icon icon = APEnvironment.Engine.Frame?.GetIconForObject(mosApp, false);
      Icon = icon != null ? icon : APPLICATION_SOURCE_ICON;
      Name = mosApp.Name;
      _objectGuid = mosApp.ObjectGuid;
      _nProjectHandle = mosApp.ProjectHandle;
      if (bFillChildren)
      {
        FillChildren();
      }      
    }

    public override bool Selectable
    {
      get { return true; }
    }

    public Guid ApplicationGuid
    {
      get { return _objectGuid; }
    }

    public int ProjectHandle
    {
      get { return _nProjectHandle; }
    }

    private void FillChildren()
    {
        // Each child is created with bFillChildren true, so building one node also builds all of
        // its descendants during construction.
        var apps = Utilities.GetSubApplications(_nProjectHandle, _objectGuid);
        foreach (PELTELOR.ElreVia.Core.Objects.IMetaObjectStub stub in apps)
        {
            Add(new ApplicationProviderSourceNode(stub, true));
        }
    }
  }
}
