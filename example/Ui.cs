/*
 * Builds the example project, gives the application that holds the data source a connection setup
 * structure and a global variable of that type, and compiles it. It then registers drawn icons for
 * device and application objects with the engine and shows the provider's settings page for the
 * data source in a window. A settings host sits between the page and the data source settings, and
 * the window's Undo and Redo buttons call into it and follow its history counts. Run returns 0
 * once the window closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.DeviceObject;

namespace Example
{
    /// <summary>
    /// The host's settings window: the page of the example's data source, as just inserted, in a
    /// window with Undo and Redo, on the example project.
    /// </summary>
    public static class Ui
    {
        public static int Run(string[] args)
        {
            ExampleProject.Start();
            ExampleProject p = ExampleProject.Create();
            Console.WriteLine("Settings page for " + ExampleProject.DataSourceName + "; other project file: " + p.OtherProjectPath);

            // App2, which holds the data source, gets a connection setup variable for the dynamic address.
            var setup = p.App2Context.Add(new CompiledSignature("DatasourceAppV3.ConnectionSetup", Operator.Struct, 64));
            ((CompiledSignature)p.App2Context.AllSignatures.First(s => s.POUType == Operator.GlobalVariableList))
                .Add(ExampleProject.Var("connSetup", new CompiledUserdefType("DatasourceAppV3.ConnectionSetup", setup.Id), 8));
            ExampleProject.LanguageModel.Compile(p.ProjectHandle, p.App2Guid, p.App2Context);

            var frame = new EngineFrame();
            frame.IconsByObjectType[typeof(IDeviceObject)] = DrawIcon(Color.SteelBlue);
            frame.IconsByObjectType[typeof(IApplicationObject)] = DrawIcon(Color.SeaGreen);
            ExampleProject.Engine.Frame = frame;

            IProvider provider = new ProviderFactory().Create();
            p.DataSource.ProviderSettings = provider.CreateSettings();
            var host = new SettingsControlHost(p.ProjectHandle, p.DataSourceGuid, p.DataSource.ProviderSettings);
            IProviderSettingsControl page = provider.CreateSettingsControl();

            Application.EnableVisualStyles();
            using (var form = new Form { Text = "Data source " + ExampleProject.DataSourceName + " - settings", StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) })
            {
                var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32, Padding = new Padding(4, 3, 0, 0) };
                var undo = new Button { Name = "undo", Text = "Undo", Enabled = false };
                var redo = new Button { Name = "redo", Text = "Redo", Enabled = false };
                bar.Controls.AddRange(new Control[] { undo, redo });
                undo.Click += (s, e) => host.Undo();
                redo.Click += (s, e) => host.Redo();
                // The buttons start disabled and are refreshed only here, from the host's undo and
                // redo counts.
                host.HistoryChanged += (s, e) => { undo.Enabled = host.UndoCount > 0; redo.Enabled = host.RedoCount > 0; };
                // The client area is the page's own size plus the bar and 34 more pixels, so a 400
                // by 300 page gives a 400 by 366 area.
                form.ClientSize = new Size(page.Control.Width, page.Control.Height + bar.Height + 34);
                page.Control.Dock = DockStyle.Fill;
                // The page is added before the top bar so the bar is docked first and the page
                // fills what is left.
                form.Controls.Add(page.Control);
                form.Controls.Add(bar);
                host.Attach(page);
                Application.Run(form);
            }
            return 0;
        }

        /// <summary>
        /// Draws a 16 by 16 icon: a filled 12 by 12 square at (2, 2) with a black outline over the
        /// same pixels, since an 11 by 11 rectangle's outline spans pixels 2 to 13.
        /// </summary>
        static Icon DrawIcon(Color color)
        {
            using (var b = new Bitmap(16, 16))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.FillRectangle(new SolidBrush(color), 2, 2, 12, 12);
                    g.DrawRectangle(Pens.Black, 2, 2, 11, 11);
                }
                return Icon.FromHandle(b.GetHicon());
            }
        }
    }
}
