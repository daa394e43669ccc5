/*
 * Wraps a tree of IApplicationV3ProviderSourceNode objects as ITreeTableNode instances for a
 * tree-table view. The constructor mirrors the whole source subtree at once. FillChildren wraps
 * each source child recursively and sets the child's parent link. After construction, the children
 * array changes only when SwapChildren reorders it. There is a single column, column 0, which
 * shows the icon and the name, and no cell can be edited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
	// ITreeTableNode implementation for the provider treetableview (wrapper around IApplicationV3ProviderSourceNode)
	class ProviderSourcesNode : ITreeTableNode
	{
		#region Field Members

		IApplicationV3ProviderSourceNode _sourceNode;
		ProviderSourcesNode _parent;
		/// <summary>
		/// Starts as an empty array so that HasChildren, ChildCount and GetIndex work before
		/// FillChildren replaces it.
		/// </summary>
		ProviderSourcesNode[] _children = new ProviderSourcesNode[0];

		private const int COLUMN_NAME = 0;
		#endregion

		#region Constructor

		public ProviderSourcesNode(IApplicationV3ProviderSourceNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			_sourceNode = node;
            FillChildren();
		}
		#endregion

		#region Properties
		
		public IApplicationV3ProviderSourceNode ProviderNode
		{
			get { return _sourceNode; }
		}

		public bool Selectable
		{
			get { return _sourceNode.Selectable; }
		}

		#endregion

		#region ITreeTableNode Members

		public bool HasChildren
		{
			get { return _children.Length > 0; }
		}

		/// <summary>
		/// Only column 0 is supported, and any other index throws. If converting the icon to a
		/// bitmap or reading the name throws, the cell shows the exception message as its label
		/// instead of passing the exception to the caller.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object", Justification = "Dictated by interface")]
		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == COLUMN_NAME)
			{
                try
                {
                    // A null icon produces a cell with a null image and only the name as its
                    // label.
                    return new IconLabelTreeTableViewCellData(_sourceNode.Icon != null ? _sourceNode.Icon.ToBitmap() : null, _sourceNode.Name);
                }
                catch (Exception ex)
                {
                    return new IconLabelTreeTableViewCellData(null, ex.Message);
                }
            }
		    throw new ArgumentOutOfRangeException("nColumnIndex");
		}

		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "1#", Justification = "Dictated by interface.")]
		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("Cannot modify the cells of this node.");
			}
		#endregion

		/// <summary>
		/// Returns -1 when the argument is null or not a ProviderSourcesNode. Array.IndexOf also
		/// returns -1 for a ProviderSourcesNode that is not one of this node's children.
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			ProviderSourcesNode nd = node as ProviderSourcesNode;
			if (nd != null)
			{
				return Array.IndexOf(_children, node);
			}
			return -1;
		}

		/// <summary>
		/// The indices are not checked, so an out-of-range index throws from the array access. The
		/// swap reorders only this wrapper's array, not the source node's Children.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			ProviderSourcesNode node = _children[nIndex1];
			_children[nIndex1] = _children[nIndex2];
			_children[nIndex2] = node;
		}
		public ITreeTableNode GetChild(int nIndex)
		{
			return _children[nIndex];
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		private void FillChildren() 
		{
			List<ProviderSourcesNode> children = new List<ProviderSourcesNode>();
			foreach (var child in _sourceNode.Children)
			{
				ProviderSourcesNode node = new ProviderSourcesNode(child);
				// The parent link is set here because the child's constructor has already built
				// its own subtree without knowing its parent. The root node keeps a null Parent.
				node._parent = this;
				children.Add(node);
			}
			_children = children.ToArray();
		}
		public int ChildCount
		{
			get { return _children.Length; }
		}

		public ITreeTableNode Parent
		{
			get { return _parent; }
		}
	}
}
