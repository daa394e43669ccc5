/*
 * Undo and redo actions for editing settings from two controls, one action type per settings
 * field. Each concrete action captures the new and old value when it is created. Redo writes the
 * new value through Assign, and Undo writes the old one. The SettingsControl branch reads the
 * target Settings from control.Settings. The CommunicationControl branch reads them from
 * GetObjectToModify and reloads the control after every assignment.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TargetSettings;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    /// <summary>
    /// Base for actions tied to a SettingsControl. Undo and Redo delegate to DoUndo and DoRedo and
    /// always return null.
    /// </summary>
    internal abstract class AbstractUndoAction : IUndoableAction
    {
        private readonly SettingsControl _control;

        protected abstract void DoUndo();
        protected abstract void DoRedo();

        protected AbstractUndoAction(SettingsControl control)
        {
            _control = control;
        }

        #region IUndoablAction Members

        /// <summary>
        /// Every action reports an empty description.
        /// </summary>
        public string Description
        {
            get
            { return string.Empty; }
        }

        public object Undo()
        {
            DoUndo();
            return null;
        }

        public object Redo()
        {
            DoRedo();
            return null;
        }

        /// <summary>
        /// Returning false keeps each recorded action as its own undo step, even for consecutive
        /// edits of the same field.
        /// </summary>
        public virtual bool Merge(IUndoableAction action)
        {
            return false;
        }
        #endregion

        protected SettingsControl Control
        {
            get
            {
                return _control;
            }
        }

        /// <summary>
        /// Read on each access rather than stored, so an undo applies to whatever Settings the
        /// control holds at that moment.
        /// </summary>
        protected Settings Settings
        {
            get
            {
                return _control.Settings;
            }
        }
    }

    /// <summary>
    /// Holds both values from construction. For example, created with newValue "B" and oldValue
    /// "A", Redo assigns "B" and Undo assigns "A", any number of times in any order.
    /// </summary>
    internal abstract class AssignSimpleValueAction<T> : AbstractUndoAction
    {
        private readonly T _newValue;
        private readonly T _oldValue;

        /// <summary>
        /// Subclasses write one field of the given settings; this is the only place a value is
        /// applied.
        /// </summary>
        protected abstract void Assign(Settings settings, T value);

        internal AssignSimpleValueAction(SettingsControl control, T newValue, T oldValue) : base(control)
        {
            _newValue = newValue;
            _oldValue = oldValue;
        }

        private void DoAssign(T value)
        {
            Assign(Settings, value);
        }

        protected override void DoUndo()
        {
            DoAssign(_oldValue);
        }

        protected override void DoRedo()
        {
            DoAssign(_newValue);
        }
    }
    /// <summary>
    /// Same contract as AbstractUndoAction, but bound to a CommunicationControl.
    /// </summary>
    internal abstract class AbstractUndoActionCommunication : IUndoableAction
    {
        private readonly CommunicationControl _control;

        protected abstract void DoUndo();
        protected abstract void DoRedo();

        protected AbstractUndoActionCommunication(CommunicationControl control)
        {
            _control = control;
        }

        #region IUndoablAction Members

        public string Description
        {
            get
            { return string.Empty; }
        }

        public object Undo()
        {
            DoUndo();
            return null;
        }

        public object Redo()
        {
            DoRedo();
            return null;
        }

        public virtual bool Merge(IUndoableAction action)
        {
            return false;
        }
        #endregion

        protected CommunicationControl Control
        {
            get
            {
                return _control;
            }
        }

        protected Settings Settings
        {
            get
            {
                // Fetched through GetObjectToModify on every access instead of being cached in the
                // action.
                return _control.GetObjectToModify();
            }
        }
    }

    internal abstract class AssignSimpleValueActionCommunication<T> : AbstractUndoActionCommunication
    {
        private readonly T _newValue;
        private readonly T _oldValue;

        protected abstract void Assign(Settings settings, T value);

        internal AssignSimpleValueActionCommunication(CommunicationControl control, T newValue, T oldValue) : base(control)
        {
            _newValue = newValue;
            _oldValue = oldValue;
        }

        /// <summary>
        /// Reload runs after the value is written, so the control shows the restored or reapplied
        /// value after an undo or redo.
        /// </summary>
        private void DoAssign(T value)
        {
            Assign(Settings, value);
            Control.Reload();
        }

        protected override void DoUndo()
        {
            DoAssign(_oldValue);
        }

        protected override void DoRedo()
        {
            DoAssign(_newValue);
        }
    }

    internal class AssignApplicationFromCurrentProjectAction : AssignSimpleValueAction<bool>
    {
        public AssignApplicationFromCurrentProjectAction(SettingsControl control, bool newValue, bool oldValue) : base(control, newValue, oldValue) { }

        /// <summary>
        /// Changing the flag also clears ApplicationPath. Assigning the value the flag already has
        /// leaves both the flag and the path untouched.
        /// </summary>
        protected override void Assign(Settings settings, bool value)
        {
            if (settings.ApplicationFromCurrentProject != value)
            {
                settings.ApplicationFromCurrentProject = value;
                settings.ApplicationPath = string.Empty;
            }
        }
    }

    internal class AssignApplicationPathAction : AssignSimpleValueAction<string>
    {
        public AssignApplicationPathAction(SettingsControl control, string newValue, string oldValue) : base(control, newValue, oldValue) { }

        protected override void Assign(Settings settings, string value)
        {
            settings.ApplicationPath = value;
        }
    }

    internal class AssignApplicationGuidAction : AssignSimpleValueAction<System.Guid>
    {
        public AssignApplicationGuidAction(SettingsControl control, System.Guid newValue, System.Guid oldValue) : base(control, newValue, oldValue) { }

        protected override void Assign(Settings settings, System.Guid value)
        {
            settings.ApplicationGuid = value;
        }
    }

    internal class AssignOtherProjectPathAction : AssignSimpleValueAction<string>
    {
        public AssignOtherProjectPathAction(SettingsControl control, string newValue, string oldValue) : base(control, newValue, oldValue) { }

        protected override void Assign(Settings settings, string value)
        {
            settings.OtherProjectPath = value;
        }
    }

    internal class AssignNetworkScanFlagsAction : AssignSimpleValueActionCommunication<PlcCommNetworkScanSearchTypeFlags>
    {
        public AssignNetworkScanFlagsAction(CommunicationControl control, PlcCommNetworkScanSearchTypeFlags newValue, PlcCommNetworkScanSearchTypeFlags oldValue) : base(control, newValue, oldValue) { }

        /// <summary>
        /// This and the following communication actions write one member of settings._Communication
        /// each. Any refresh of the control comes from the base DoAssign, not from these overrides.
        /// </summary>
        protected override void Assign(Settings settings, PlcCommNetworkScanSearchTypeFlags value)
        {
            settings._Communication.NetworkScanFlags = value;
        }
    }

    internal class AssignNetworkScanChildOfAction : AssignSimpleValueActionCommunication<string>
    {
        public AssignNetworkScanChildOfAction(CommunicationControl control, string newValue, string oldValue) : base(control, newValue, oldValue) { }

        protected override void Assign(Settings settings, string value)
        {
            settings._Communication.NetworkScanChildOf = value;
        }
    }

    internal class AssignNetworkScanTargetVersionAction : AssignSimpleValueActionCommunication<string>
    {
        public AssignNetworkScanTargetVersionAction(CommunicationControl control, string newValue, string oldValue) : base(control, newValue, oldValue) { }

        protected override void Assign(Settings settings, string value)
        {
            settings._Communication.NetworkScanTargetVersion = value;
        }
    }

    internal class AssignNetworkScanTargetIdAction : AssignSimpleValueActionCommunication<string>
    {
        public AssignNetworkScanTargetIdAction(CommunicationControl control, string newValue, string oldValue) : base(control, newValue, oldValue) { }

        protected override void Assign(Settings settings, string value)
        {
            settings._Communication.NetworkScanTargetId = value;
        }
    }

    internal class AssignNetworkScanTargetTypeAction : AssignSimpleValueActionCommunication<int>
    {
        public AssignNetworkScanTargetTypeAction(CommunicationControl control, int newValue, int oldValue) : base(control, newValue, oldValue) { }

        protected override void Assign(Settings settings, int value)
        {
            // The int target type is stored as given; no range is checked here.
            settings._Communication.NetworkScanTargetType = value;
        }
    }

    internal class AssignNetworkScanNodeNameAction : AssignSimpleValueActionCommunication<string>
    {
        public AssignNetworkScanNodeNameAction(CommunicationControl control, string newValue, string oldValue) : base(control, newValue, oldValue) { }

        protected override void Assign(Settings settings, string value)
        {
            settings._Communication.NetworkScanNodeName = value;
        }
    }

    internal class AssignTargetAddressAction : AssignSimpleValueActionCommunication<string>
    {
        public AssignTargetAddressAction(CommunicationControl control, string newValue, string oldValue) : base(control, newValue, oldValue) { }

        protected override void Assign(Settings settings, string value)
        {
            settings._Communication.TargetAddress = value;
        }
    }

    internal class AssignDynSettingVarNameAction : AssignSimpleValueActionCommunication<string>
    {
        public AssignDynSettingVarNameAction(CommunicationControl control, string newValue, string oldValue) : base(control, newValue, oldValue) { }

        protected override void Assign(Settings settings, string value)
        {
            settings._Communication.DynSettingVarName = value;
        }
    }

    internal class AssignInitialCommBufferSizeAction : AssignSimpleValueActionCommunication<int>
    {
        public AssignInitialCommBufferSizeAction(CommunicationControl control, int newValue, int oldValue) : base(control, newValue, oldValue) { }

        protected override void Assign(Settings settings, int value)
        {
            // The buffer size is written as passed; zero or negative values are not rejected here.
            settings._Communication.InitialCommBufferSize = value;
        }
    }

    internal class AssignAddressDerivationTypeAction : AssignSimpleValueActionCommunication<PlcCommAddressDerivation>
    {
        public AssignAddressDerivationTypeAction(CommunicationControl control, PlcCommAddressDerivation newValue, PlcCommAddressDerivation oldValue) : base(control, newValue, oldValue) { }

        protected override void Assign(Settings settings, PlcCommAddressDerivation value)
        {
            // Stores the enum value as given, without checking that it is a defined member.
            settings._Communication.AddressDerivationType = value;
        }
    }
}
