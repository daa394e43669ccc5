// Stand-in for the host IDE: input assistant categories and service, the single-line IEC text editor (on a TextBox), object manager utilities.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using Registry = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.InputAssistant
{
    [Flags]
    public enum CategoryFlags { None = 0, CAF_AddVariableTypeData = 1 }

    public delegate bool AcceptVariableEventHandler(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent);

    public interface IInputAssistantCategory { }

    public interface IInputAssistantCategory2
    {
        void SetFlag(CategoryFlags flag, bool value);
    }

    public interface IVariablesInputAssistantCategory : IInputAssistantCategory
    {
        string Name { set; }
        AcceptVariableEventHandler CallbackVariable { set; }
        TypeClass[] typeClasses { set; }
    }

    public interface IInputAssistantItem
    {
        bool Selectable { get; }
        IInputAssistantItem[] GetItems();
    }

    public interface IInputAssistantItem2 : IInputAssistantItem
    {
        Icon Icon { get; }
        string Name { get; }
        string Comment { get; }
    }

    public interface IInputAssistantService
    {
        string Invoke(IInputAssistantCategory[] categories, string stInitialText, string stAccessPath, IInputAssistantItem preselectedItem,
            IInputAssistantCategory initialCategory, object context, int projectHandle, Guid objectGuid, IWin32Window owner);
    }

    // The dialog shows neither the category's name nor its flags, so they are not kept.
    public class VariablesInputAssistantCategory : IVariablesInputAssistantCategory, IInputAssistantCategory2
    {
        public string Name { set { } }
        public AcceptVariableEventHandler CallbackVariable { get; set; }
        public TypeClass[] typeClasses { get; set; } = new TypeClass[0];
        public void SetFlag(CategoryFlags flag, bool value) { }
    }

    // A variable: selectable, without icon or sub-items.
    public class InputAssistantItem : IInputAssistantItem2
    {
        public InputAssistantItem(string name, string comment = null) { Name = name; Comment = comment; }
        public bool Selectable => true;
        public Icon Icon => null;
        public string Name { get; }
        public string Comment { get; }
        public IInputAssistantItem[] GetItems() => new IInputAssistantItem[0];
    }

    // Lists "GVL.var" of the global variable lists and programs of the application at or above the object, filtered by the categories.
    public static class InputAssistantVariables
    {
        public static List<InputAssistantItem> Collect(IEnumerable<IInputAssistantCategory> categories, int projectHandle, Guid objectGuid)
        {
            var result = new List<InputAssistantItem>();
            IObjectManager om = Registry.Singleton.Shared<IObjectManager>();
            Guid app = objectGuid;
            while (om != null && om.ExistsObject(projectHandle, app))
            {
                IMetaObjectStub mos = om.GetMetaObjectStub(projectHandle, app);
                if (typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(mos.ObjectType))
                    break;
                app = mos.ParentObjectGuid;
            }
            ICompileContext ctx = Registry.Singleton.Shared<ILanguageModelManager15>()?.GetCompileContext(app);
            if (ctx == null)
                return result;
            foreach (VariablesInputAssistantCategory cat in (categories ?? new IInputAssistantCategory[0]).OfType<VariablesInputAssistantCategory>())
                foreach (ISignature sig in ctx.AllSignatures.Where(s => s.POUType == Operator.GlobalVariableList || s.POUType == Operator.Program))
                    foreach (IVariable v in sig.All)
                        if (v.Type != null && (cat.typeClasses == null || cat.typeClasses.Length == 0 || cat.typeClasses.Contains(v.Type.Class))
                            && (cat.CallbackVariable?.Invoke(null, sig, v, sig, sig) ?? true) && !result.Any(i => i.Name == sig.OrgName + "." + v.OrgName))
                            result.Add(new InputAssistantItem(sig.OrgName + "." + v.OrgName, v.Type.ToString()));
            return result;
        }
    }

    // A dialog listing the variables the categories offer; gives the one chosen, or "" when cancelled.
    public class InputAssistantService : IInputAssistantService
    {
        public string Invoke(IInputAssistantCategory[] categories, string stInitialText, string stAccessPath, IInputAssistantItem preselectedItem,
            IInputAssistantCategory initialCategory, object context, int projectHandle, Guid objectGuid, IWin32Window owner)
        {
            using (var form = new Form { Name = "InputAssistant", Text = "Input Assistant", ClientSize = new Size(400, 300), StartPosition = FormStartPosition.CenterParent })
            {
                var list = new ListBox { Name = "_variables", Dock = DockStyle.Fill };
                list.Items.AddRange(InputAssistantVariables.Collect(categories, projectHandle, objectGuid).Select(i => i.Name + " : " + i.Comment).ToArray());
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
                var cancel = new Button { Name = "_cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
                var ok = new Button { Name = "_ok", Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                list.DoubleClick += (s, e) => ok.PerformClick();
                form.Controls.Add(list);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog(owner) != DialogResult.OK || list.SelectedItem == null)
                    return string.Empty;
                string chosen = (string)list.SelectedItem;
                return chosen.Substring(0, chosen.IndexOf(" : ", StringComparison.Ordinal));
            }
        }
    }
}

namespace PELTELOR.ElreVia.IECTextEditor
{
    public delegate void IntelliSenseItemsHandler(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate);

    public interface ISingleLineIECTextEditor12
    {
        bool AcceptsTab { set; }
        ISuppressStandardControlHandling SupppressStandardControlHandling { set; }
        IInputAssistantCategory[] InputAssistantCategories { get; set; }
        void SetIntelliSenseItemsCallback(IntelliSenseItemsHandler callback);
        Rectangle Bounds { set; }
        Control Control { get; }
        string Text { get; set; }
        Font Font { set; }
        Color ForeColor { set; }
        Color BackColor { set; }
        string ToolTip { set; }
        event EventHandler TextChanged;
        event KeyPressEventHandler KeyPress;
    }

    public interface IIntelliSenseBuilder
    {
        IInputAssistantCategory[] Categories { set; }
        IInputAssistantItem[] GetItems(string accessPath, int projectHandle, Guid applicationGuid);
    }

    public class IntelliSenseBuilder : IIntelliSenseBuilder
    {
        public IInputAssistantCategory[] Categories { get; set; }
        public IInputAssistantItem[] GetItems(string accessPath, int projectHandle, Guid applicationGuid)
            => InputAssistantVariables.Collect(Categories, projectHandle, applicationGuid)
                .Where(i => i.Name.StartsWith(accessPath ?? string.Empty, StringComparison.OrdinalIgnoreCase)).ToArray();
    }

    // Ctrl+Space asks the intellisense callback and offers its texts in a menu.
    public class SingleLineIECTextEditor : ISingleLineIECTextEditor12
    {
        readonly TextBox _textBox = new TextBox { Multiline = false, BorderStyle = BorderStyle.None };
        readonly ToolTip _toolTip = new ToolTip();

        public SingleLineIECTextEditor()
        {
            _textBox.KeyDown += (s, e) => { if (e.Control && e.KeyCode == Keys.Space) { e.SuppressKeyPress = true; ShowIntelliSense(); } };
        }

        public string[] QueryIntelliSense()
        {
            string[] texts = new string[0];
            IntelliSenseItemsCallback?.Invoke(_textBox.Text, out Icon[] icons, out texts, out string[] descriptions, out bool keywords);
            return texts ?? new string[0];
        }

        void ShowIntelliSense()
        {
            var menu = new ContextMenuStrip();
            foreach (string t in QueryIntelliSense())
                menu.Items.Add(t, null, (s, e) => { _textBox.Text = t; _textBox.SelectionStart = t.Length; });
            if (menu.Items.Count > 0)
                menu.Show(_textBox, new Point(0, _textBox.Height));
        }
        public bool AcceptsTab { set => _textBox.AcceptsTab = value; }
        public ISuppressStandardControlHandling SupppressStandardControlHandling { set { } }
        public IInputAssistantCategory[] InputAssistantCategories { get; set; }
        public IntelliSenseItemsHandler IntelliSenseItemsCallback { get; private set; }
        public void SetIntelliSenseItemsCallback(IntelliSenseItemsHandler callback) => IntelliSenseItemsCallback = callback;
        public Rectangle Bounds { set => _textBox.Bounds = value; }
        public Control Control => _textBox;
        public string Text { get => _textBox.Text; set => _textBox.Text = value; }
        public Font Font { set => _textBox.Font = value; }
        public Color ForeColor { set => _textBox.ForeColor = value; }
        public Color BackColor { set => _textBox.BackColor = value; }
        public string ToolTip { set => _toolTip.SetToolTip(_textBox, value); }
        public event EventHandler TextChanged { add => _textBox.TextChanged += value; remove => _textBox.TextChanged -= value; }
        public event KeyPressEventHandler KeyPress { add => _textBox.KeyPress += value; remove => _textBox.KeyPress -= value; }
    }
}

namespace PELTELOR.ElreVia.ObjectManagerUtilities
{
    public interface IObjectManagerUtilities3 { }
}
