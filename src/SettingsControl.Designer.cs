namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
	partial class SettingsControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox _cbProviderType;
		private System.Windows.Forms.Label _lbProviderType;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _ttv;
		private System.Windows.Forms.Label _lbChooseFile;
		private System.Windows.Forms.TextBox _tbChooseFile;
		private System.Windows.Forms.Button _btChooseFile;
		private CommunicationControl _comControl;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsControl));
			this._cbProviderType = new System.Windows.Forms.ComboBox();
			this._lbProviderType = new System.Windows.Forms.Label();
			this._ttv = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._lbChooseFile = new System.Windows.Forms.Label();
			this._tbChooseFile = new System.Windows.Forms.TextBox();
			this._btChooseFile = new System.Windows.Forms.Button();
			this._comControl = new CommunicationControl();
			this.SuspendLayout();
			// 
			// _cbProviderType
			// 
			resources.ApplyResources(this._cbProviderType, "_cbProviderType");
			this._cbProviderType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cbProviderType.Name = "_cbProviderType";
			this._cbProviderType.SelectedIndexChanged += new System.EventHandler(this._cbProviderType_SelectedIndexChanged);
			// 
			// _lbProviderType
			// 
			resources.ApplyResources(this._lbProviderType, "_lbProviderType");
			this._lbProviderType.Name = "_lbProviderType";
			// 
			// _ttv
			// 
			this._ttv.AllowColumnReorder = false;
			resources.ApplyResources(this._ttv, "_ttv");
			this._ttv.AutoRestoreSelection = false;
			this._ttv.BackColor = System.Drawing.SystemColors.Window;
			this._ttv.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._ttv.DoNotShrinkColumnsAutomatically = true;
			this._ttv.ForceFocusOnClick = false;
			this._ttv.GridLines = false;
			this._ttv.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._ttv.ImmediateEdit = false;
			this._ttv.Indent = 20;
			this._ttv.KeepColumnWidthsAdjusted = true;
			this._ttv.Model = null;
			this._ttv.MultiSelect = false;
			this._ttv.Name = "_ttv";
			this._ttv.NoSearchStrings = false;
			this._ttv.OnlyWhenFocused = false;
			this._ttv.OpenEditOnDblClk = false;
			this._ttv.ReadOnly = false;
			this._ttv.Scrollable = true;
			this._ttv.ShowLines = true;
			this._ttv.ShowPlusMinus = true;
			this._ttv.ShowRootLines = true;
			this._ttv.ToggleOnDblClk = false;
			this._ttv.SelectionChanged += new System.EventHandler(this._ttv_SelectionChanged);
			// 
			// _lbChooseFile
			// 
			resources.ApplyResources(this._lbChooseFile, "_lbChooseFile");
			this._lbChooseFile.Name = "_lbChooseFile";
			// 
			// _tbChooseFile
			// 
			resources.ApplyResources(this._tbChooseFile, "_tbChooseFile");
			this._tbChooseFile.Name = "_tbChooseFile";
			this._tbChooseFile.TextChanged += new System.EventHandler(this._tbChooseFile_TextChanged);
			// 
			// _btChooseFile
			// 
			resources.ApplyResources(this._btChooseFile, "_btChooseFile");
			this._btChooseFile.Name = "_btChooseFile";
			this._btChooseFile.UseVisualStyleBackColor = true;
			this._btChooseFile.Click += new System.EventHandler(this._btChooseFile_Click);
			// 
			// _comControl
			// 
			resources.ApplyResources(this._comControl, "_comControl");
			this._comControl.Name = "_comControl";
			// 
			// SettingsControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this._comControl);
			this.Controls.Add(this._btChooseFile);
			this.Controls.Add(this._tbChooseFile);
			this.Controls.Add(this._lbChooseFile);
			this.Controls.Add(this._ttv);
			this.Controls.Add(this._cbProviderType);
			this.Controls.Add(this._lbProviderType);
			this.Name = "SettingsControl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
