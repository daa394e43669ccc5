using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Utilities;
using PELTELOR.ElreVia.DataSourcesObject.Provider;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    /// <summary>
    /// Factory for an DataSources application v3 provider.
    /// </summary>
    [TypeGuid("{9B1C2B1F-7008-4742-A8F2-4D4AD276201D}")]
    public class ProviderFactory : IProviderFactory
    {
        /// <summary>
        /// This property delivers the name of the created provider.
        /// </summary>
        internal static string ProviderName
        {
            get
            {
                return OEMCustomizable.DriverName;
            }
        }

        #region IProviderFactory Members

        /// <summary>
        /// The icon for the provider (small version).
        /// </summary>
        public Icon SmallIcon
        {
            // No icon is supplied; callers get null for both sizes.
            get { return null; }
        }

        /// <summary>
        /// The icon for the provider (large version).
        /// </summary>
        public Icon LargeIcon
        {
            get { return null; }
        }

        /// <summary>
        /// This is the name of the created data provider.
        /// </summary>
        public string Name
        {
            get
            {
                return ProviderName;
            }
        }

        /// <summary>
        /// Creates a provider.
        /// </summary>
        /// <returns>The provider.</returns>
        public IProvider Create()
        {
            return new Provider();
        }

        /// <summary>
        /// Is provider supported for this application.
        /// </summary>
        /// <returns>true if supported ; false otherwise.</returns>
        public bool IsSupported(int projectHandle, Guid applicationGuid)
        {
            // Determine device and corresponding target settings of the application
            var mosDevice = Utilities.GetOwningDevice(projectHandle, applicationGuid);
            // Wraps the owning device's settings so the hide flag can be read for this
            // application.
            Targetsettings appTargetSettings = new Targetsettings(mosDevice);

            // The provider is offered unless the controller's target settings hide it.
            return !appTargetSettings.HideApplicationV3Driver;
        }

        /// <summary>
        /// Does it accepts <paramref name="settings"/>, i.e. can this provider use
        /// the settings.
        /// </summary>
        /// <param name="settings">The settings to test.</param>
        /// <returns>Whether this provider accepts the specified <paramref name="settings"/>.</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="settings"/> is null.</exception>
        public bool AcceptsProviderSettings(IProviderSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            // Only this provider's own settings type is accepted; other settings objects are
            // rejected without error.
            return settings is Settings;
        }

        /// <summary>
        /// Namespaces of librares this provider needs (each is part of one general library).
        /// </summary>
        /// <returns>All namespaces associated with this provider.</returns>
        public IEnumerable<string> AssociatedLibraryNamespaces
        {
            // Must match the namespace the placeholder resolution returns, so the needed library
            // can be found.
            get { return new[] { LMC.DriverLibNamespace }; }
        }

        /// <summary>
        /// Gets the ordinal which will be used in combo boxes to order the list
        /// of displayable providers.
        /// </summary>
        /// <value>The ordinal.</value>
        public int Ordinal
        {
            // Higher ordinals sort later in the provider combo boxes.
            get { return 2000; }
        }
        #endregion
    }
}
