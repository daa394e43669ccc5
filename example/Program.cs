using System;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;

namespace Example
{
    /// <summary>
    /// The host program: loads the plug-in as the IDE does and runs its jobs, printing what comes back.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var resolution = new DataSourcesAppV3SecondLevelResolution();
            string ns, info;
            Console.WriteLine("J3 library: " + resolution.ResolvePlaceholder(null, Guid.Empty, "DatasourceAppV3", null, out ns, out info)
                + " namespace " + ns + " (" + info + ")");

            var provider = new Provider();
            var settings = (Settings)provider.CreateSettings();
            settings.ApplicationPath = "Device.App";
            Console.WriteLine("J7 name: " + provider.GetDynamicName(settings));
            return 0;
        }
    }
}
