/*
 * A WinForms control that swaps its designer placeholder text box for a single-line IEC text
 * editor created by the environment, then forwards text, tooltip and event wiring to that editor.
 * Until InitializeIecTextEditor is called, the attach and tooltip methods do nothing and Text
 * reads as empty. IntelliSense items come from a builder queried with the stored project handle
 * and application GUID, and are filtered to selectable entries or entries that have children. A
 * second text box shows the text, greyed, while the control is disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3.UtilControls
{
    /// <summary>
    /// The SingleLineIECTextEditorControl
    /// </summary>
    public class SingleLineIECTextEditorControl : System.Windows.Forms.UserControl, ISuppressStandardControlHandling
    {
        /// <summary>
        /// This is null until InitializeIecTextEditor runs. The public members test for null before
        /// using it; the IntelliSense callback does not, because it is registered only on the
        /// editor itself.
        /// </summary>
        private PELTELOR.ElreVia.IECTextEditor.ISingleLineIECTextEditor12 _iecTextEditor;
        /// <summary>
        /// These are stored at initialization and passed to the IntelliSense builder on each
        /// lookup.
        /// </summary>
        private int _iProjectHandle;
        private System.Guid _applObjectGuid;

        private IContainer components;
        /// <summary>
        /// A designer-placed box whose bounds, anchor, text, font and colors seed the editor. It is
        /// removed from its parent once the editor is in place.
        /// </summary>
        private TextBox _tbIecTextEditorPlaceholder;
        /// <summary>
        /// This box takes the placeholder's bounds and stays behind the editor. It becomes the
        /// visible, greyed copy of the text when the control is disabled.
        /// </summary>
        private TextBox _tbBorder;
        private ToolTip _toolTip;

        /// <summary>
        /// Constructor
        /// </summary>
        public SingleLineIECTextEditorControl()
        {
            InitializeComponent();
            EnabledChanged += new EventHandler(SingleLineIECTextEditorControl_EnabledChanged);
        }

        /// <summary />
        public bool HandleStandardCommandByView(System.Guid gdStandardCommand)
        {
            // Returns true only for the undo and redo command GUIDs, and false for every other
            // command.
            if (gdStandardCommand == Guids.EditUndo || gdStandardCommand == Guids.EditRedo)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// wrapper for internal text editor
        /// </summary>
        /// <param name="eventHandler">the event handler delegate to call</param>
        public void AttachTextChangedEventHandler(EventHandler eventHandler)
        {
            if (_iecTextEditor != null)
            {
                // Calls made before initialization have no effect and are not replayed later.
                _iecTextEditor.TextChanged += eventHandler.Invoke;
            }
        }

        /// <summary>
        /// wrapper for internal text editor
        /// </summary>
        /// <param name="eventHandler">the event handler delegate to call</param>
        public void AttachKeyPressEventHandler(KeyPressEventHandler eventHandler)
        {
            if (_iecTextEditor != null)
            {
                _iecTextEditor.KeyPress += eventHandler.Invoke;
            }
        }

        /// <summary>
        /// sets the TextToolTip
        /// </summary>
        /// <param name="text">the tooltip text</param>
        public void SetToolTip(String text)
        {
            if (_iecTextEditor != null)
            {
                _iecTextEditor.ToolTip = text;
            }
        }

        /// <summary>
        /// wrapper for internal editor
        /// </summary>
        /// <param name="iProjectHandle">project handle</param>
        /// <param name="applObjectGuid">application guid</param>
        /// <param name="inputAssistantCategories">list of input assisstance related categories</param>
        public void InitializeIecTextEditor(int iProjectHandle, System.Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories)
        {
            // Runs only once. Later calls keep the first editor, handle and GUID and ignore their
            // arguments.
            if (_iecTextEditor == null)
            {
                _iecTextEditor = APEnvironment.CreateSingleLineIECTextEditor();
                _iecTextEditor.AcceptsTab = false;
                _iecTextEditor.SupppressStandardControlHandling = this;
                _iecTextEditor.InputAssistantCategories = inputAssistantCategories;
                _iecTextEditor.SetIntelliSenseItemsCallback(IntelliSenseItemsCallback);
                // The editor is inset by 2 pixels on every side. For example, a placeholder at
                // (10, 10) sized 200x24 gives the editor (12, 12) sized 196x20.
                var rectangle = new Rectangle(_tbIecTextEditorPlaceholder.Bounds.X + 2, _tbIecTextEditorPlaceholder.Bounds.Y + 2,
                    _tbIecTextEditorPlaceholder.Bounds.Width - 4, _tbIecTextEditorPlaceholder.Bounds.Height - 4);
                _iecTextEditor.Bounds = rectangle;
                _iecTextEditor.Control.Anchor = _tbIecTextEditorPlaceholder.Anchor;
                _iecTextEditor.Text = _tbIecTextEditorPlaceholder.Text;
                _iecTextEditor.Font = _tbIecTextEditorPlaceholder.Font;
                _iecTextEditor.ForeColor = _tbIecTextEditorPlaceholder.ForeColor;
                _iecTextEditor.BackColor = _tbIecTextEditorPlaceholder.BackColor;
                _iecTextEditor.Control.TabIndex = 0;
                // The editor is added to the placeholder's parent before the placeholder is
                // removed. The placeholder's bounds and anchor are still read afterwards to
                // position the border box.
                _tbIecTextEditorPlaceholder.Parent.Controls.Add(_iecTextEditor.Control);
                _tbIecTextEditorPlaceholder.Parent.Controls.Remove(_tbIecTextEditorPlaceholder);
                _iecTextEditor.Control.BringToFront();
                // The border keeps the uninset bounds, so it frames the 2-pixel inset editor.
                _tbBorder.Bounds = _tbIecTextEditorPlaceholder.Bounds;
                _tbBorder.Anchor = _tbIecTextEditorPlaceholder.Anchor;

                _iProjectHandle = iProjectHandle;
                _applObjectGuid = applObjectGuid;
            }
        }

        /// <summary>
        /// text of the control
        /// </summary>
        public override string Text
        {
            get
            {
                string val = string.Empty;
                if (_iecTextEditor != null)
                {
                    val = _iecTextEditor.Text;
                }
                return val;
            }
            set
            {
                // A null value is written as an empty string. Exceptions from the editor are
                // swallowed, and before initialization the value is discarded rather than stored.
                try
                {
                    if (_iecTextEditor != null)
                    {
                        if (value == null)
                        {
                            _iecTextEditor.Text = string.Empty;
                        }
                        else
                        {
                            _iecTextEditor.Text = value;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The editor calls this with the access path typed so far. It fills three parallel arrays
        /// of equal length, one entry per filtered item, and uses an empty description where an
        /// item has no comment.
        /// </summary>
        private void IntelliSenseItemsCallback(string stAccessPath, out System.Drawing.Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
        {
            // Keywords are never added to the suggestions.
            bIncludeKeywordsIfAppropriate = false;
            var builder = APEnvironment.CreateIntelliSenseBuilder();
            builder.Categories = _iecTextEditor.InputAssistantCategories;
            var selectables = GetSelectable(builder.GetItems(stAccessPath, _iProjectHandle, _applObjectGuid));

            int count = selectables.Count;
            icons = new System.Drawing.Icon[count];
            texts = new string[count];
            descriptions = new string[count];
            for (int i = 0; i != count; ++i)
            {
                // Each item is cast to IInputAssistantItem2 to read its icon, name and comment.
                var item = selectables[i] as IInputAssistantItem2;
                icons[i] = item.Icon;
                texts[i] = item.Name;
                if (item.Comment == null)
                    descriptions[i] = string.Empty;
                else
                    descriptions[i] = item.Comment;
            }
        }

        /// <summary>
        /// Keeps items that are selectable or have at least one child, in their original order, so
        /// non-selectable items with children are still offered.
        /// </summary>
        private static IList<IInputAssistantItem> GetSelectable(IEnumerable<IInputAssistantItem> items)
        {
            List<IInputAssistantItem> retList = new List<IInputAssistantItem>();
            foreach (IInputAssistantItem item in items)
            {
                if (item.Selectable || item.GetItems().Length > 0)
                    retList.Add(item);
            }
            return retList;
        }

        private void SingleLineIECTextEditorControl_EnabledChanged(Object sender, EventArgs e)
        {
            // Enabling only shows the editor again; the border box keeps the disabled look set
            // earlier and stays hidden behind the editor.
            if (Enabled)
            {
                //Enable
                if (_iecTextEditor != null)
                {
                    _iecTextEditor.Control.Visible = true;
                }
            }
            else
            {
                //Disable
                if (_iecTextEditor != null)
                {
                    // Hides the editor and copies its current text into the greyed border box so
                    // the value stays readable. Before initialization nothing changes here.
                    _iecTextEditor.Control.Visible = false;
                    if (_tbBorder != null)
                    {
                        _tbBorder.Enabled = false;
                        _tbBorder.BackColor = SystemColors.Control;
                        _tbBorder.ForeColor = SystemColors.GrayText;
                        _tbBorder.Text = _iecTextEditor.Text;
                    }
                }
            }
        }

        /// <summary>
        /// clean up any resources being used
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container owns the tooltip created in InitializeComponent, so
            // disposing it releases the tooltip.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SingleLineIECTextEditorControl));
            this._tbIecTextEditorPlaceholder = new System.Windows.Forms.TextBox();
            this._tbBorder = new System.Windows.Forms.TextBox();
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // _tbIecTextEditorPlaceholder
            // 
            resources.ApplyResources(this._tbIecTextEditorPlaceholder, "_tbIecTextEditorPlaceholder");
            this._tbIecTextEditorPlaceholder.Name = "_tbIecTextEditorPlaceholder";
            // 
            // _tbBorder
            // 
            resources.ApplyResources(this._tbBorder, "_tbBorder");
            this._tbBorder.Name = "_tbBorder";
            // 
            // SingleLineIECTextEditorControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this._tbIecTextEditorPlaceholder);
            this.Controls.Add(this._tbBorder);
            resources.ApplyResources(this, "$this");
            this.Name = "SingleLineIECTextEditorControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
