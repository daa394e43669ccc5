/*
 * Keeps a tree of provider source nodes: each node is a CollectionBase whose list holds its
 * children, and Add and Remove keep each child's Parent pointing at the node that holds it.
 * Subclasses decide whether a node is Selectable, while Name and Icon are stored values that
 * subclasses may override.
 */
using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
	abstract class ApplicationV3ProviderSourceNodeBase : CollectionBase, IApplicationV3ProviderSourceNode
	{
		private Icon _icon;
		private string _stName;
		private IApplicationV3ProviderSourceNode _parent;

		protected ApplicationV3ProviderSourceNodeBase()
		{
		}

		public IApplicationV3ProviderSourceNode[] Children
		{
			get
			{
				// Copies into a new array sized to the current count, so changing the returned
				// array leaves the child list alone; a node without children gives a zero-length
				// array.
				IApplicationV3ProviderSourceNode[] children = new IApplicationV3ProviderSourceNode[List.Count];
				List.CopyTo(children, 0);
				return children;
			}
		}

		public abstract bool Selectable
		{
			get;
		}

		public virtual string Name
		{
			get { return _stName; }
			set { _stName = value; }
		}

		public virtual IApplicationV3ProviderSourceNode Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public virtual Icon Icon
		{
			get { return _icon; }
			set { _icon = value; }
		}

		public void Add(IApplicationV3ProviderSourceNode node)
		{
			if (node == null) { throw new ArgumentNullException("node"); }
			// Only nodes derived from this base are accepted, because the cast below is what gives
			// access to the Parent setter.
			if (!(node is ApplicationV3ProviderSourceNodeBase)) { throw new ArgumentException("node"); }

			((ApplicationV3ProviderSourceNodeBase)node).Parent = this;
			List.Add(node);
		}

		public bool Contains(IApplicationV3ProviderSourceNode node)
		{
			if (node == null) { throw new ArgumentNullException("node"); }
			return List.Contains(node);
		}

		public void Remove(IApplicationV3ProviderSourceNode node)
		{
			if (node == null) { throw new ArgumentNullException("node"); }
			if (!(node is ApplicationV3ProviderSourceNodeBase)) { throw new ArgumentException("node"); }
			
			((ApplicationV3ProviderSourceNodeBase)node).Parent = null;
			List.Remove(node);
		}
	}
}
