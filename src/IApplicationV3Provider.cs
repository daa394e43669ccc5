using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    /// <summary>
    /// Describes the properties of the data source provider component,
    /// as deliverd to the DataSourcesProviderApplication plugin.
    /// The properties of <see cref="IApplicationV3Provider"/> will be
    /// stored in the project.
    /// 
    /// This interface is similar to
    /// <alink pid="IAppidIfForDataSourcesProviderApp" name="PELTELOR.ElreVia.DataSourcesProviderApplicationV3.IApplicationV3Provider"/>.
    /// </summary>
    public interface IApplicationV3Provider
    {
        #region Component information contract
        /// <summary>
        /// Type name inside the <bpath use="(BASIC)IEC_TypeName"/> attribute.
        /// </summary>
        String TypeName
        {
            // TypeName and Icon are read-only. QualifiedName, ApplicationGuid and MetaObject must
            // also be settable, since these properties are stored in the project.
            get;
        }
        /// <summary>
        /// Any valid name of the provider. A project will the same qualified name can only
        /// be compiled once.
        /// </summary>
        String QualifiedName
        {
            get;
            set;
        }
        /// <summary>
        /// The application, stored in the container.
        /// </summary>
        Guid ApplicationGuid
        {
            get;
            set;
        }
        /// <summary>
        /// Icon of the provider.
        /// </summary>
        Icon Icon
        {
            get;
        }
        /// <summary>
        /// Implementations must provide both a getter and a setter for MetaObject.
        /// </summary>
        IMetaObject MetaObject
        {
            get;
            set;
        }
        #endregion
    }
}
