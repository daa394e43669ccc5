// Stand-in for the host IDE: the user/password credentials control of a data source provider's settings page.
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourcesObject.Provider
{
    // A provision combo (none, fixed, asked at run time) with user and password boxes, enabled for fixed
    // credentials; every edit goes to the host as an undo action, and keystrokes are refused without settings to modify.
    public class CredentialsUserPasswordControl : UserControl, IProviderCredentialsControl
    {
        static readonly string[] s_provisions = { "No credentials", "Fixed user and password", "Asked at run time" };
        readonly ComboBox _provision = new ComboBox { Name = "_provision", DropDownStyle = ComboBoxStyle.DropDownList };
        readonly TextBox _user = new TextBox { Name = "_user" };
        readonly TextBox _password = new TextBox { Name = "_password", UseSystemPasswordChar = true };
        IProviderCredentialsControlHost _host;
        bool _loading;

        public CredentialsUserPasswordControl()
        {
            Size = new Size(544, 84);
            AddRow(0, "Credentials", _provision);
            AddRow(1, "User", _user);
            AddRow(2, "Password", _password);
            _provision.Items.AddRange(s_provisions);
            _provision.SelectedIndexChanged += (s, e) => Edit(c => c.CredentialsProvision, (c, v) => c.CredentialsProvision = v, (CredentialsUserPasswordProvision)Math.Max(0, _provision.SelectedIndex));
            _user.TextChanged += (s, e) => Edit(c => c.Username, (c, v) => c.Username = v, _user.Text);
            _password.TextChanged += (s, e) => Edit(c => c.Password, (c, v) => c.Password = v, _password.Text);
            _user.KeyPress += RefuseWhenReadOnly;
            _password.KeyPress += RefuseWhenReadOnly;
        }

        void AddRow(int row, string caption, Control editor)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(0, 4 + 28 * row), Size = new Size(112, 18) });
            editor.Location = new Point(118, 1 + 28 * row);
            editor.Width = Width - 118;
            editor.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(editor);
        }

        public Control Control => this;

        public void Initialize(IProviderCredentialsControlHost host) { _host = host; Reload(); }

        public void Reload()
        {
            var c = _host?.GetSettingsToRead() as IProviderCredentialsUserPassword;
            _loading = true;
            try
            {
                _provision.SelectedIndex = c == null ? -1 : (int)c.CredentialsProvision;
                if (_user.Text != (c?.Username ?? "")) _user.Text = c?.Username ?? "";
                if (_password.Text != (c?.Password ?? "")) _password.Text = c?.Password ?? "";
                _user.Enabled = _password.Enabled = c != null && c.CredentialsProvision == CredentialsUserPasswordProvision.Fixed;
            }
            finally { _loading = false; }
        }

        void RefuseWhenReadOnly(object sender, KeyPressEventArgs e) => e.Handled = _host?.GetSettingsToModify() == null;

        void Edit<T>(Func<IProviderCredentialsUserPassword, T> get, Action<IProviderCredentialsUserPassword, T> set, T value)
        {
            if (_loading || _host == null)
                return;
            var c = _host.GetSettingsToModify() as IProviderCredentialsUserPassword;
            if (c == null) { Reload(); return; }
            T old = get(c);
            if (Equals(old, value))
                return;
            _host.BeginCompoundAction("");
            try { _host.PerformUndoAction(new CredentialsAction<T>(this, set, value, old)); }
            finally { _host.EndCompoundAction(); }
        }

        class CredentialsAction<T> : IUndoableAction
        {
            readonly CredentialsUserPasswordControl _control;
            readonly Action<IProviderCredentialsUserPassword, T> _set;
            readonly T _new, _old;
            public CredentialsAction(CredentialsUserPasswordControl control, Action<IProviderCredentialsUserPassword, T> set, T newValue, T oldValue) { _control = control; _set = set; _new = newValue; _old = oldValue; }
            public string Description => string.Empty;
            public object Undo() { Assign(_old); return null; }
            public object Redo() { Assign(_new); return null; }
            public bool Merge(IUndoableAction action) => false;
            void Assign(T value)
            {
                if (_control._host?.GetSettingsToModify() is IProviderCredentialsUserPassword c)
                    _set(c, value);
                _control.Reload();
            }
        }
    }
}
