/*
 * Edits the communication settings of a data source: how the PLC address is derived (from the
 * application, a fixed address, a network scan or a dynamic variable), the network-scan criteria,
 * the initial communication buffer size and the credentials. Initialize stores the host, builds
 * the credentials sub-control and the IEC text editor, then calls UpdateProviders to copy the
 * stored settings into the controls. While that copy runs, _bDuringLoad is set, so the change
 * handlers it triggers record nothing. Outside loading, each handler fetches writable settings,
 * calls Reload if there are none, and otherwise performs an Assign…Action inside a compound action
 * on _parentControl.Host. EnableControls then enables, hides, moves and resizes panels by the
 * heights measured in the constructor and rescaled in ScaleControl.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourcesObject;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DeviceIdentificationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Online;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.TargetSettings;
using IVariable = PELTELOR.ElreVia.Core.LanguageModel.IVariable;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3 {
	/// <summary>
	/// Implements IProviderSettingsControl; its Control property returns the instance itself, so
	/// the host embeds this control directly.
	/// </summary>
	public class CommunicationControl : UserControl, IProviderSettingsControl {
		/// <summary>
		/// Created in Initialize and reloaded at the end of every UpdateProviders, so
		/// UpdateProviders can only run after Initialize.
		/// </summary>
		private IProviderCredentialsControl _credentialsControl;
		/// <summary>
		/// Starts true because the designer layout shows the manual panel; EnableControls clears it
		/// when it subtracts _manualConfigPanelHeight and sets it again when it adds the height
		/// back, so each shift happens once.
		/// </summary>
		private bool _manualConfigurationExpanded = true;
		/// <summary>
		/// One-element array holding the user-defined-variable category for the input assistant;
		/// the element stays null if the environment returns no category.
		/// </summary>
		private IInputAssistantCategory[] _inpAssCategoriesUserdef;
		// WORKAROUND to prevent messages during initialization of controls.
		private bool _bDuringLoad = false;
		// WORKAROUND to prevent some strange behaviour when OnRadioButtonChanged is fired twice
		private bool _bDuringRadioChanged = false;
		// WORKAROUND: make sure that TAB key jumps to next control without errors, because
		//             on TAB all TextBox controls fire their onChange event 
		private bool _inChange = false;
		/// <summary>
		/// Designer height of the manual configuration panel; the group box and first splitter
		/// shrink or grow by this amount when that panel collapses or expands.
		/// </summary>
		private int _manualConfigPanelHeight;
		/// <summary>
		/// True while the Automatic/Manual radios are hidden and the panel below them has been
		/// shifted for an application from another project; it keeps the shift and its reversal
		/// paired.
		/// </summary>
		bool _bHideForOtherProjectSetting = false;
		/// <summary>
		/// Vertical distance from _rbAutomatic to the show-only panel; the panel moves up by this
		/// much when the radios above it are hidden.
		/// </summary>
		int _iHeightOtherProjectInvisibleRadios;
		/// <summary>
		/// Horizontal distance from _rbAutomatic to the show-only panel, used for the matching left
		/// shift.
		/// </summary>
		int _iOffsetXOtherProjectPanel;

		public CommunicationControl()
			: base() {
			InitializeComponent();
			// Measured after InitializeComponent because the positions and sizes only exist once
			// the designer resources have been applied.
			_manualConfigPanelHeight = this._panelManualConfiguration.Height;
			_iHeightOtherProjectInvisibleRadios = this._panelOtherProjectShowOnly.Location.Y - this._rbAutomatic.Location.Y;
			_iOffsetXOtherProjectPanel = this._panelOtherProjectShowOnly.Location.X - this._rbAutomatic.Location.X;

			this._inpAssCategoriesUserdef = new IInputAssistantCategory[1];

			IVariablesInputAssistantCategory iaVariables = APEnvironment.CreateVariablesInputAssistantCategory();
			if (iaVariables != null) {
				iaVariables.Name = "UserdefVars";
				iaVariables.CallbackVariable = new AcceptVariableEventHandler(this.OnInputAssistantVariable);
				// Limits the category to user-defined types and turns off the type-data flag for
				// the variables it lists.
				iaVariables.typeClasses = new TypeClass[] { TypeClass.Userdef };
				((IInputAssistantCategory2)iaVariables).SetFlag(CategoryFlags.CAF_AddVariableTypeData, false);
				this._inpAssCategoriesUserdef[0] = iaVariables;
			}
		}

		/// <summary>
		/// Rescales the cached pixel distances with the same factor as the controls, so later
		/// layout shifts match DPI-scaled sizes; e.g. a height of 100 with factor 1.5 becomes 150,
		/// with fractions truncated by the int cast.
		/// </summary>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified) {
			base.ScaleControl(factor, specified);
			this._manualConfigPanelHeight = (int)(this._manualConfigPanelHeight * factor.Height);
			this._iHeightOtherProjectInvisibleRadios = (int)(this._iHeightOtherProjectInvisibleRadios * factor.Height);
			this._iOffsetXOtherProjectPanel = (int)(this._iOffsetXOtherProjectPanel * factor.Width);
		}

		#region Plugin user interface
		/// <summary>
		/// <para>Gets or sets the root container of the control.</para>
		/// </summary>
		/// <value>The owning <see cref="SettingsControl"/>.</value>
		/// <remarks>Internal, do not call.</remarks>
		internal SettingsControl SettingsControl {
			// Set by the owning SettingsControl; the change handlers use its Host for undo
			// actions, and the expert toggle calls its layout methods, so it must be set before
			// the user edits anything.
			get { return _parentControl; }
			set { _parentControl = value; }
		}
		#endregion Plugin user interface

		public Control Control {
			get { return this; }
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Designer-generated layout: sizes, positions and texts come from the resource file. Every
		/// TextBox routes KeyPress to OnChangingKeyPress, while the IEC editor gets its handlers in
		/// Initialize instead.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommunicationControl));
			this._cbSearchType = new System.Windows.Forms.ComboBox();
			this._lbSearchType = new System.Windows.Forms.Label();
			this._rbAutomatic = new System.Windows.Forms.RadioButton();
			this._tbTargetVersion = new System.Windows.Forms.TextBox();
			this._tbTargetId = new System.Windows.Forms.TextBox();
			this._cbNodeName = new System.Windows.Forms.CheckBox();
			this._cbNetworkLocationType = new System.Windows.Forms.ComboBox();
			this._chkNetworkLocation = new System.Windows.Forms.CheckBox();
			this._tbNetworkLocation = new System.Windows.Forms.TextBox();
			this._cbTargetVersion = new System.Windows.Forms.CheckBox();
			this._tbTargetType = new System.Windows.Forms.TextBox();
			this._tbNodeName = new System.Windows.Forms.TextBox();
			this._groupCommAddress = new System.Windows.Forms.GroupBox();
			this._panelOtherProjectShowOnly = new System.Windows.Forms.Panel();
			this.btLaunchIA = new System.Windows.Forms.Button();
			this._rbDynamic = new System.Windows.Forms.RadioButton();
			this._rbFixCommAddr = new System.Windows.Forms.RadioButton();
			this._cbTargetId = new System.Windows.Forms.CheckBox();
			this._cbTargetType = new System.Windows.Forms.CheckBox();
			this._rbNetworkScanCommAddr = new System.Windows.Forms.RadioButton();
			this._llFromProject = new System.Windows.Forms.LinkLabel();
			this._tbAddress = new System.Windows.Forms.TextBox();
			this._lblCommHint = new System.Windows.Forms.Label();
			this._rbManual = new System.Windows.Forms.RadioButton();
			this._panelManualConfiguration = new System.Windows.Forms.Panel();
			this._pnCredentials = new System.Windows.Forms.Panel();
			this._pnExpert = new System.Windows.Forms.Panel();
			this._numDefaultCommBuffer = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this._cbExpertSettings = new System.Windows.Forms.CheckBox();
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this._toolTip = new System.Windows.Forms.ToolTip(this.components);
			this._panelMain = new System.Windows.Forms.Panel();
			this._panelSplitter1 = new System.Windows.Forms.Panel();
			this._panelSplitter2 = new System.Windows.Forms.Panel();
			this.iecTxtEditor = new UtilControls.SingleLineIECTextEditorControl();
			this._groupCommAddress.SuspendLayout();
			this._panelOtherProjectShowOnly.SuspendLayout();
			this._pnExpert.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._numDefaultCommBuffer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this._panelMain.SuspendLayout();
			this._panelSplitter1.SuspendLayout();
			this._panelSplitter2.SuspendLayout();
			this.SuspendLayout();
			// 
			// _cbSearchType
			// 
			resources.ApplyResources(this._cbSearchType, "_cbSearchType");
			this._cbSearchType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cbSearchType.FormattingEnabled = true;
			this._cbSearchType.Name = "_cbSearchType";
			this._cbSearchType.SelectedIndexChanged += new System.EventHandler(this._cbSearchType_SelectedIndexChanged);
			// 
			// _lbSearchType
			// 
			resources.ApplyResources(this._lbSearchType, "_lbSearchType");
			this._lbSearchType.Name = "_lbSearchType";
			// 
			// _rbAutomatic
			// 
			resources.ApplyResources(this._rbAutomatic, "_rbAutomatic");
			this._rbAutomatic.Name = "_rbAutomatic";
			this._rbAutomatic.TabStop = true;
			this._toolTip.SetToolTip(this._rbAutomatic, resources.GetString("_rbAutomatic.ToolTip"));
			this._rbAutomatic.UseVisualStyleBackColor = true;
			this._rbAutomatic.CheckedChanged += new System.EventHandler(this._rbAutomaticChanged);
			// 
			// _tbTargetVersion
			// 
			resources.ApplyResources(this._tbTargetVersion, "_tbTargetVersion");
			this._tbTargetVersion.Name = "_tbTargetVersion";
			this._toolTip.SetToolTip(this._tbTargetVersion, resources.GetString("_tbTargetVersion.ToolTip"));
			this._tbTargetVersion.TextChanged += new System.EventHandler(this._tbTargetVersion_TextChanged);
			this._tbTargetVersion.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
			// 
			// _tbTargetId
			// 
			resources.ApplyResources(this._tbTargetId, "_tbTargetId");
			this._tbTargetId.Name = "_tbTargetId";
			this._toolTip.SetToolTip(this._tbTargetId, resources.GetString("_tbTargetId.ToolTip"));
			this._tbTargetId.TextChanged += new System.EventHandler(this._tbTargetId_TextChanged);
			this._tbTargetId.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
			// 
			// _cbNodeName
			// 
			resources.ApplyResources(this._cbNodeName, "_cbNodeName");
			this._cbNodeName.Name = "_cbNodeName";
			this._cbNodeName.UseVisualStyleBackColor = true;
			this._cbNodeName.CheckedChanged += new System.EventHandler(this._cbNodeName_CheckedChanged);
			// 
			// _cbNetworkLocationType
			// 
			resources.ApplyResources(this._cbNetworkLocationType, "_cbNetworkLocationType");
			this._cbNetworkLocationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cbNetworkLocationType.FormattingEnabled = true;
			this._cbNetworkLocationType.Name = "_cbNetworkLocationType";
			this._cbNetworkLocationType.SelectedIndexChanged += new System.EventHandler(this._cbNetworkLocationType_SelectedIndexChanged);
			// 
			// _chkNetworkLocation
			// 
			resources.ApplyResources(this._chkNetworkLocation, "_chkNetworkLocation");
			this._chkNetworkLocation.Name = "_chkNetworkLocation";
			this._chkNetworkLocation.UseVisualStyleBackColor = true;
			this._chkNetworkLocation.CheckedChanged += new System.EventHandler(this._chkNetworkLocation_CheckedChanged);
			// 
			// _tbNetworkLocation
			// 
			resources.ApplyResources(this._tbNetworkLocation, "_tbNetworkLocation");
			this._tbNetworkLocation.Name = "_tbNetworkLocation";
			this._tbNetworkLocation.TextChanged += new System.EventHandler(this._tbNetworkLocation_TextChanged);
			this._tbNetworkLocation.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
			// 
			// _cbTargetVersion
			// 
			resources.ApplyResources(this._cbTargetVersion, "_cbTargetVersion");
			this._cbTargetVersion.Name = "_cbTargetVersion";
			this._cbTargetVersion.UseVisualStyleBackColor = true;
			this._cbTargetVersion.CheckedChanged += new System.EventHandler(this._cbTargetVersion_CheckedChanged);
			// 
			// _tbTargetType
			// 
			resources.ApplyResources(this._tbTargetType, "_tbTargetType");
			this._tbTargetType.Name = "_tbTargetType";
			this._toolTip.SetToolTip(this._tbTargetType, resources.GetString("_tbTargetType.ToolTip"));
			this._tbTargetType.TextChanged += new System.EventHandler(this._tbTargetType_TextChanged);
			this._tbTargetType.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
			// 
			// _tbNodeName
			// 
			resources.ApplyResources(this._tbNodeName, "_tbNodeName");
			this._tbNodeName.Name = "_tbNodeName";
			this._toolTip.SetToolTip(this._tbNodeName, resources.GetString("_tbNodeName.ToolTip"));
			this._tbNodeName.TextChanged += new System.EventHandler(this._tbNodeName_TextChanged);
			this._tbNodeName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
			// 
			// _groupCommAddress
			// 
			resources.ApplyResources(this._groupCommAddress, "_groupCommAddress");
			this._groupCommAddress.Controls.Add(this._panelOtherProjectShowOnly);
			this._groupCommAddress.Controls.Add(this._lblCommHint);
			this._groupCommAddress.Controls.Add(this._rbManual);
			this._groupCommAddress.Controls.Add(this._rbAutomatic);
			this._groupCommAddress.Controls.Add(this._panelManualConfiguration);
			this._groupCommAddress.Name = "_groupCommAddress";
			this._groupCommAddress.TabStop = false;
			// 
			// _panelOtherProjectShowOnly
			// 
			resources.ApplyResources(this._panelOtherProjectShowOnly, "_panelOtherProjectShowOnly");
			this._panelOtherProjectShowOnly.Controls.Add(this.iecTxtEditor);
			this._panelOtherProjectShowOnly.Controls.Add(this.btLaunchIA);
			this._panelOtherProjectShowOnly.Controls.Add(this._rbDynamic);
			this._panelOtherProjectShowOnly.Controls.Add(this._rbFixCommAddr);
			this._panelOtherProjectShowOnly.Controls.Add(this._cbTargetId);
			this._panelOtherProjectShowOnly.Controls.Add(this._lbSearchType);
			this._panelOtherProjectShowOnly.Controls.Add(this._cbTargetType);
			this._panelOtherProjectShowOnly.Controls.Add(this._cbSearchType);
			this._panelOtherProjectShowOnly.Controls.Add(this._cbNodeName);
			this._panelOtherProjectShowOnly.Controls.Add(this._tbNetworkLocation);
			this._panelOtherProjectShowOnly.Controls.Add(this._rbNetworkScanCommAddr);
			this._panelOtherProjectShowOnly.Controls.Add(this._cbNetworkLocationType);
			this._panelOtherProjectShowOnly.Controls.Add(this._tbTargetId);
			this._panelOtherProjectShowOnly.Controls.Add(this._llFromProject);
			this._panelOtherProjectShowOnly.Controls.Add(this._tbTargetVersion);
			this._panelOtherProjectShowOnly.Controls.Add(this._tbNodeName);
			this._panelOtherProjectShowOnly.Controls.Add(this._tbTargetType);
			this._panelOtherProjectShowOnly.Controls.Add(this._chkNetworkLocation);
			this._panelOtherProjectShowOnly.Controls.Add(this._cbTargetVersion);
			this._panelOtherProjectShowOnly.Controls.Add(this._tbAddress);
			this._panelOtherProjectShowOnly.Name = "_panelOtherProjectShowOnly";
			// 
			// btLaunchIA
			// 
			resources.ApplyResources(this.btLaunchIA, "btLaunchIA");
			this.btLaunchIA.Name = "btLaunchIA";
			this._toolTip.SetToolTip(this.btLaunchIA, resources.GetString("btLaunchIA.ToolTip"));
			this.btLaunchIA.UseVisualStyleBackColor = true;
			this.btLaunchIA.Click += new System.EventHandler(this.btLaunchIA_OnBtnClick);
			// 
			// _rbDynamic
			// 
			resources.ApplyResources(this._rbDynamic, "_rbDynamic");
			this._rbDynamic.Name = "_rbDynamic";
			this._rbDynamic.TabStop = true;
			this._toolTip.SetToolTip(this._rbDynamic, resources.GetString("_rbDynamic.ToolTip"));
			this._rbDynamic.UseVisualStyleBackColor = true;
			this._rbDynamic.CheckedChanged += new System.EventHandler(this._rbDynamicChanged);
			// 
			// _rbFixCommAddr
			// 
			resources.ApplyResources(this._rbFixCommAddr, "_rbFixCommAddr");
			this._rbFixCommAddr.Name = "_rbFixCommAddr";
			this._rbFixCommAddr.TabStop = true;
			this._rbFixCommAddr.UseVisualStyleBackColor = true;
			this._rbFixCommAddr.CheckedChanged += new System.EventHandler(this._rbFixCommAddrChanged);
			// 
			// _cbTargetId
			// 
			resources.ApplyResources(this._cbTargetId, "_cbTargetId");
			this._cbTargetId.Name = "_cbTargetId";
			this._cbTargetId.UseVisualStyleBackColor = true;
			this._cbTargetId.CheckedChanged += new System.EventHandler(this._cbTargetId_CheckedChanged);
			// 
			// _cbTargetType
			// 
			resources.ApplyResources(this._cbTargetType, "_cbTargetType");
			this._cbTargetType.Name = "_cbTargetType";
			this._cbTargetType.UseVisualStyleBackColor = true;
			this._cbTargetType.CheckedChanged += new System.EventHandler(this._cbTargetType_CheckedChanged);
			// 
			// _rbNetworkScanCommAddr
			// 
			resources.ApplyResources(this._rbNetworkScanCommAddr, "_rbNetworkScanCommAddr");
			this._rbNetworkScanCommAddr.Name = "_rbNetworkScanCommAddr";
			this._rbNetworkScanCommAddr.TabStop = true;
			this._rbNetworkScanCommAddr.UseVisualStyleBackColor = true;
			this._rbNetworkScanCommAddr.CheckedChanged += new System.EventHandler(this._rbNetworkScanCommAddrChanged);
			// 
			// _llFromProject
			// 
			resources.ApplyResources(this._llFromProject, "_llFromProject");
			this._llFromProject.Name = "_llFromProject";
			this._llFromProject.TabStop = true;
			this._llFromProject.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._llFromProject_LinkClicked);
			// 
			// _tbAddress
			// 
			resources.ApplyResources(this._tbAddress, "_tbAddress");
			this._tbAddress.Name = "_tbAddress";
			this._tbAddress.TextChanged += new System.EventHandler(this._tbAddress_TextChanged);
			this._tbAddress.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
			// 
			// _lblCommHint
			// 
			resources.ApplyResources(this._lblCommHint, "_lblCommHint");
			this._lblCommHint.Name = "_lblCommHint";
			// 
			// _rbManual
			// 
			resources.ApplyResources(this._rbManual, "_rbManual");
			this._rbManual.Name = "_rbManual";
			this._rbManual.TabStop = true;
			this._toolTip.SetToolTip(this._rbManual, resources.GetString("_rbManual.ToolTip"));
			this._rbManual.UseVisualStyleBackColor = true;
			this._rbManual.CheckedChanged += new System.EventHandler(this._rbManualChanged);
			// 
			// _panelManualConfiguration
			// 
			resources.ApplyResources(this._panelManualConfiguration, "_panelManualConfiguration");
			this._panelManualConfiguration.Name = "_panelManualConfiguration";
			// 
			// _pnCredentials
			// 
			resources.ApplyResources(this._pnCredentials, "_pnCredentials");
			this._pnCredentials.Name = "_pnCredentials";
			// 
			// _pnExpert
			// 
			resources.ApplyResources(this._pnExpert, "_pnExpert");
			this._pnExpert.Controls.Add(this._numDefaultCommBuffer);
			this._pnExpert.Controls.Add(this.label2);
			this._pnExpert.Name = "_pnExpert";
			// 
			// _numDefaultCommBuffer
			// 
			resources.ApplyResources(this._numDefaultCommBuffer, "_numDefaultCommBuffer");
			this._numDefaultCommBuffer.Increment = new decimal(new int[] { 1000, 0, 0, 0 });
			this._numDefaultCommBuffer.Maximum = new decimal(new int[] { 100000000, 0, 0, 0 });
			this._numDefaultCommBuffer.Minimum = new decimal(new int[] { 500, 0, 0, 0 });
			this._numDefaultCommBuffer.Name = "_numDefaultCommBuffer";
			this._numDefaultCommBuffer.Value = new decimal(new int[] { 50000, 0, 0, 0 });
			this._numDefaultCommBuffer.ValueChanged += new System.EventHandler(this._numDefaultCommBuffer_TextChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// _cbExpertSettings
			// 
			resources.ApplyResources(this._cbExpertSettings, "_cbExpertSettings");
			this._cbExpertSettings.Name = "_cbExpertSettings";
			this._cbExpertSettings.CheckedChanged += new System.EventHandler(this._cbExpertSettings_CheckedChanged);
			// 
			// _errorProvider
			// 
			this._errorProvider.ContainerControl = this;
			// 
			// _panelMain
			// 
			resources.ApplyResources(this._panelMain, "_panelMain");
			this._panelMain.Controls.Add(this._panelSplitter1);
			this._panelMain.Controls.Add(this._panelSplitter2);
			this._panelMain.Name = "_panelMain";
			// 
			// _panelSplitter1
			// 
			resources.ApplyResources(this._panelSplitter1, "_panelSplitter1");
			this._panelSplitter1.Controls.Add(this._groupCommAddress);
			this._panelSplitter1.Name = "_panelSplitter1";
			// 
			// _panelSplitter2
			// 
			resources.ApplyResources(this._panelSplitter2, "_panelSplitter2");
			this._panelSplitter2.Controls.Add(this._pnCredentials);
			this._panelSplitter2.Controls.Add(this._pnExpert);
			this._panelSplitter2.Controls.Add(this._cbExpertSettings);
			this._panelSplitter2.Name = "_panelSplitter2";
			// 
			// iecTxtEditor
			// 
			resources.ApplyResources(this.iecTxtEditor, "iecTxtEditor");
			this.iecTxtEditor.Name = "iecTxtEditor";
			this._toolTip.SetToolTip(this.iecTxtEditor, resources.GetString("iecTxtEditor.ToolTip"));
			// 
			// CommunicationControl
			// 
			this.Controls.Add(this._panelMain);
			resources.ApplyResources(this, "$this");
			this.Name = "CommunicationControl";
			this._groupCommAddress.ResumeLayout(false);
			this._groupCommAddress.PerformLayout();
			this._panelOtherProjectShowOnly.ResumeLayout(false);
			this._panelOtherProjectShowOnly.PerformLayout();
			this._pnExpert.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._numDefaultCommBuffer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this._panelMain.ResumeLayout(false);
			this._panelSplitter1.ResumeLayout(false);
			this._panelSplitter2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private ComboBox _cbSearchType;
		private Label _lbSearchType;
		private RadioButton _rbAutomatic;
		private TextBox _tbTargetVersion;
		private TextBox _tbTargetId;
		private CheckBox _cbNodeName;
		private ComboBox _cbNetworkLocationType;
		private CheckBox _chkNetworkLocation;
		private TextBox _tbNetworkLocation;
		private CheckBox _cbTargetVersion;
		private TextBox _tbTargetType;
		private TextBox _tbNodeName;
		private GroupBox _groupCommAddress;
		private Panel _panelManualConfiguration;

		private RadioButton _rbFixCommAddr;
		private LinkLabel _llFromProject;
		private TextBox _tbAddress;
		private RadioButton _rbNetworkScanCommAddr;
		private CheckBox _cbTargetType;
		private CheckBox _cbTargetId;
		private Panel _pnExpert;
		private Label label2;
		private CheckBox _cbExpertSettings;
		/// <summary>
		/// Shows the integer-parse error next to the buffer size and target type inputs.
		/// </summary>
		private ErrorProvider _errorProvider;
		private RadioButton _rbManual;
		private ToolTip _toolTip;
		private Label _lblCommHint;
		private Panel _pnCredentials;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Holds the fixed, network-scan and dynamic radios with their inputs; EnableControls moves
		/// it left and up when the Automatic/Manual radios are hidden.
		/// </summary>
		private Panel _panelOtherProjectShowOnly;
		private NumericUpDown _numDefaultCommBuffer;
		private SettingsControl _parentControl;
		private Panel _panelSplitter1;
		private Panel _panelMain;
		private RadioButton _rbDynamic;
		public Button btLaunchIA;
		/// <summary>
		/// Holds the dynamic-setting variable name; its TextChanged and KeyPress handlers are
		/// attached in Initialize.
		/// </summary>
		private UtilControls.SingleLineIECTextEditorControl iecTxtEditor;
		private Panel _panelSplitter2;

		/// <summary>
		/// Builds the caption shown in automatic mode. It defaults to "[Undetermined]" and is only
		/// refined when the application lies in the current project, the object exists and the
		/// device has scan info. For a device "Dev" with the valid target name "Tgt" and no IP
		/// address, the caption is "[Dev] (Tgt)".
		/// </summary>
		private void ShowAndFillCommHintLabel() {
			this._lblCommHint.Show();

			Settings settings = this.GetObjectToRead();
			string caption = String.Format("[{0}]", Strings.Undetermined);
			if (settings != null) {
				// Without an application from the current project, the lookup runs with handle -1
				// and an empty Guid.
				int projHandle = -1;
				Guid guid = Guid.Empty;
				if (settings.ApplicationFromCurrentProject) {
					projHandle = Host.ProjectHandle;
					guid = settings.ApplicationGuid;
				}
				IObjectManager objMgr = APEnvironment.ObjectMgr;
				if (objMgr.ExistsObject(projHandle, guid)) {
					OurScanInfo si = Utilities.GetDeviceCommScanInfo(Utilities.GetOwningDevice(projHandle, guid));
					if (si != null) {
						// A device name caption is built only when no IP address and port is set;
						// otherwise the not-implemented text is shown.
						if (string.IsNullOrEmpty(si.IPAddressAndPort)) {
							if (si.TargetName.Valid) {
								caption = String.Format("[{0}] ({1})", si.DeviceName, si.TargetName.Value);
							}
							else {
								caption = String.Format("[{0}]", si.DeviceName);
							}
						}
						else {
							caption = Strings.TCPConnectionNotYetImplemented;
						}
					}
				}
			}
			_lblCommHint.Text = caption;
		}

		#region Properties
		/// <summary>
		/// Internal read-only view of whether the manual area is currently shown.
		/// </summary>
		internal bool ManualConfigurationExpanded {
			get { return _manualConfigurationExpanded; }
		}

		internal int ManualConfigPanelHeight {
			get { return _manualConfigPanelHeight; }
		}
		#endregion

		#region Member functions
		/// <summary>
		/// <para>Convenience method for actions to access the settings.</para>
		/// </summary>
		/// <returns><see cref="Settings"/> if the object is present and writeable, otherwise <c>null</c>.</returns>
		public Settings GetObjectToModify() {
			// The as-cast yields null when the host returns nothing or a different settings type;
			// every edit handler treats null as read-only and calls Reload.
			return Host.GetSettingsToModify() as Settings;
		}
		/// <summary>
		/// <para>Convenience method for actions to access the settings.</para>
		/// </summary>
		/// <returns><see cref="Settings"/>, otherwise <c>null</c>.</returns>
		public Settings GetObjectToRead() {
			return Host.GetSettingsToRead() as Settings;
		}

		/// <summary>
		/// <para>Displays the settings of the provider in the controls.</para>
		/// </summary>
		/// <remarks>
		/// <para>Internal, do not call.</para>
		/// </remarks>
		/// <remarks>Implements <see cref="IProviderSettingsControl.UpdateProviders"/></remarks>
		public void UpdateProviders() {
			// Assigning control values below raises their change events; this flag makes those
			// handlers skip undo recording, and the finally block clears it even if loading
			// throws.
			_bDuringLoad = true;
			try {
				Settings dsSettings = GetObjectToRead();
				CommunicationObject comm = dsSettings.Communication as CommunicationObject;
				_tbAddress.Text = comm.TargetAddress;
				_numDefaultCommBuffer.Text = comm.InitialCommBufferSize.ToString();
				this.iecTxtEditor.Text = comm.DynSettingVarName;

				// Address and Undefined both show the fixed-address radio. FromApplication shows
				// Automatic only for the current project and leaves the sub-radios as they are.
				switch (comm.AddressDerivationType) {
					case PlcCommAddressDerivation.Address:
					case PlcCommAddressDerivation.Undefined:
						_rbAutomatic.Checked = false;
						_rbManual.Checked = true;
						_rbDynamic.Checked = false;
						_rbFixCommAddr.Checked = true;
						_rbNetworkScanCommAddr.Checked = false;
						break;
					case PlcCommAddressDerivation.NetworkScan:
						_rbAutomatic.Checked = false;
						_rbManual.Checked = true;
						_rbDynamic.Checked = false;
						_rbFixCommAddr.Checked = false;
						_rbNetworkScanCommAddr.Checked = true;
						break;
					case PlcCommAddressDerivation.Dynamic:
						_rbAutomatic.Checked = false;
						_rbManual.Checked = true;
						_rbDynamic.Checked = true;
						_rbFixCommAddr.Checked = false;
						_rbNetworkScanCommAddr.Checked = false;
						break;
					case PlcCommAddressDerivation.FromApplication:
						if (dsSettings.ApplicationFromCurrentProject) {
							_rbAutomatic.Checked = true;
							_rbManual.Checked = false;
						}
						else {
							_rbAutomatic.Checked = false;
							_rbManual.Checked = true;
						}
						break;
				}

				// The variable editor and its browse button are usable only in dynamic mode.
				iecTxtEditor.Enabled = btLaunchIA.Enabled = _rbDynamic.Checked;
				_tbNodeName.Text = comm.NetworkScanNodeName;
				_tbTargetType.Text = comm.NetworkScanTargetType.ToString();
				_tbTargetId.Text = comm.NetworkScanTargetId;
				_tbTargetVersion.Text = comm.NetworkScanTargetVersion;
				_tbNetworkLocation.Text = comm.NetworkScanChildOf;
				string[] ss = comm.PossibleSearchTypes;
				if (ss == null || ss.Length == 0) {
					this._cbSearchType.Hide();
				}
				else {
					_cbSearchType.Items.Clear();
					this._cbSearchType.Items.AddRange(ss);
					// Index 0 stands for SearchFirst and any other index for SearchAll, the same
					// mapping GetCurrentSearchFlag uses when writing back.
					if ((comm.NetworkScanFlags & PlcCommNetworkScanSearchTypeFlags.SearchFirst) != 0)
						_cbSearchType.SelectedIndex = 0;
					else
						_cbSearchType.SelectedIndex = 1;
				}

				ss = comm.PossibleNetworkLocationTypes;
				if (ss == null || ss.Length == 0) {
					this._cbNetworkLocationType.Hide();
					this._chkNetworkLocation.Hide();
					this._tbNetworkLocation.Hide();
				}
				else {
					_cbNetworkLocationType.Items.Clear();
					this._cbNetworkLocationType.Items.AddRange(ss);
					// The stored enum value is used directly as the list index, so the order of
					// PossibleNetworkLocationTypes must follow NetworkLocationType;
					// GetCurrentSearchFlag casts the index back the same way.
					this._cbNetworkLocationType.SelectedIndex = (int)comm.NetworkLocation;
					// The selection handler is muted during load, so visibility is set here:
					// DirectChildOfPlc takes no address text.
					if (comm.NetworkLocation == NetworkLocationType.DirectChildOfPlc)
						this._tbNetworkLocation.Hide();
				}

				_cbNodeName.Checked = (comm.NetworkScanFlags & PlcCommNetworkScanSearchTypeFlags.UseNodeName) != 0;
				_cbTargetType.Checked = (comm.NetworkScanFlags & PlcCommNetworkScanSearchTypeFlags.UseTargetType) != 0;
				_cbTargetId.Checked = (comm.NetworkScanFlags & PlcCommNetworkScanSearchTypeFlags.UseTargetId) != 0;
				_cbTargetVersion.Checked = (comm.NetworkScanFlags & PlcCommNetworkScanSearchTypeFlags.UseTargetVersion) != 0;
				// The location checkbox is ticked when either restrict flag is set.
				_chkNetworkLocation.Checked = (comm.NetworkScanFlags & (PlcCommNetworkScanSearchTypeFlags.RestrictToNetworkLocation | PlcCommNetworkScanSearchTypeFlags.RestrictToNetworkLocationIncludingPlc)) != 0;
				// Runs after the checkboxes are set because EnableControls reads their Checked
				// state.
				this.EnableControls(comm.AddressDerivationType, dsSettings.ApplicationFromCurrentProject);

				this._credentialsControl.Reload();
			}
			finally {
				_bDuringLoad = false;
			}
		}
		#endregion

		/// <summary>
		/// Fills the fixed address or the network-scan criteria from the device that owns the
		/// application. If the settings are read-only or no application is chosen, the control
		/// reloads. An application from another project is read by opening that project, which is
		/// closed in the finally block even after an error.
		/// </summary>
		private void _llFromProject_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			IProject proj = null;
			try {
				Settings dsSettings = GetObjectToModify();
				if (dsSettings == null || dsSettings.ApplicationGuid == System.Guid.Empty) {
					this.Reload();
					return;
				}

				CommunicationObject comm = dsSettings.Communication as CommunicationObject;
				IMetaObjectStub mos = null;
				if (dsSettings.ApplicationFromCurrentProject == false) {
					proj = Utilities.OpenProjectWithCheck(dsSettings.OtherProjectPath);
					if (proj != null)
						mos = Utilities.GetOwningDevice(proj.Handle, dsSettings.ApplicationGuid);
				}
				else {
					mos = Utilities.GetOwningDevice(APEnvironment.Engine.Projects.PrimaryProject.Handle, dsSettings.ApplicationGuid);
				}

				if (this._rbFixCommAddr.Checked) {
					// Assigning the text raises _tbAddress_TextChanged, which records the change
					// as an undo action.
					_tbAddress.Text = Utilities.GetDeviceCommAddress(mos);
				}
				else if (this._rbNetworkScanCommAddr.Checked) {
					// Read into a copy, so the stored values are still the old ones when the text
					// handlers record their undo actions.
					CommunicationObject found = new CommunicationObject();
					// Seeds the copy with the current node name before the device settings are
					// read into it.
					found.NetworkScanNodeName = comm.NetworkScanNodeName;
					Utilities.GetDeviceCommunicationSettings(mos, found);
					// Each assignment raises its own TextChanged handler, so each field becomes a
					// separate undo action.
					_tbNodeName.Text = found.NetworkScanNodeName;
					_tbTargetType.Text = found.NetworkScanTargetType.ToString();
					_tbTargetId.Text = found.NetworkScanTargetId;
					_tbTargetVersion.Text = found.NetworkScanTargetVersion;
				}
			}
			catch (Exception ex) {
				// Any failure, including opening the other project, is reported through the
				// message service rather than thrown.
				APEnvironment.MessageService.Error(ex.Message, "DataSourceObject_CommFromProject_Error");
			}
			finally {
				if (proj != null) {
					proj.Close();
				}
			}
		}

		/// <summary>
		/// Reloads the settings, then grows or shrinks the second splitter, the main panel and the
		/// control itself by the expert panel height; with a 40-pixel panel, checking adds 40 and
		/// unchecking subtracts 40. The same delta goes to the parent's scroll minimum before the
		/// parent refreshes.
		/// </summary>
		private void _cbExpertSettings_CheckedChanged(object sender, EventArgs e) {
			UpdateProviders();
			int heightAdjust = 0;
			if (this._cbExpertSettings.Checked) {
				heightAdjust = this._pnExpert.Height;
				this._pnExpert.Show();
			}
			else {
				heightAdjust = -this._pnExpert.Height;
				this._pnExpert.Hide();
			}
			this._panelSplitter2.Height += heightAdjust;
			this._panelMain.Height += heightAdjust;
			Size tmpSize = this.Size;
			tmpSize.Height += heightAdjust;
			this.Size = tmpSize;
			this._parentControl.ApplyAutoScrollMinSize(heightAdjust);
			this._parentControl.RefreshControls(false);
		}

		private void iecTxtEditor_TextChanged(object sender, EventArgs e) {
			// _inChange also ignores any TextChanged raised while the action below runs.
			if (!this._bDuringLoad && !this._inChange) {
				Settings dsSettings = GetObjectToModify();
				if (dsSettings == null) {
					this.Reload();
					return;
				}

				try {
					this._inChange = true;
					CommunicationObject comm = dsSettings._Communication;
					// The compound action is closed in finally, so it ends even when performing
					// the action throws.
					this._parentControl.Host.BeginCompoundAction("");

					// The new and old values both go into the action so undo can restore the
					// previous name.
					AssignDynSettingVarNameAction action = new AssignDynSettingVarNameAction(this, this.iecTxtEditor.Text, comm.DynSettingVarName);
					this._parentControl.Host.PerformUndoAction(action);
				}
				finally {
					this._parentControl.Host.EndCompoundAction();
					this._inChange = false;
				}
			}
		}

		private void _tbAddress_TextChanged(object sender, EventArgs e) {
			if (!_bDuringLoad) {
				Settings dsSettings = GetObjectToModify();
				if (dsSettings == null) {
					this.Reload();
					return;
				}

				try {
					CommunicationObject comm = dsSettings._Communication;
					this._parentControl.Host.BeginCompoundAction("");

					// Passes the stored address as the old value for undo.
					AssignTargetAddressAction action = new AssignTargetAddressAction(this, _tbAddress.Text, comm.TargetAddress);
					this._parentControl.Host.PerformUndoAction(action);
				}
				finally {
					this._parentControl.Host.EndCompoundAction();
				}
			}
		}

		private void _numDefaultCommBuffer_TextChanged(object sender, EventArgs e) {
			if (!_bDuringLoad) {
				Settings dsSettings = GetObjectToModify();
				if (dsSettings == null) {
					this.Reload();
					return;
				}

				int val = 0;
				try {
					this._parentControl.Host.BeginCompoundAction("");
					// Text such as "abc" fails to parse and sets the error without recording
					// anything; "60000" clears the error and records 60000 against the stored
					// size. The spin box itself limits values to 500 through 100000000.
					val = Int32.Parse(_numDefaultCommBuffer.Text);
					this._errorProvider.SetError(this._numDefaultCommBuffer, null);

					CommunicationObject comm = dsSettings.Communication as CommunicationObject;
					AssignInitialCommBufferSizeAction action = new AssignInitialCommBufferSizeAction(this, val, comm.InitialCommBufferSize);
					this._parentControl.Host.PerformUndoAction(action);
				}
				catch {
					this._errorProvider.SetError(this._numDefaultCommBuffer, Strings.IntValueRequested);
				}
				finally {
					this._parentControl.Host.EndCompoundAction();
				}
			}
		}

		#region Event handlers
		/// <summary>
		/// Swallows keystrokes while the settings are read-only, so text cannot be typed into an
		/// object that cannot be changed.
		/// </summary>
		private void OnChangingKeyPress(object sender, KeyPressEventArgs e) {
			if (GetObjectToModify() == null) {
				e.Handled = true;
			}
		}
		#endregion

		/// <summary>
		/// Sets enable states from the derivation type, collapses or expands the manual area, and
		/// then hides or restores the Automatic/Manual radios depending on whether the application
		/// comes from the current project. Each layout shift is guarded by a flag so repeated calls
		/// do not move controls twice.
		/// </summary>
		private void EnableControls(PlcCommAddressDerivation addrDerivationType, bool bApplicationFromCurrentProject) {
			// Only Address enables the text box; Undefined shows the fixed radio but keeps the box
			// disabled.
			_tbAddress.Enabled = (addrDerivationType == PlcCommAddressDerivation.Address);

			bool bNetworkScanType = (addrDerivationType == PlcCommAddressDerivation.NetworkScan);
			// Each scan text box needs both scan mode and its own checkbox.
			_tbNodeName.Enabled = bNetworkScanType && _cbNodeName.Checked;
			_tbTargetType.Enabled = bNetworkScanType && _cbTargetType.Checked;
			_tbTargetId.Enabled = bNetworkScanType && _cbTargetId.Checked;
			_tbTargetVersion.Enabled = bNetworkScanType && _cbTargetVersion.Checked;
			_cbSearchType.Enabled = _cbNodeName.Enabled = _cbTargetType.Enabled = _cbTargetId.Enabled = _cbTargetVersion.Enabled = _chkNetworkLocation.Enabled = bNetworkScanType;
			_cbNetworkLocationType.Enabled = bNetworkScanType && _chkNetworkLocation.Checked;
			_tbNetworkLocation.Enabled = bNetworkScanType && _chkNetworkLocation.Checked;
			// Reading values from the project is offered only for the fixed-address and
			// network-scan modes.
			_llFromProject.Enabled = (addrDerivationType == PlcCommAddressDerivation.Address || addrDerivationType == PlcCommAddressDerivation.NetworkScan);


			// Automatic mode with the current project collapses the manual area and shows the
			// device hint instead.
			if (addrDerivationType == PlcCommAddressDerivation.FromApplication && bApplicationFromCurrentProject == true) {
				if (_manualConfigurationExpanded) {
					_groupCommAddress.Height -= _manualConfigPanelHeight;
					_panelManualConfiguration.Hide();
					this._panelOtherProjectShowOnly.Hide();
					_manualConfigurationExpanded = false;
					_panelSplitter1.Height -= _manualConfigPanelHeight;
					// The second splitter moves up by the same height as the first shrinks, so no
					// gap opens between them.
					_panelSplitter2.Location = new Point(_panelSplitter2.Location.X, _panelSplitter2.Location.Y - _manualConfigPanelHeight);
				}
				this.ShowAndFillCommHintLabel();
			}
			else {
				if (!_manualConfigurationExpanded) {
					_groupCommAddress.Height += _manualConfigPanelHeight;
					_panelManualConfiguration.Show();
					this._panelOtherProjectShowOnly.Show();
					_panelSplitter1.Height += _manualConfigPanelHeight;
					_panelSplitter2.Location = new Point(_panelSplitter2.Location.X, _panelSplitter2.Location.Y + _manualConfigPanelHeight);
					_manualConfigurationExpanded = true;
				}
				_lblCommHint.Hide();
			}

			// With an application from another project, automatic derivation is not offered, so
			// the radios are hidden and the fixed address is chosen if no sub-radio is checked;
			// that check raises _rbFixCommAddrChanged, which goes through TypeChanged's guards.
			if (!bApplicationFromCurrentProject) {
				if (!_bHideForOtherProjectSetting) {
					this._rbAutomatic.Visible = false;
					this._rbManual.Visible = false;
					if (!this._rbFixCommAddr.Checked && !this._rbNetworkScanCommAddr.Checked && !_rbDynamic.Checked)
						this._rbFixCommAddr.Checked = true;
					// and move it back further left...
					Rectangle r = this._panelOtherProjectShowOnly.Bounds;
					// Moves the panel into the space the hidden radios left.
					r.X -= _iOffsetXOtherProjectPanel;
					r.Y -= _iHeightOtherProjectInvisibleRadios;
					this._panelOtherProjectShowOnly.Bounds = r;

					this._panelManualConfiguration.Visible = false;
					_groupCommAddress.Height -= _iHeightOtherProjectInvisibleRadios;
					_panelSplitter1.Height -= _iHeightOtherProjectInvisibleRadios;
					_panelSplitter2.Location = new Point(_panelSplitter2.Location.X, _panelSplitter2.Location.Y - _iHeightOtherProjectInvisibleRadios);
					_bHideForOtherProjectSetting = true;

					if (!_manualConfigurationExpanded) {
						_groupCommAddress.Height += _manualConfigPanelHeight;
						_panelSplitter1.Height += _manualConfigPanelHeight;
						_panelSplitter2.Location = new Point(_panelSplitter2.Location.X, _panelSplitter2.Location.Y + _manualConfigPanelHeight);
						this._panelManualConfiguration.Show();
						_manualConfigurationExpanded = true;
					}
				}
			}
			else {
				// Reverses exactly the offsets applied above, using the same cached distances.
				if (this._bHideForOtherProjectSetting) {
					this._rbAutomatic.Visible = true;
					this._rbManual.Visible = true;
					// return to old pos
					Rectangle r = this._panelOtherProjectShowOnly.Bounds;
					r.X += _iOffsetXOtherProjectPanel;
					r.Y += _iHeightOtherProjectInvisibleRadios;
					this._panelOtherProjectShowOnly.Bounds = r;

					this._panelManualConfiguration.Visible = true;
					this._groupCommAddress.Height += _iHeightOtherProjectInvisibleRadios;
					_panelSplitter1.Height += _iHeightOtherProjectInvisibleRadios;
					_panelSplitter2.Location = new Point(_panelSplitter2.Location.X, _panelSplitter2.Location.Y + _iHeightOtherProjectInvisibleRadios);
					this._bHideForOtherProjectSetting = false;
				}

			}
		}
		/// <summary>
		/// The search type is part of the flag set, so any change records the full flags.
		/// </summary>
		private void _cbSearchType_SelectedIndexChanged(object sender, EventArgs e) {
			SetSearchFlags();
		}

		/// <summary>
		/// Builds the flag set from the controls. For example, with node name and target ID
		/// checked, location DirectChildOfPlcOrAddress and search index 0, the result is
		/// UseNodeName | UseTargetId | RestrictToNetworkLocationIncludingPlc |
		/// RestrictToNetworkLocation | SearchFirst. An index of -1, as in an empty combo, yields
		/// SearchAll.
		/// </summary>
		internal PlcCommNetworkScanSearchTypeFlags GetCurrentSearchFlag() {
			PlcCommNetworkScanSearchTypeFlags scanFlags = 0;

			if (_cbNodeName.Checked)
				scanFlags |= PlcCommNetworkScanSearchTypeFlags.UseNodeName;
			if (_cbTargetType.Checked)
				scanFlags |= PlcCommNetworkScanSearchTypeFlags.UseTargetType;
			if (_cbTargetId.Checked)
				scanFlags |= PlcCommNetworkScanSearchTypeFlags.UseTargetId;
			if (_cbTargetVersion.Checked)
				scanFlags |= PlcCommNetworkScanSearchTypeFlags.UseTargetVersion;
			if (_chkNetworkLocation.Checked) {
				// An index outside the three listed location types adds no restrict flag.
				switch ((NetworkLocationType)_cbNetworkLocationType.SelectedIndex) {
					case NetworkLocationType.DirectChildOfPlc:
						scanFlags |= PlcCommNetworkScanSearchTypeFlags.RestrictToNetworkLocationIncludingPlc;
						break;
					case NetworkLocationType.DirectChildOfPlcOrAddress:
						scanFlags |= PlcCommNetworkScanSearchTypeFlags.RestrictToNetworkLocationIncludingPlc;
						scanFlags |= PlcCommNetworkScanSearchTypeFlags.RestrictToNetworkLocation;
						break;
					case NetworkLocationType.DirectChildOfAddress:
						scanFlags |= PlcCommNetworkScanSearchTypeFlags.RestrictToNetworkLocation;
						break;
				}
			}
			if (_cbSearchType.SelectedIndex == 0)
				scanFlags |= PlcCommNetworkScanSearchTypeFlags.SearchFirst;
			else
				scanFlags |= PlcCommNetworkScanSearchTypeFlags.SearchAll;

			return scanFlags;
		}

		/// <summary>
		/// Enables the text box regardless of mode; during load EnableControls runs afterwards and
		/// applies the scan-mode condition, and SetSearchFlags skips recording.
		/// </summary>
		private void _cbNodeName_CheckedChanged(object sender, EventArgs e) {
			this._tbNodeName.Enabled = this._cbNodeName.Checked;
			SetSearchFlags();
		}

		private void _cbTargetType_CheckedChanged(object sender, EventArgs e) {
			this._tbTargetType.Enabled = this._cbTargetType.Checked;
			SetSearchFlags();
		}

		private void _cbTargetId_CheckedChanged(object sender, EventArgs e) {
			this._tbTargetId.Enabled = this._cbTargetId.Checked;
			SetSearchFlags();
		}

		private void _cbTargetVersion_CheckedChanged(object sender, EventArgs e) {
			this._tbTargetVersion.Enabled = this._cbTargetVersion.Checked;
			SetSearchFlags();
		}

		private void _tbNodeName_TextChanged(object sender, EventArgs e) {
			if (!_bDuringLoad) {
				Settings dsSettings = GetObjectToModify();
				if (dsSettings == null) {
					this.Reload();
					return;
				}

				try {
					CommunicationObject comm = dsSettings.Communication as CommunicationObject;
					this._parentControl.Host.BeginCompoundAction("");
					AssignNetworkScanNodeNameAction action = new AssignNetworkScanNodeNameAction(this, _tbNodeName.Text, comm.NetworkScanNodeName);
					this._parentControl.Host.PerformUndoAction(action);
				}
				finally {
					this._parentControl.Host.EndCompoundAction();
				}
			}
		}

		/// <summary>
		/// The target type must be an integer: a parse failure shows the error and records nothing,
		/// while success clears the error.
		/// </summary>
		private void _tbTargetType_TextChanged(object sender, EventArgs e) {
			if (!_bDuringLoad) {
				Settings dsSettings = GetObjectToModify();
				if (dsSettings == null) {
					this.Reload();
					return;
				}

				CommunicationObject comm = dsSettings._Communication;
				try {
					this._parentControl.Host.BeginCompoundAction("");
					int i = Int32.Parse(_tbTargetType.Text);
					this._errorProvider.SetError(this._tbTargetType, null);

					AssignNetworkScanTargetTypeAction action = new AssignNetworkScanTargetTypeAction(this, i, comm.NetworkScanTargetType);

					this._parentControl.Host.PerformUndoAction(action);
				}
				catch {
					this._errorProvider.SetError(this._tbTargetType, Strings.IntValueRequested);
				}
				finally {
					this._parentControl.Host.EndCompoundAction();
				}
			}
		}

		private void _tbTargetId_TextChanged(object sender, EventArgs e) {
			if (!_bDuringLoad) {
				Settings dsSettings = GetObjectToModify();
				if (dsSettings == null) {
					this.Reload();
					return;
				}

				try {
					CommunicationObject comm = dsSettings._Communication;
					this._parentControl.Host.BeginCompoundAction("");
					AssignNetworkScanTargetIdAction action = new AssignNetworkScanTargetIdAction(this, _tbTargetId.Text, comm.NetworkScanTargetId);

					this._parentControl.Host.PerformUndoAction(action);
				}
				finally {
					this._parentControl.Host.EndCompoundAction();
				}
			}
		}

		private void _tbTargetVersion_TextChanged(object sender, EventArgs e) {
			if (!_bDuringLoad) {
				Settings dsSettings = GetObjectToModify();
				if (dsSettings == null) {
					this.Reload();
					return;
				}

				try {
					CommunicationObject comm = dsSettings._Communication;
					this._parentControl.Host.BeginCompoundAction("");
					AssignNetworkScanTargetVersionAction action = new AssignNetworkScanTargetVersionAction(this, _tbTargetVersion.Text, comm.NetworkScanTargetVersion);

					this._parentControl.Host.PerformUndoAction(action);
				}
				finally {
					this._parentControl.Host.EndCompoundAction();
				}
			}
		}

		/// <summary>
		/// The address text box is shown only for location types that include an address; during
		/// load UpdateProviders sets its visibility itself.
		/// </summary>
		private void _cbNetworkLocationType_SelectedIndexChanged(object sender, EventArgs e) {
			if (!_bDuringLoad) {
				this._tbNetworkLocation.Visible = (this._cbNetworkLocationType.SelectedIndex == (int)NetworkLocationType.DirectChildOfAddress) || (this._cbNetworkLocationType.SelectedIndex == (int)NetworkLocationType.DirectChildOfPlcOrAddress);
				SetSearchFlags();
			}
		}

		/// <summary>
		/// Mirrors the enable rule from EnableControls for the location controls, then records the
		/// new flags.
		/// </summary>
		private void _chkNetworkLocation_CheckedChanged(object sender, EventArgs e) {
			if (!_bDuringLoad) {
				_cbNetworkLocationType.Enabled = _chkNetworkLocation.Checked;
				_tbNetworkLocation.Enabled = _chkNetworkLocation.Checked;
				SetSearchFlags();
			}
		}

		private void _tbNetworkLocation_TextChanged(object sender, EventArgs e) {
			if (!_bDuringLoad) {
				Settings dsSettings = GetObjectToModify();
				if (dsSettings == null) {
					this.Reload();
					return;
				}

				try {
					CommunicationObject comm = dsSettings._Communication;
					this._parentControl.Host.BeginCompoundAction("");
					AssignNetworkScanChildOfAction action = new AssignNetworkScanChildOfAction(this, _tbNetworkLocation.Text, comm.NetworkScanChildOf);
					this._parentControl.Host.PerformUndoAction(action);
				}
				finally {
					this._parentControl.Host.EndCompoundAction();
				}
			}
		}

		#region Helper functions
		/// <summary>
		/// Computes the flags every time but records them only outside loading, as one undo action
		/// with the full new and old flag sets.
		/// </summary>
		private void SetSearchFlags() {
			PlcCommNetworkScanSearchTypeFlags newFlags = GetCurrentSearchFlag();
			if (!_bDuringLoad) {
				Settings dsSettings = GetObjectToModify();
				if (dsSettings == null) {
					this.Reload();
					return;
				}

				try {
					CommunicationObject comm = dsSettings._Communication;
					this._parentControl.Host.BeginCompoundAction("");
					AssignNetworkScanFlagsAction action = new AssignNetworkScanFlagsAction(this, newFlags, comm.NetworkScanFlags);

					this._parentControl.Host.PerformUndoAction(action);
				}
				finally {
					this._parentControl.Host.EndCompoundAction();
				}
			}
		}
		#endregion

		#region Undo-Actions
		/// <summary>
		/// Checking one radio also unchecks its sibling, which raises CheckedChanged too; only the
		/// newly checked button reaches TypeChanged.
		/// </summary>
		private void _rbAutomaticChanged(object sender, EventArgs e) {
			if (this._rbAutomatic.Checked) {
				this.TypeChanged(sender);
			}
		}

		private void _rbManualChanged(object sender, EventArgs e) {
			if (this._rbManual.Checked) {
				this.TypeChanged(sender);
			}
		}

		private void _rbFixCommAddrChanged(object sender, EventArgs e) {
			if (this._rbFixCommAddr.Checked) {
				this.TypeChanged(sender);
			}
		}

		private void _rbNetworkScanCommAddrChanged(object sender, EventArgs e) {
			if (this._rbNetworkScanCommAddr.Checked) {
				this.TypeChanged(sender);
			}
		}
		private void _rbDynamicChanged(object sender, EventArgs e) {
			if (this._rbDynamic.Checked) {
				this.TypeChanged(sender);
			}
		}

		/// <summary>
		/// Opens the input assistant with the user-defined-variable category, using the button as
		/// owner window. A non-empty result is recorded as the dynamic variable name; an empty
		/// result, as on cancel, changes nothing.
		/// </summary>
		private void btLaunchIA_OnBtnClick(object sender, EventArgs e) {
			if (!_bDuringLoad) {
				Settings dsSettings = GetObjectToModify();
				if (dsSettings == null) {
					this.Reload();
					return;
				}

				IInputAssistantService iaService = APEnvironment.CreateInputAssistantService();
				if (iaService != null) {

					string resultVar = string.Empty;
					if (this._inpAssCategoriesUserdef != null) {
						resultVar = iaService.Invoke(
							this._inpAssCategoriesUserdef,
							null,
							null,
							null,
							null,
							null,
							this.SettingsControl.Host.ProjectHandle,
							SettingsControl.Host.ObjectGuid,
							(IWin32Window)sender);
					}

					if (!String.IsNullOrEmpty(resultVar)) {
						try {
							CommunicationObject comm = dsSettings._Communication;
							this._parentControl.Host.BeginCompoundAction("");

							AssignDynSettingVarNameAction action = new AssignDynSettingVarNameAction(this, resultVar, comm.DynSettingVarName);
							this._parentControl.Host.PerformUndoAction(action);
						}
						finally {
							this._parentControl.Host.EndCompoundAction();
						}
					}
				}
			}
		}

		/// <summary>
		/// Accepts every variable the assistant offers.
		/// </summary>
		protected bool OnInputAssistantVariable(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent) {
			return true;
		}

		#region Undo-Action Helpers
		/// <summary>
		/// Derives the new derivation type from the radio that raised the event.
		/// _bDuringRadioChanged blocks re-entry from the unchecks and programmatic checks this
		/// causes, and is cleared on every early return. For example, Manual raising the event
		/// while the scan radio is checked gives NetworkScan; a checked Automatic always gives
		/// FromApplication.
		/// </summary>
		private void TypeChanged(object sender) {
			if (!_bDuringLoad && !_bDuringRadioChanged) {
				_bDuringRadioChanged = true;
				Settings dsSettings = GetObjectToModify();
				if (dsSettings == null) {
					this.Reload();
					_bDuringRadioChanged = false;
					return;
				}

				System.Windows.Forms.RadioButton ctrl = sender as System.Windows.Forms.RadioButton;
				if (ctrl == null) {
					_bDuringRadioChanged = false;
					return;
				}

				CommunicationObject comm = dsSettings._Communication;
				bool bCompoundStarted = false;
				try {
					PlcCommAddressDerivation newType = PlcCommAddressDerivation.FromApplication;
					if (_rbAutomatic.Checked)
						newType = PlcCommAddressDerivation.FromApplication;
					else {
						// Switching to Manual takes the type from whichever sub-radio is already
						// checked, and Undefined when none is.
						if (ctrl.Name == this._rbManual.Name || ctrl.Name == this._rbAutomatic.Name) {
							if (!_rbAutomatic.Checked) {
								if (_rbNetworkScanCommAddr.Checked)
									newType = PlcCommAddressDerivation.NetworkScan;
								else if (_rbFixCommAddr.Checked)
									newType = PlcCommAddressDerivation.Address;
								else if (_rbDynamic.Checked)
									newType = PlcCommAddressDerivation.Dynamic;
								else
									newType = PlcCommAddressDerivation.Undefined;
							}
						}
						else if (ctrl.Name == this._rbNetworkScanCommAddr.Name)
							newType = PlcCommAddressDerivation.NetworkScan;
						else if (ctrl.Name == this._rbFixCommAddr.Name)
							newType = PlcCommAddressDerivation.Address;
						else if (ctrl.Name == this._rbDynamic.Name)
							newType = PlcCommAddressDerivation.Dynamic;
					}

					// Records only a real change, and bCompoundStarted ensures EndCompoundAction
					// runs only after a matching BeginCompoundAction.
					if (newType != comm.AddressDerivationType) {
						this._parentControl.Host.BeginCompoundAction("");
						bCompoundStarted = true;
						AssignAddressDerivationTypeAction action = new AssignAddressDerivationTypeAction(this, newType, comm.AddressDerivationType);
						this._parentControl.Host.PerformUndoAction(action);
					}
				}
				finally {
					if (bCompoundStarted) {
						this._parentControl.Host.EndCompoundAction();
					}
				}
				// Uses the value stored after the action, not newType, so the layout follows what
				// the settings actually hold.
				EnableControls(comm.AddressDerivationType, dsSettings.ApplicationFromCurrentProject);

				this._parentControl.RefreshControls(false);
				this._bDuringRadioChanged = false;
			}
		}
		#endregion
		#endregion

		#region Provider Interface
		/// <summary>
		/// The host is stored first because GetObjectToRead and the editor setup depend on it. The
		/// credentials control is then created, DPI-adapted, docked into its panel, and the
		/// editor's handlers are attached; UpdateProviders runs last, once every control it fills
		/// exists.
		/// </summary>
		public void Initialize(IProviderSettingsControlHost host) {
			this._host = host;

			_credentialsControl = APEnvironment.CreateProviderCredentialsControlUserPassword();
			APEnvironment.DpiAdapter.AdaptControl((Control)_credentialsControl);
			_credentialsControl.Initialize(new CredentialsControlHost(this));
			_credentialsControl.Control.Dock = DockStyle.Fill;
			_pnCredentials.Controls.Add(_credentialsControl.Control);

			this.iecTxtEditor.InitializeIecTextEditor(this._host.ProjectHandle, this._host.ObjectGuid, this._inpAssCategoriesUserdef);
			iecTxtEditor.AttachTextChangedEventHandler(new EventHandler(this.iecTxtEditor_TextChanged));
			iecTxtEditor.AttachKeyPressEventHandler(new KeyPressEventHandler(this.OnChangingKeyPress));
			iecTxtEditor.SetToolTip(this._toolTip.GetToolTip(this.iecTxtEditor));

			UpdateProviders();
		}

		public IProviderSettingsControlHost Host {
			get { return _host; }
		}
		private IProviderSettingsControlHost _host;

		/// <summary>
		/// Re-reads everything from the settings; handlers call it when settings are not writable,
		/// which discards what the user entered.
		/// </summary>
		public void Reload() {
			UpdateProviders();
		}
		#endregion

		/// <summary>
		/// Adapter given to the credentials control: undo calls are forwarded to the parent's host,
		/// and the settings are narrowed to the Credentials of the communication object.
		/// </summary>
		private class CredentialsControlHost : IProviderCredentialsControlHost {
			private CommunicationControl _parent;

			internal CredentialsControlHost(CommunicationControl parent) {
				_parent = parent;
			}

			#region IProviderCredentialsControlHost Members

			public void PerformUndoAction(IUndoableAction action) {
				_parent.Host.PerformUndoAction(action);
			}

			public void BeginCompoundAction(string description) {
				_parent.Host.BeginCompoundAction(description);
			}

			public void EndCompoundAction() {
				_parent.Host.EndCompoundAction();
			}

			public IProviderCredentials GetSettingsToRead() {
				// Returns null when the host has no settings; otherwise the settings are expected
				// to be Settings.
				IProviderSettings settings = _parent.Host.GetSettingsToRead();
				if (settings == null) return null;
				return (settings as Settings)._Communication.Credentials;
			}

			public IProviderCredentials GetSettingsToModify() {
				IProviderSettings settings = _parent.Host.GetSettingsToModify();
				if (settings == null) return null;
				return (settings as Settings)._Communication.Credentials;
			}

			#endregion
		}
	}
}
