using System;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;

namespace Example
{
    /// <summary>
    /// The host program: builds the example projects in the host stand-in, starts the plug-in as the IDE
    /// does and runs its jobs, printing what comes back.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (Array.IndexOf(args, "--ui") >= 0)
                return Ui.Run(args);
            ExampleProject example = ExampleProject.Create();
            Console.WriteLine("Project with " + ExampleProject.Device1Name + "." + ExampleProject.App1Name + " and "
                + ExampleProject.Device2Name + "." + ExampleProject.App2Name + " (data source " + ExampleProject.DataSourceName
                + " reading " + ExampleProject.App1Path + "), other project saved to " + example.OtherProjectPath);
            ExampleProject.Start();

            Browse.Run(example);
            Generation.Run(example);

            var resolution = new DataSourcesAppV3SecondLevelResolution();
            string ns, info;
            Console.WriteLine("Library: " + resolution.ResolvePlaceholder(null, Guid.Empty, "DatasourceAppV3", null, out ns, out info)
                + " namespace " + ns + " (" + info + ")");
            return 0;
        }
    }
}
