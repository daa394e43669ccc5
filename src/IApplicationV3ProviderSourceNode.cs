using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    /// <summary>
    /// Interface to <see cref="IApplicationV3Provider"/>s.
    /// Every <see cref="IApplicationV3Provider"/> also exports
    /// an implementation of this interface.
    /// This interface is similar to
    /// <alink pid="IAppidIfForDataSourcesProviderApp" name="PELTELOR.ElreVia.DataSourcesProviderApplicationV3.IApplicationV3ProviderSourceNode"/>.
    /// </summary>
    public interface IApplicationV3ProviderSourceNode
    {
        /// <summary>
        /// Icon of the node.
        /// </summary>
        Icon Icon
        {
            // Every member is read-only, so a node tree can only be inspected through this
            // interface, not changed.
            get;
        }

        /// <summary>
        /// The name of the <see cref="IApplicationV3ProviderSourceNode"/>.
        /// </summary>
        String Name
        {
            get;
        }

        /// <summary>
        /// Children of this component, like components that can be
        /// used to specify parameters.
        /// </summary>
        IApplicationV3ProviderSourceNode[] Children
        {
            // Children and Parent link the nodes into a tree that can be walked down from any node
            // and back up to it.
            get;
        }

        /// <summary>
        /// The parent of this <see cref="IApplicationV3ProviderSourceNode"/>.
        /// </summary>
        IApplicationV3ProviderSourceNode Parent
        {
            get;
        }

        /// <summary>
        /// Whether the node can be selected.
        /// </summary>
        bool Selectable
        {
            get;
        }
    }
}
