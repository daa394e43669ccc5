/*
 * Lets the user pick the application a data source reads from, either below a device in the
 * current project or in another project file, and records each choice as one of the host's undo
 * actions. Initialize stores the host and fills the tree. Refill builds a SettingsControlModel
 * from the candidate devices, expands it, and selects the node that matches the stored application
 * path, or else the first selectable leaf. Tree selection, the provider-type combo box and the
 * file text box each write settings through MakeModifiable and PerformUndoAction. While
 * RefreshControls pushes settings back into the controls during Reload, the _reload flag stops
 * those writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;
using componentmodel = PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DataSourcesObject.Provider;

using targetsettings = PELTELOR.ElreVia.TargetSettings;
using obj = PELTELOR.ElreVia.Core.Objects;
using vm = PELTELOR.ElreVia.Controls;
using utilities = PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
	public partial class SettingsControl : UserControl, IProviderSettingsControl
	{
		/// <summary>
		/// These are indices into _cbProviderType and must match the order in which the constructor
		/// adds its two items.
		/// </summary>
		private readonly int FROM_CURRENT_PROJECT = 0;
		private readonly int FROM_OTHER_PROJECT = 1;
		private IProviderSettingsControlHost _host;
		private Settings _settings;
		/// <summary>
		/// True only inside Reload. Handlers check it, so controls set from stored settings do not
		/// write those values back as undo actions.
		/// </summary>
		private bool _reload = false;
		/// <summary>
		/// Size after InitializeComponent. ApplyAutoScrollMinSize uses it as the starting minimum.
		/// </summary>
		private System.Drawing.Size _originalSize = System.Drawing.Size.Empty;

		public SettingsControl()
		{
			InitializeComponent();
			_comControl.SettingsControl = this;
			_cbProviderType.Items.Clear();
			_cbProviderType.Items.Add(Strings.CurrentProject);
			_cbProviderType.Items.Add(Strings.OtherProject);
			_originalSize = this.Size;
		}

		#region IProviderSettingsControl Members

		public void Initialize(IProviderSettingsControlHost host)
		{
			_comControl.Initialize(host);
			_host = host;
			_settings = host.GetSettingsToRead() as Settings;
			// Once an application path or GUID is stored, every selection control is disabled and
			// the choice can no longer be changed here; the communication control stays enabled.
			if (!string.IsNullOrEmpty(_settings.ApplicationPath) || _settings.ApplicationGuid != Guid.Empty)
			{
				_cbProviderType.Enabled = false;
				_lbProviderType.Enabled = false;
				_ttv.Enabled = false;
				_lbChooseFile.Enabled = false;
				_tbChooseFile.Enabled = false;
				_btChooseFile.Enabled = false;
			}
			UpdateProviders();
		}

		public void Reload()
		{
			try
			{
				// Because the flag is cleared in finally, an exception in RefreshControls cannot
				// leave it set, which would block every later edit.
				_reload = true;
				RefreshControls(true);
			}
			finally
			{
				_reload = false;
			}
		}

		public Control Control
		{
			get{ return this; }
		}

		internal IProviderSettingsControlHost Host
		{
			get { return _host; }
		}

		internal Settings Settings
		{
			// Asks the host on every access, so it returns the host's current settings object, not
			// the one read in Initialize.
			get { return Host.GetSettingsToRead() as Settings; }
		}

		internal bool MakeModifiable()
		{
			// Every write to settings is guarded by this check. Several callers call
			// RefreshControls when it is false, which resets the controls to the stored values.
			return _host.GetSettingsToModify() != null;
		}
		#endregion

		public void UpdateProviders()
		{
			try
			{
				// The finally makes EndUpdate run even if Refill throws.
				_ttv.BeginUpdate();
				Refill();
			}
			finally
			{
				_ttv.EndUpdate();
			}
		}

		/// <summary>
		/// Steps from the edited object to its parent, and one level further if that parent is a
		/// data sources object. If the result is a visible application, it walks up the ancestors
		/// to the first device that is not an IHiddenObject and is not hidden by an adorner.
		/// Example: object, then data sources, then application, then device gives that device's
		/// GUID. If no visible application is found, or no visible device lies above it, the result
		/// is Guid.Empty.
		/// </summary>
		private Guid GetOwnDevice(int nProjectHandle, Guid guidObject)
		{
			obj.IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
			mos = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid);
			if (typeof(DataSourcesObject.IDataSourcesObject).IsAssignableFrom(mos.ObjectType))
			{
				if (mos.ParentObjectGuid != Guid.Empty)
				{
					mos = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid);
				}
			}

			if (typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(mos.ObjectType)
				&& !typeof(obj.IHiddenObject).IsAssignableFrom(mos.ObjectType)
				&& !APEnvironment.HiddenObjectAdorners.Any(hoa => hoa.ShouldBeHidden(mos)))
			{
				obj.IMetaObjectStub m = null;
				while (mos.ParentObjectGuid != Guid.Empty)
				{
					mos = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid);
					if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType)
						&& !typeof(obj.IHiddenObject).IsAssignableFrom(mos.ObjectType)
						&& !APEnvironment.HiddenObjectAdorners.Any(hoa => hoa.ShouldBeHidden(mos)))
					{
						m = mos;
						break;
					}
				}
				if (m != null)
				{
					return m.ObjectGuid;
				}
			}
			return Guid.Empty;
		}

		private IApplicationV3ProviderSourceNode[] GetPossibleProviderSources(int nProjectHandle, Guid guidObject)
		{
			List<IApplicationV3ProviderSourceNode> s = new List<IApplicationV3ProviderSourceNode>();
			// The own device, or Guid.Empty, is passed on; each returned stub becomes one root
			// DeviceProviderSourceNode.
			IEnumerable<obj.IMetaObjectStub> l = Utilities.GetAllPlcLogicDevices(nProjectHandle, GetOwnDevice(nProjectHandle, guidObject), true);
			foreach (obj.IMetaObjectStub d in l)
			{
				DeviceProviderSourceNode dp = new DeviceProviderSourceNode(d, true);
				s.Add(dp);
			}
			return s.ToArray();
		}

		/// <summary>
		/// Turns a tree selection into settings. A selectable node is stored as its dot-joined path
		/// plus its application GUID, and a null or non-selectable node clears both.
		/// </summary>
		private void HandleSelectedNode(vm.Controls.TreeTableViewNode nodeToSelect)
		{
			// Skipped during Reload, so selections made by code produce no undo actions.
			if (!_reload)
			{
				ProviderSourcesNode pos = null;
				if (nodeToSelect != null)
				{
					pos = _ttv.GetModelNode(nodeToSelect) as ProviderSourcesNode;
				}

				if (pos != null && pos.Selectable)
				{
					string st = pos.ProviderNode.Name;
					// The cast expects a selectable node to wrap an ApplicationProviderSourceNode.
					// The GUID is read before the loop moves pos up toward the root.
					Guid guid = (pos.ProviderNode as ApplicationProviderSourceNode).ApplicationGuid;
					// Example: node C under B under A gives st = "A.B.C", the same form
					// GetNodePath builds, so ExpandProviderItems can find the node again.
					while (pos.Parent != null && pos.Parent is ProviderSourcesNode)
					{
						ProviderSourcesNode pson = pos.Parent as ProviderSourcesNode;
						st = pson.ProviderNode.Name + "." + st;
						pos = pson;
					}

					// Nothing is written when both path and GUID already match the stored values.
					if (st != Settings.ApplicationPath || guid != Settings.ApplicationGuid)
					{
						if (MakeModifiable())
						{
							// Path and GUID are separate undo actions, and each carries the
							// previous value.
							_host.PerformUndoAction(new AssignApplicationPathAction(this, st, Settings.ApplicationPath));
							_host.PerformUndoAction(new AssignApplicationGuidAction(this, guid, Settings.ApplicationGuid));
							// For an application in another project, the communication scan
							// settings of that project's owning device are copied into this data
							// source's communication settings.
							if (!Settings.ApplicationFromCurrentProject)
							{
								IProject proj = Utilities.OpenProjectWithCheck(Settings.OtherProjectPath);
								if (proj != null)
								{
									string stTmp = string.Empty;
									// Looks the application up by the path just stored; Guid.Empty
									// means it was not found, and nothing more is copied.
									Guid guidTmp = ApplicationV3DataModelBuilder.FindAppGuidInProject(proj.Handle, Settings.ApplicationPath, out stTmp);
									if (guidTmp != Guid.Empty)
									{
										obj.IMetaObjectStub mosDeviceInOtherProject = Utilities.GetOwningDevice(proj.Handle, guidTmp);
										if (mosDeviceInOtherProject != null)
										{
											EventWatcher.ScanInfoUtil siu = new EventWatcher.ScanInfoUtil(
												Utilities.GetDeviceCommScanInfo(mosDeviceInOtherProject));

											CommunicationObject commObj = new CommunicationObject();
											siu.AssignTo(commObj);
											_host.PerformUndoAction(new AssignNetworkScanNodeNameAction(_comControl, commObj.NetworkScanNodeName,
												Settings._Communication.NetworkScanNodeName));
											_host.PerformUndoAction(new AssignNetworkScanTargetTypeAction(_comControl, commObj.NetworkScanTargetType,
												Settings._Communication.NetworkScanTargetType));
											_host.PerformUndoAction(new AssignNetworkScanTargetIdAction(_comControl, commObj.NetworkScanTargetId,
												Settings._Communication.NetworkScanTargetId));
											_host.PerformUndoAction(new AssignNetworkScanTargetVersionAction(_comControl, commObj.NetworkScanTargetVersion,
												Settings._Communication.NetworkScanTargetVersion));
											// Address derivation becomes ConcreteAddresses; an
											// undo action is recorded only when the value differs.
											if (targetsettings.PlcCommAddressDerivation.ConcreteAddresses != Settings._Communication.AddressDerivationType)
											{
												_host.PerformUndoAction(new AssignAddressDerivationTypeAction(_comControl,
													targetsettings.PlcCommAddressDerivation.ConcreteAddresses, Settings._Communication.AddressDerivationType));
											}

											// Starts from the current search flags and ORs in four
											// more, so bits that were already set stay set.
											targetsettings.PlcCommNetworkScanSearchTypeFlags flags = _comControl.GetCurrentSearchFlag();
											flags |= targetsettings.PlcCommNetworkScanSearchTypeFlags.TargetVersion;
											flags |= targetsettings.PlcCommNetworkScanSearchTypeFlags.CoBox_ibsCM_udpidentify;
											flags |= targetsettings.PlcCommNetworkScanSearchTypeFlags.NameService;
											flags |= targetsettings.PlcCommNetworkScanSearchTypeFlags.BcastGateway;
											_host.PerformUndoAction(new AssignNetworkScanFlagsAction(_comControl, flags, Settings._Communication.NetworkScanFlags));
										}
									}
								}
							}
						}
						else
						{
							// Without modifiable settings, the controls are reset to the stored
							// values.
							RefreshControls();
						}
					}
				}
				else
				{
					if (MakeModifiable())
					{
						_host.PerformUndoAction(new AssignApplicationPathAction(this, "", Settings.ApplicationPath));
						_host.PerformUndoAction(new AssignApplicationGuidAction(this, Guid.Empty, Settings.ApplicationGuid));
					}
				}
			}
		}

		/// <summary>
		/// Selects and focuses the node. It writes settings only when no application path is stored
		/// yet, so an existing choice is shown but not replaced.
		/// </summary>
		public void SetApplicationIfEmpty(IApplicationV3ProviderSourceNode[] providerSourceNodes, vm.Controls.TreeTableViewNode nodeToSelect)
		{
			if (providerSourceNodes != null && nodeToSelect != null)
			{
				nodeToSelect.Selected = true;
				nodeToSelect.Focus(0);
				if (string.IsNullOrEmpty(Settings.ApplicationPath))
				{
					HandleSelectedNode(nodeToSelect);
				}
			}
		}

		/// <summary>
		/// Takes root nodes from the current project, or from another project opened as a library
		/// when OtherProjectPath names an existing file. With no roots, the current model is
		/// emptied instead of replaced.
		/// </summary>
		public void Refill()
		{
			bool bSet = false;
			IApplicationV3ProviderSourceNode[] rootNodes = null;
			if (Settings.ApplicationFromCurrentProject)
			{
				rootNodes = GetPossibleProviderSources(_host.ProjectHandle, _host.ObjectGuid);
			}
			else if (!string.IsNullOrEmpty(Settings.OtherProjectPath) && utilities.AuthFile.Exists(Settings.OtherProjectPath))
			{
				IProject p = APEnvironment.Engine.Projects.OpenProject(Settings.OtherProjectPath,
					ProjectAttributes.Library, ProjectAttributes.ProvidesLanguageModel);
				if (p != null)
				{
					List<IApplicationV3ProviderSourceNode> l = new List<IApplicationV3ProviderSourceNode>();
					// Unlike the current-project call, this passes no own device, Guid.Empty and
					// false.
					foreach (obj.IMetaObjectStub mos in Utilities.GetAllPlcLogicDevices(p.Handle, Guid.Empty, false))
					{
						DeviceProviderSourceNode dp = new DeviceProviderSourceNode(mos, true);
						l.Add(dp);
					}
					rootNodes = l.ToArray();
				}
			}

			if (rootNodes != null && rootNodes.Length > 0)
			{
				vm.Controls.TreeTableViewNode nodeToSelect = null;
				vm.Controls.TreeTableViewNode nodeProposalIfNoSelection = null;
				_ttv.Model = new SettingsControlModel(rootNodes);
				// Expands the new tree while searching for the stored path; if there is no match,
				// the first selectable leaf is used.
				ExpandProviderItems(null, ref nodeToSelect, ref nodeProposalIfNoSelection, Settings);
				if (nodeToSelect == null)
				{
					nodeToSelect = nodeProposalIfNoSelection;
				}
				SetApplicationIfEmpty(rootNodes, nodeToSelect);
				bSet = true;
			}

			if (!bSet)
			{
				SettingsControlModel scm = _ttv.Model as SettingsControlModel;
				if (scm != null)
				{
					scm.Clear();
				}
			}
		}

		/// <summary>
		/// Depth-first over view nodes, starting at the root level when node is null. Every match
		/// overwrites nodeToSelect, so the last node whose path equals the stored path wins;
		/// nodeProposalIfNoSelection is set only once, to the first selectable leaf in pre-order.
		/// </summary>
		private void ExpandProviderItems(vm.Controls.TreeTableViewNode node,
			ref vm.Controls.TreeTableViewNode nodeToSelect,
			ref vm.Controls.TreeTableViewNode nodeProposalIfNoSelection,
			Settings settings)
		{
			foreach (vm.Controls.TreeTableViewNode child in node != null ? node.Nodes : _ttv.Nodes) // node == null means: we are on root level
			{
				ProviderSourcesNode pos = _ttv.GetModelNode(child) as ProviderSourcesNode;
				if (pos != null)
				{
					if (!string.IsNullOrEmpty(settings.ApplicationPath)
						&& settings.ApplicationPath == GetNodePath(pos))
					{
						nodeToSelect = child;
					}

					if (nodeProposalIfNoSelection == null && !pos.HasChildren && pos.Selectable)
					{
						nodeProposalIfNoSelection = child;
					}

					if (pos.HasChildren)
					{
						child.Expand();
						ExpandProviderItems(child, ref nodeToSelect, ref nodeProposalIfNoSelection, settings);
					}
				}
			}
		}

		/// <summary>
		/// Example: C under B under A gives "A.B.C"; a root node gives just its own name.
		/// </summary>
		private static string GetNodePath(ProviderSourcesNode node)
		{
			List<string> l = new List<string>();
			while (node != null)
			{
				l.Add(node.ProviderNode.Name);
				node = node.Parent as ProviderSourcesNode;
			}
			l.Reverse();
			return string.Join(".", l.ToArray());
		}

		internal void RefreshControls()
		{
			RefreshControls(false);
		}

		internal void ApplyAutoScrollMinSize(int distance)
		{
			// Size.Empty means no minimum has been set yet, so the first call starts from the
			// original size; each call then adds distance to the height, and distance 0 only sets
			// that first minimum.
			if (this.AutoScrollMinSize == System.Drawing.Size.Empty)
			{
				AutoScrollMinSize = _originalSize;
			}
			System.Drawing.Size temp = this.AutoScrollMinSize;
			temp.Height += distance;
			AutoScrollMinSize = temp;
		}

		/// <summary>
		/// Pushes stored settings into the controls. When the index actually changes, setting
		/// SelectedIndex raises _cbProviderType_SelectedIndexChanged, and during Reload that
		/// handler only rebuilds the tree.
		/// </summary>
		internal void RefreshControls(bool bReload)
		{
			bool man = _comControl.ManualConfigurationExpanded;
			Settings settings = Settings;
			if (man || !settings.ApplicationFromCurrentProject)
			{
				ApplyAutoScrollMinSize(0);
			}
			if (settings.ApplicationFromCurrentProject)
			{
				_cbProviderType.SelectedIndex = FROM_CURRENT_PROJECT;
			}
			else
			{
				_cbProviderType.SelectedIndex = FROM_OTHER_PROJECT;
			}
			_tbChooseFile.Enabled = !settings.ApplicationFromCurrentProject;
			_btChooseFile.Enabled = !settings.ApplicationFromCurrentProject;
			// The text is replaced only on a full reload, because setting it raises
			// _tbChooseFile_TextChanged, which outside a reload records the path again.
			if (bReload)
			{
				_tbChooseFile.Text = settings.OtherProjectPath;
			}
			_comControl.Reload();
		}

		#region Controls Events
		/// <summary>
		/// UpdateProviders runs even during Reload, so the tree always follows the project type.
		/// Switching to the current project also forces AutomaticColocated address derivation.
		/// </summary>
		private void _cbProviderType_SelectedIndexChanged(object sender, EventArgs e)
		{
			int i = _cbProviderType.SelectedIndex;
			if (!_reload)
			{
				if (MakeModifiable())
				{
					_host.PerformUndoAction(new AssignApplicationFromCurrentProjectAction(this, 
						i == FROM_CURRENT_PROJECT, Settings.ApplicationFromCurrentProject));
					if (i == FROM_CURRENT_PROJECT && Settings._Communication.AddressDerivationType !=
						targetsettings.PlcCommAddressDerivation.AutomaticColocated)
					{
						_host.PerformUndoAction(new AssignAddressDerivationTypeAction(_comControl,
							targetsettings.PlcCommAddressDerivation.AutomaticColocated, Settings._Communication.AddressDerivationType));
					}
				}
				RefreshControls();
			}
			UpdateProviders();
		}

		private void _tbChooseFile_TextChanged(object sender, EventArgs e)
		{
			string o = _tbChooseFile.Text;
			if (!_reload)
			{
				if (MakeModifiable())
				{
					_host.PerformUndoAction(new AssignOtherProjectPathAction(this, o, Settings.OtherProjectPath));
				}
				else
				{
					RefreshControls();
				}
				// Runs on every text change; Refill opens the other project only once the text
				// names an existing file.
				UpdateProviders();
			}
		}
		private void _btChooseFile_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = Strings.ProjectFilter;
			ofd.Title = Strings.ChooseProjectFile_Name;

			// The fixed GUID identifies this dialog's saved state; the state is stored again only
			// when the user confirms with OK.
			Guid dlgTypeGuid = new Guid("{D05CCBD1-E4A5-4DDE-BDFA-81F4A1E5BD79}");
			FileDialogHelper.RestoreState(ofd, dlgTypeGuid);
			if (ofd.ShowDialog(this) == DialogResult.OK)
			{
				FileDialogHelper.StoreState(ofd, dlgTypeGuid);
				// Setting the text raises _tbChooseFile_TextChanged, which records the path and
				// refills the tree.
				_tbChooseFile.Text = ofd.FileName;
			}
		}

		private void _ttv_SelectionChanged(object sender, EventArgs e)
		{
			// Counts above one change nothing here; _comControl is reloaded in every case.
			if (_ttv.SelectedNodes.Count == 0)
			{
				HandleSelectedNode(null);
			}
			else if (_ttv.SelectedNodes.Count == 1)
			{
				HandleSelectedNode(_ttv.SelectedNodes[0]);
			}
			_comControl.Reload();
		}
		#endregion
	}
}
