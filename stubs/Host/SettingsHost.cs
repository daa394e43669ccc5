// Stand-in for the host IDE: the host of a provider's settings page, keeping its undo and redo history.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourcesObject.Provider
{
    // Gives the page the settings of one data source (none to modify when read-only), performs its undo
    // actions and keeps them; actions between BeginCompoundAction and EndCompoundAction form one step.
    public class SettingsControlHost : IProviderSettingsControlHost
    {
        readonly List<List<IUndoableAction>> _undo = new List<List<IUndoableAction>>();
        readonly List<List<IUndoableAction>> _redo = new List<List<IUndoableAction>>();
        List<IUndoableAction> _compound;
        int _compoundDepth;
        bool _replaying;

        public SettingsControlHost(int projectHandle, Guid objectGuid, IProviderSettings settings, bool readOnly = false)
        {
            ProjectHandle = projectHandle;
            ObjectGuid = objectGuid;
            Settings = settings;
            ReadOnly = readOnly;
        }

        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
        public IProviderSettings Settings { get; }
        public bool ReadOnly { get; set; }
        public IProviderSettingsControl Control { get; private set; }
        public int UndoCount => _undo.Count;
        public int RedoCount => _redo.Count;
        public event EventHandler HistoryChanged;

        // As the IDE opens the page: initialise it with this host, then let it show the settings.
        public void Attach(IProviderSettingsControl control)
        {
            Control = control;
            control.Initialize(this);
            control.Reload();
        }

        public IProviderSettings GetSettingsToRead() => Settings;
        public IProviderSettings GetSettingsToModify() => ReadOnly ? null : Settings;

        public void PerformUndoAction(IUndoableAction action)
        {
            if (_replaying || ReadOnly)
                return;
            action.Redo();
            if (_compound != null)
                _compound.Add(action);
            else
                Push(new List<IUndoableAction> { action });
        }

        public void BeginCompoundAction(string description)
        {
            if (_compoundDepth++ == 0)
                _compound = new List<IUndoableAction>();
        }

        public void EndCompoundAction()
        {
            if (_compoundDepth == 0 || --_compoundDepth > 0)
                return;
            List<IUndoableAction> step = _compound;
            _compound = null;
            if (step.Count > 0)
                Push(step);
        }

        public bool Undo() => Replay(_undo, _redo, step => Enumerable.Reverse(step).ToList().ForEach(a => a.Undo()));
        public bool Redo() => Replay(_redo, _undo, step => step.ForEach(a => a.Redo()));

        void Push(List<IUndoableAction> step)
        {
            _undo.Add(step);
            _redo.Clear();
            HistoryChanged?.Invoke(this, EventArgs.Empty);
        }

        // Moves the last step from one list to the other, then reloads the page as the IDE does after an undo.
        bool Replay(List<List<IUndoableAction>> from, List<List<IUndoableAction>> to, Action<List<IUndoableAction>> apply)
        {
            if (from.Count == 0 || _compound != null)
                return false;
            List<IUndoableAction> step = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            _replaying = true;
            try
            {
                apply(step);
                to.Add(step);
                Control?.Reload();
            }
            finally { _replaying = false; }
            HistoryChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
