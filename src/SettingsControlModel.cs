/*
 * Adapts an array of provider source nodes to the tree table view. It sets up one text column,
 * adds one ProviderSourcesNode root for each array entry, and can search depth-first for the node
 * whose application GUID matches a given provider.
 */
using System;

using System.Windows.Forms;
using vm = PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.DataSourcesObject.Provider;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
	internal class SettingsControlModel : vm.Controls.AbstractTreeTableModel
	{
		private IApplicationV3ProviderSourceNode[] _rootNodes;

		public SettingsControlModel(IApplicationV3ProviderSourceNode[] rootNodes)
		{
			if (rootNodes == null) { throw new ArgumentNullException("rootNodes"); }
			_rootNodes = rootNodes;
			// Adds one column with an empty header, shown with an icon and text and edited through
			// a text box.
			UnderlyingModel.AddColumn("", HorizontalAlignment.Left, vm.Controls.IconLabelTreeTableViewRenderer.NormalString, 
				vm.Controls.IconTextBoxTreeTableViewEditor.TextBox, false);
			Refill();
		}

		/// <summary>
		/// Rebuilds the roots from the array kept since construction. Clear removes the roots but
		/// keeps the array, so a later Refill restores them.
		/// </summary>
		public void Refill()
		{
			UnderlyingModel.ClearRootNodes();
			foreach (IApplicationV3ProviderSourceNode node in _rootNodes)
			{
				UnderlyingModel.AddRootNode(new ProviderSourcesNode(node));
			}
		}

		public void Clear()
		{
			UnderlyingModel.ClearRootNodes();
		}

		internal vm.Controls.ITreeTableNode GetNodeFromProvider(IApplicationV3Provider provider)
		{
			if (provider == null)
				return null;

			return FindNodeFromProviderRecursive(Sentinel, provider);
		}

		/// <summary>
		/// Pre-order search from Sentinel that returns the first ApplicationProviderSourceNode with
		/// the provider's GUID, or null when none matches.
		/// </summary>
		private vm.Controls.ITreeTableNode FindNodeFromProviderRecursive(vm.Controls.ITreeTableNode node, IApplicationV3Provider provider)
		{
			ApplicationProviderSourceNode pn = node as ApplicationProviderSourceNode;
			if (provider != null
				&& pn != null
				&& provider.ApplicationGuid == pn.ApplicationGuid)
			{
				return node;
			}

			for (int i = 0; i < node.ChildCount; ++i)
			{
				vm.Controls.ITreeTableNode childNode = FindNodeFromProviderRecursive(node.GetChild(i), provider);
				if (childNode != null)
				{
					return childNode;
				}
			}

			return null;
		}
	}
}
