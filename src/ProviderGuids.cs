/*
 * Persists a fixed set of GUIDs for the provider, each stored under its own serialization name.
 * Every field is filled with Guid.NewGuid() when an instance is constructed, so two freshly built
 * instances never share values. Only the program GUID has a property, and that property is
 * internal.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using System;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    [TypeGuid("{8837892B-B93C-4B49-8799-B288262509EB}")]
    [StorageVersion("3.5.10.0")]
    public class ProviderGuids : GenericObject2
    {
        internal Guid ProviderProgramGuid
        {
            get
            {
                return _providerProgramGuid;
            }
        }

        /// <summary>
        /// Gets a new random value per construction; ProviderProgramGuid returns whatever is held
        /// here.
        /// </summary>
        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("ProviderProgramGuid")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private Guid _providerProgramGuid = System.Guid.NewGuid();

        /// <summary>
        /// The reserved GUIDs are generated and stored in the same way as the program GUID, each
        /// under its own reserved name.
        /// </summary>
        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("ReservedGuid1")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private Guid _reserved1 = System.Guid.NewGuid();

        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("ReservedGuid2")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private Guid _reserved2 = System.Guid.NewGuid();

        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("ReservedGuid3")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private Guid _reserved3 = System.Guid.NewGuid();

        [StorageVersion("3.5.10.0")]
        [DefaultSerialization("ReservedGuid4")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private Guid _reserved4 = System.Guid.NewGuid();
    }
}
