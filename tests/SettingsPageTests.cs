/*
 * Builds the provider's settings page in a real WinForms window over the example project and
 * drives it only through its controls, found by name. The tests click radios, set indices, type
 * keys and follow undo and redo on the SettingsControlHost. Page creates the project, optionally
 * changes it in a setUp callback, and either replaces or keeps the data source's settings. It then
 * attaches the page to the host and shows the window. Type sends each character through the
 * protected OnKeyPress, so the page's key filters decide what goes in. Error reads the message
 * that CommunicationControl's private error provider shows for a control.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Example;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.TargetSettings;
using Xunit;
using Flags = PELTELOR.ElreVia.TargetSettings.PlcCommNetworkScanSearchTypeFlags;

namespace Tests
{
    /// <summary>The settings page in a window on the example project, driven through its controls.</summary>
    public class SettingsPageTests
    {
        // The page of the example's data source as just inserted (or with the given settings), in a shown window.
        sealed class Page : IDisposable
        {
            /// <summary>
            /// Example is created in the constructor before setUp runs, so setUp can add objects
            /// that the page will then list.
            /// </summary>
            public readonly ExampleProject Example;
            public readonly SettingsControlHost Host;
            readonly Form _window = new Form();

            /// <summary>
            /// setUp runs before the host and page exist. keepSettings keeps the data source's
            /// current settings instead of fresh ones from CreateSettings, and readOnly is passed
            /// on to the host.
            /// </summary>
            public Page(Action<ExampleProject> setUp = null, bool keepSettings = false, bool readOnly = false)
            {
                ExampleProject.Start();
                Example = ExampleProject.Create();
                setUp?.Invoke(Example);
                IProvider provider = new ProviderFactory().Create();
                if (!keepSettings)
                    Example.DataSource.ProviderSettings = provider.CreateSettings();
                // The host is built over the data source's settings before the page is attached.
                // Every edit the page makes goes through Host, which is why Settings and Undo are
                // read from it.
                Host = new SettingsControlHost(Example.ProjectHandle, Example.DataSourceGuid, Example.DataSource.ProviderSettings, readOnly);
                IProviderSettingsControl page = provider.CreateSettingsControl();
                // The window takes the page's own size first; docking then makes the control fill
                // the window as it is resized.
                _window.ClientSize = page.Control.Size;
                page.Control.Dock = DockStyle.Fill;
                _window.Controls.Add(page.Control);
                Host.Attach(page);
                // The window must be shown and its messages pumped before controls report Visible
                // as true or run their layout. Tests that check visibility depend on this.
                _window.Show();
                Application.DoEvents();
            }

            public Settings Settings => (Settings)Host.Settings;
            public CommunicationObject Comm => Settings._Communication;
            /// <summary>
            /// Find searches all nested controls. Single throws when no control, or more than one,
            /// has the name, so a renamed control fails here.
            /// </summary>
            public T Get<T>(string name) where T : Control => (T)_window.Controls.Find(name, true).Single();
            public TreeView Tree => Get<TreeTableView>("_ttv").Tree;
            /// <summary>
            /// Lists each top-level node followed by its direct children, two levels only. The
            /// example gives PLC1 then App1.
            /// </summary>
            public string[] TreeTexts => Tree.Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())).Select(n => n.Text).ToArray();
            public void Click(string radio) => Get<RadioButton>(radio).PerformClick();
            /// <summary>
            /// _errorProvider is a private field of CommunicationControl, so it is read through
            /// reflection. GetError gives "" when a control has no error.
            /// </summary>
            public string Error(string control) => ((ErrorProvider)typeof(CommunicationControl).GetField("_errorProvider", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(Get<CommunicationControl>("_comControl"))).GetError(Get<Control>(control));
            public void Dispose() => _window.Dispose();
        }

        /// <summary>
        /// OnKeyPress is protected on Control. Invoking it raises the KeyPress handlers that a real
        /// key would reach.
        /// </summary>
        static readonly MethodInfo s_onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);

        // Types as a person does: each key is offered to the box's KeyPress handlers and goes in unless one handles it.
        static void Type(Control box, string text, bool replace = false)
        {
            // Composite controls such as NumericUpDown or the IEC editor hold inner text boxes.
            // The first visible one not named "_tbBorder" is the one that takes the keys.
            TextBox tb = box as TextBox ?? box.Controls.OfType<TextBox>().First(t => t.Visible && t.Name != "_tbBorder");
            tb.Focus();
            // When replace is set, the whole text is selected so that the first key overwrites it;
            // otherwise the caret goes to the end and keys append.
            tb.SelectionStart = replace ? 0 : tb.TextLength;
            tb.SelectionLength = replace ? tb.TextLength : 0;
            foreach (char c in text)
            {
                var e = new KeyPressEventArgs(c);
                s_onKeyPress.Invoke(tb, new object[] { e });
                // A handler that sets Handled rejects the key. Only keys that are not rejected are
                // inserted, which raises TextChanged as typing would.
                if (!e.Handled)
                    tb.SelectedText = c.ToString();
            }
        }

        [Fact]
        public void PageInAWindowOffersTheOtherDevicesApplicationsAndChoosesTheFirst()
        {
            using (var page = new Page())
            {
                // A fresh page lists the example's PLC1 with App1 beneath it. It selects App1
                // itself, storing App1's path and guid.
                Assert.Equal(new[] { "PLC1", "App1" }, page.TreeTexts);
                Assert.Equal("current project", page.Get<ComboBox>("_cbProviderType").Text);
                Assert.Equal(ExampleProject.App1Path, page.Settings.ApplicationPath);
                Assert.Equal(page.Example.App1Guid, page.Settings.ApplicationGuid);
                Assert.NotNull(page.Get<Panel>("_pnCredentials").Controls.OfType<CredentialsUserPasswordControl>().Single());

                page.Click("_rbAutomatic");
                Assert.Equal(PlcCommAddressDerivation.FromApplication, page.Comm.AddressDerivationType);
                Assert.True(page.Get<Label>("_lblCommHint").Visible);
                // The hint shows the node name and device text the automatic mode will use.
                Assert.Equal("[PLC1-Node] (Demo PLC)", page.Get<Label>("_lblCommHint").Text);
                Assert.False(page.Get<Panel>("_panelOtherProjectShowOnly").Visible);
            }
        }

        [Fact]
        public void ChoosingAnApplicationInTheTreeStoresItsPathAndGuid()
        {
            Guid app3 = Guid.Empty;
            // App3 is added under PLC1's logic before the page is built, so the tree already lists
            // it as PLC1's child.
            using (var page = new Page(e => app3 = ExampleProject.Objects.AddObject(e.ProjectHandle, e.PlcLogic1Guid, "App3", new PlcApplication())))
            {
                page.Tree.SelectedNode = page.Tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "App3");
                Assert.Equal("PLC1.App3", page.Settings.ApplicationPath);
                Assert.Equal(app3, page.Settings.ApplicationGuid);
            }
        }

        [Fact]
        public void TypingAnotherProjectsFileRefillsTheTreeAndCopiesTheScanInfoOfItsDevice()
        {
            using (var page = new Page())
            {
                // Index 1 switches to another project. Until a file is named the tree is empty and
                // the automatic mode is hidden.
                page.Get<ComboBox>("_cbProviderType").SelectedIndex = 1;
                Assert.False(page.Settings.ApplicationFromCurrentProject);
                Assert.Empty(page.TreeTexts);
                Assert.False(page.Get<RadioButton>("_rbAutomatic").Visible);

                // Typed key by key, the path is complete only after the last character. The tree
                // then shows the other project's device and application, and the first one is
                // chosen.
                Type(page.Get<TextBox>("_tbChooseFile"), page.Example.OtherProjectPath);
                Assert.Equal(page.Example.OtherProjectPath, page.Settings.OtherProjectPath);
                Assert.Equal(new[] { ExampleProject.OtherDeviceName, ExampleProject.OtherAppName }, page.TreeTexts);
                Assert.Equal(ExampleProject.OtherApplicationPath, page.Settings.ApplicationPath);
                Assert.Equal(page.Example.OtherAppGuid, page.Settings.ApplicationGuid);
                // The scan info copied from the other project's device also switches the mode to
                // network scan.
                Assert.Equal("Remote-Node", page.Comm.NetworkScanNodeName);
                Assert.Equal("0000 0002", page.Comm.NetworkScanTargetId);
                Assert.Equal(PlcCommAddressDerivation.NetworkScan, page.Comm.AddressDerivationType);
                Assert.True(page.Get<RadioButton>("_rbNetworkScanCommAddr").Checked);
            }
        }

        [Fact]
        public void EachCommunicationModeStoresItsDerivationType()
        {
            // Builds a compiled ConnectionSetup struct and a variable of that type in GVL_App2,
            // then recompiles App2. The input assistant later offers this variable as its only
            // choice.
            using (var page = new Page(e =>
            {
                // App2, which holds the data source, gets a connection setup variable for the dynamic address.
                var setup = e.App2Context.Add(new CompiledSignature("DatasourceAppV3.ConnectionSetup", Operator.Struct, 64));
                e.App2Context.Signatures.First(s => s.OrgName == "GVL_App2").Add(ExampleProject.Var("connSetup", new CompiledUserdefType("DatasourceAppV3.ConnectionSetup", setup.Id), 8));
                ExampleProject.LanguageModel.Compile(e.ProjectHandle, e.App2Guid, e.App2Context);
            }))
            {
                page.Click("_rbAutomatic");
                // These three clicks end on the fixed-address radio, after which the type reads
                // Address.
                page.Click("_rbManual");
                page.Click("_rbFixCommAddr");
                Assert.Equal(PlcCommAddressDerivation.Address, page.Comm.AddressDerivationType);
                Type(page.Get<TextBox>("_tbAddress"), "0301.7");
                Assert.Equal("0301.7", page.Comm.TargetAddress);
                // OnLinkClicked is protected; calling it with the label's first link raises
                // LinkClicked as a mouse click would.
                Action fromProject = () => typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(page.Get<LinkLabel>("_llFromProject"), new object[] { new LinkLabelLinkClickedEventArgs(page.Get<LinkLabel>("_llFromProject").Links[0]) });
                fromProject();
                // The link copies the address from the project into both the text box and the
                // settings.
                Assert.Equal("0301.1001", page.Get<TextBox>("_tbAddress").Text);
                Assert.Equal("0301.1001", page.Comm.TargetAddress);
                // The link's copy is one undo step, which brings the typed address back.
                page.Host.Undo();
                Assert.Equal("0301.7", page.Comm.TargetAddress);

                page.Click("_rbNetworkScanCommAddr");
                Assert.Equal(PlcCommAddressDerivation.NetworkScan, page.Comm.AddressDerivationType);
                // In network scan mode the fixed address box is disabled. The same link now copies
                // the node name and target version instead.
                Assert.False(page.Get<TextBox>("_tbAddress").Enabled);
                string version = page.Comm.NetworkScanTargetVersion;
                fromProject();
                Assert.Equal(("PLC1-Node", "3.5.18.0"), (page.Comm.NetworkScanNodeName, page.Comm.NetworkScanTargetVersion));
                page.Host.Undo();
                Assert.Equal(version, page.Comm.NetworkScanTargetVersion);

                page.Click("_rbDynamic");
                Assert.Equal(PlcCommAddressDerivation.SymbolicLinkName, page.Comm.AddressDerivationType);
                string[] offered = null;
                // PerformClick on btLaunchIA shows the input assistant and does not return until
                // that dialog closes. A WinForms Timer keeps ticking inside the dialog's message
                // loop, so its handler finds the form named "InputAssistant", records the offered
                // items, picks the first one and presses OK. Stopping the timer first keeps later
                // ticks from acting on the dialog again.
                var timer = new Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "InputAssistant");
                    if (dialog == null)
                        return;
                    timer.Stop();
                    var list = (ListBox)dialog.Controls.Find("_variables", true)[0];
                    offered = list.Items.Cast<string>().ToArray();
                    list.SelectedIndex = 0;
                    ((Button)dialog.Controls.Find("_ok", true)[0]).PerformClick();
                };
                timer.Start();
                page.Get<Button>("btLaunchIA").PerformClick();
                timer.Dispose();
                // Only the ConnectionSetup variable is offered, shown with its type. Choosing it
                // stores the name without the type.
                Assert.Equal(new[] { "GVL_App2.connSetup : DatasourceAppV3.ConnectionSetup" }, offered);
                Assert.Equal("GVL_App2.connSetup", page.Comm.DynSettingVarName);
                Assert.Equal("GVL_App2.connSetup", page.Get<Control>("iecTxtEditor").Text);
                // Keys go to the editor's inner text box and are appended, so the name gains "_2".
                Type(page.Get<Control>("iecTxtEditor"), "_2");
                Assert.Equal("GVL_App2.connSetup_2", page.Comm.DynSettingVarName);
            }
        }

        [Fact]
        public void NetworkScanCheckBoxesAndLocationStoreTheirFlags()
        {
            using (var page = new Page())
            {
                page.Click("_rbNetworkScanCommAddr");
                // SearchAll is already set, so checking the four boxes adds their four flags to
                // it.
                foreach (string box in new[] { "_cbNodeName", "_cbTargetType", "_cbTargetId", "_cbTargetVersion" })
                    page.Get<CheckBox>(box).Checked = true;
                Assert.Equal(Flags.UseNodeName | Flags.UseTargetType | Flags.UseTargetId | Flags.UseTargetVersion | Flags.SearchAll, page.Comm.NetworkScanFlags);
                Type(page.Get<TextBox>("_tbNodeName"), "Node7");
                Assert.Equal("Node7", page.Comm.NetworkScanNodeName);

                page.Get<CheckBox>("_cbTargetType").Checked = false;
                // Index 0 replaces SearchAll with SearchFirst. Checking the location box adds
                // RestrictToNetworkLocationIncludingPlc with the default DirectChildOfPlc.
                page.Get<ComboBox>("_cbSearchType").SelectedIndex = 0;
                page.Get<CheckBox>("_chkNetworkLocation").Checked = true;
                Assert.Equal(Flags.UseNodeName | Flags.UseTargetId | Flags.UseTargetVersion | Flags.SearchFirst | Flags.RestrictToNetworkLocationIncludingPlc, page.Comm.NetworkScanFlags);
                Assert.Equal(NetworkLocationType.DirectChildOfPlc, page.Comm.NetworkLocation);

                var location = page.Get<ComboBox>("_cbNetworkLocationType");
                // The combo's indices match NetworkLocationType values, so the enum is cast to
                // select one.
                location.SelectedIndex = (int)NetworkLocationType.DirectChildOfAddress;
                // Masking both restriction flags checks that DirectChildOfAddress leaves only
                // RestrictToNetworkLocation set, not both.
                Assert.Equal(Flags.RestrictToNetworkLocation, page.Comm.NetworkScanFlags & (Flags.RestrictToNetworkLocation | Flags.RestrictToNetworkLocationIncludingPlc));
                Assert.Equal(NetworkLocationType.DirectChildOfAddress, page.Comm.NetworkLocation);
                // Only the address-based location shows the box for the parent address, which
                // fills NetworkScanChildOf.
                Assert.True(page.Get<TextBox>("_tbNetworkLocation").Visible);
                Type(page.Get<TextBox>("_tbNetworkLocation"), "0301");
                Assert.Equal("0301", page.Comm.NetworkScanChildOf);
                location.SelectedIndex = (int)NetworkLocationType.DirectChildOfPlcOrAddress;
                Assert.Equal(NetworkLocationType.DirectChildOfPlcOrAddress, page.Comm.NetworkLocation);
            }
        }

        [Fact]
        public void NonIntegerBufferSizeOrTargetTypeShowsTheErrorAndStoresNothing()
        {
            using (var page = new Page())
            {
                // Expert settings reveal the buffer size box.
                page.Get<CheckBox>("_cbExpertSettings").Checked = true;
                var buffer = page.Get<NumericUpDown>("_numDefaultCommBuffer");
                Assert.True(buffer.Visible);
                int before = page.Comm.InitialCommBufferSize;
                Type(buffer, "2000.5", replace: true);
                // Moving the focus away makes the box validate "2000.5". The error appears and the
                // stored size keeps its old value until an integer such as 3000 is entered.
                page.Get<CheckBox>("_cbExpertSettings").Focus();
                Assert.Equal(Strings.IntValueRequested, page.Error("_numDefaultCommBuffer"));
                Assert.Equal(before, page.Comm.InitialCommBufferSize);
                Type(buffer, "3000", replace: true);
                page.Get<CheckBox>("_cbExpertSettings").Focus();
                Assert.Equal("", page.Error("_numDefaultCommBuffer"));
                Assert.Equal(3000, page.Comm.InitialCommBufferSize);

                page.Click("_rbNetworkScanCommAddr");
                page.Get<CheckBox>("_cbTargetType").Checked = true;
                // The target type box shows the error as soon as "x1" is typed, without a focus
                // change, and the stored type stays 0.
                Type(page.Get<TextBox>("_tbTargetType"), "x1", replace: true);
                Assert.Equal(Strings.IntValueRequested, page.Error("_tbTargetType"));
                Assert.Equal(0, page.Comm.NetworkScanTargetType);
            }
        }

        [Fact]
        public void UndoAndRedoRestoreTheSettingsAndTheControls()
        {
            using (var page = new Page())
            {
                // The credentials control's edit reaches the settings as the host's undo action, through the page.
                int steps = page.Host.UndoCount;
                page.Get<ComboBox>("_provision").SelectedIndex = (int)CredentialsUserPasswordProvision.Fixed;
                Assert.Equal((CredentialsUserPasswordProvision.Fixed, steps + 1), (page.Comm.CredentialsProvision, page.Host.UndoCount));
                page.Click("_rbNetworkScanCommAddr");
                // Each typed key is its own undo step, so one undo turns "AB" into "A".
                Type(page.Get<TextBox>("_tbTargetId"), "AB");

                page.Host.Undo();
                Assert.Equal("A", page.Comm.NetworkScanTargetId);
                page.Host.Undo();
                // The second undo clears the id and the third undoes the radio click. Both the
                // type and the radio return to the fixed address.
                page.Host.Undo();
                Assert.Equal(PlcCommAddressDerivation.Address, page.Comm.AddressDerivationType);
                Assert.True(page.Get<RadioButton>("_rbFixCommAddr").Checked);
                Assert.Equal("", page.Get<TextBox>("_tbTargetId").Text);

                // Redo replays the steps in order: first the mode, then the "A" typed into the id.
                page.Host.Redo();
                Assert.Equal(PlcCommAddressDerivation.NetworkScan, page.Comm.AddressDerivationType);
                Assert.True(page.Get<RadioButton>("_rbNetworkScanCommAddr").Checked);
                page.Host.Redo();
                Assert.Equal("A", page.Get<TextBox>("_tbTargetId").Text);
                Assert.Equal("A", page.Comm.NetworkScanTargetId);

                // A new edit after redo is one more step, and undoing it brings network scan back.
                page.Click("_rbAutomatic");
                Assert.Equal(PlcCommAddressDerivation.FromApplication, page.Comm.AddressDerivationType);
                page.Host.Undo();
                Assert.Equal(PlcCommAddressDerivation.NetworkScan, page.Comm.AddressDerivationType);
            }
        }

        [Fact]
        public void ReadOnlySettingsTakeNoKeystrokes()
        {
            // The example's own settings are kept and shown read-only, so the tree and the
            // provider type combo are disabled.
            using (var page = new Page(keepSettings: true, readOnly: true))
            {
                PlcCommAddressDerivation before = page.Comm.AddressDerivationType;
                Assert.False(page.Get<TreeTableView>("_ttv").Enabled);
                Assert.False(page.Get<ComboBox>("_cbProviderType").Enabled);
                int changes = 0;
                page.Get<TextBox>("_tbAddress").TextChanged += (s, e) => changes++;
                Type(page.Get<TextBox>("_tbAddress"), "0301");
                // No TextChanged fires, so every key was handled and rejected.
                Assert.Equal(0, changes);
                page.Click("_rbNetworkScanCommAddr");
                Assert.Equal("", page.Get<TextBox>("_tbAddress").Text);
                Assert.Equal("", page.Comm.TargetAddress);
                Assert.True(page.Get<RadioButton>("_rbFixCommAddr").Checked);
                Assert.Equal(before, page.Comm.AddressDerivationType);
                // Clicking a radio changes neither the settings nor the radio shown, and no undo
                // step is recorded.
                Assert.Equal(0, page.Host.UndoCount);
            }
        }
    }
}
