// Stand-in for the host IDE: engine, projects, OEM customization, resource manager, frame, storage version.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
    public class StorageVersionAttribute : Attribute
    {
        public StorageVersionAttribute(string version) { }
    }

    [Flags]
    public enum ProjectAttributes { ReadOnly = 1, Library = 2, ProvidesLanguageModel = 4 }

    public interface IProject
    {
        int Handle { get; }
        void Close();
    }

    public interface IEngine
    {
        EngineProjects Projects { get; }
    }

    public interface IEngine3 : IEngine
    {
        OemCustomization OEMCustomization { get; }
    }

    public interface IEngine9 : IEngine3
    {
        EngineResourceManager ResourceManager { get; }
        EngineFrame Frame { get; }
        void BeginSuppressUpdateLanguageModel();
        void EndSuppressUpdateLanguageModel();
    }

    public class Project : IProject
    {
        static int s_nextHandle;
        public Project(string path) { Handle = System.Threading.Interlocked.Increment(ref s_nextHandle) - 1; Path = path; }
        public int Handle { get; }
        public string Path { get; set; }
        public bool IsOpen { get; set; } = true;
        public ProjectAttributes[] Attributes { get; set; } = new ProjectAttributes[0];
        internal EngineProjects Owner { get; set; }
        // Closing drops the project's objects; OpenProject of its file loads them again under this handle.
        public void Close()
        {
            IsOpen = false;
            Owner?.Unload(this);
        }
    }

    public class EngineProjects
    {
        readonly List<Project> _projects = new List<Project>();
        public IProject PrimaryProject { get; set; }

        public Project CreateProject(string path = null)
        {
            var p = new Project(path) { Owner = this };
            _projects.Add(p);
            return p;
        }

        static ObjectManager Objects => ComponentModel.ComponentModel.Singleton.Shared<IObjectManager>() as ObjectManager;

        // Writes the project's object tree to its file (the stand-in's own format).
        public void SaveProject(IProject project)
        {
            var p = (Project)project;
            using (var s = File.Create(p.Path))
                Objects.SaveObjects(p.Handle, s);
        }

        internal void Unload(Project p)
        {
            Objects?.UnloadObjects(p.Handle);
            if (PrimaryProject == p)
                PrimaryProject = null;
        }

        public Project Find(int handle) => _projects.FirstOrDefault(p => p.Handle == handle);

        public Project Find(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string full = Path.GetFullPath(path);
            return _projects.FirstOrDefault(p => !string.IsNullOrEmpty(p.Path) && string.Equals(Path.GetFullPath(p.Path), full, StringComparison.OrdinalIgnoreCase));
        }

        // An open project of that path as it is, else the project loaded from the file the stand-in saved; null if none.
        public IProject OpenProject(string path, params ProjectAttributes[] attributes)
        {
            Project p = Find(path);
            if (p == null || !p.IsOpen)
            {
                if (!File.Exists(path))
                    return null;
                bool created = p == null;
                p = p ?? new Project(Path.GetFullPath(path)) { Owner = this };
                try
                {
                    using (var s = File.OpenRead(path))
                        Objects.LoadObjects(p.Handle, s, attributes != null && attributes.Contains(ProjectAttributes.ReadOnly));
                }
                catch (Exception)
                {
                    return null;
                }
                if (created)
                    _projects.Add(p);
            }
            p.IsOpen = true;
            p.Attributes = attributes ?? new ProjectAttributes[0];
            return p;
        }
    }

    public class OemCustomization
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        static string Key(string section, string key) => section + "\n" + key;
        public void SetValue(string section, string key, object value) { _values[Key(section, key)] = value; }
        public bool RemoveValue(string section, string key) => _values.Remove(Key(section, key));
        public bool HasValue(string section, string key) => _values.ContainsKey(Key(section, key));
        public object GetValue(string section, string key) { _values.TryGetValue(Key(section, key), out object v); return v; }
    }

    public class EngineResourceManager
    {
        public Icon GetIcon(Type type, string manifestName)
        {
            using (Stream s = type.Assembly.GetManifestResourceStream(manifestName))
                return s == null ? null : new Icon(s);
        }
    }

    public class EngineFrame
    {
        public Dictionary<Type, Icon> IconsByObjectType { get; } = new Dictionary<Type, Icon>();

        public virtual Icon GetIconForObject(IMetaObjectStub stub, bool large)
        {
            foreach (var kv in IconsByObjectType)
                if (stub != null && kv.Key.IsAssignableFrom(stub.ObjectType))
                    return kv.Value;
            return null;
        }
    }

    public class HostEngine : IEngine9
    {
        public EngineProjects Projects { get; } = new EngineProjects();
        public OemCustomization OEMCustomization { get; } = new OemCustomization();
        public EngineResourceManager ResourceManager { get; } = new EngineResourceManager();
        public EngineFrame Frame { get; set; }
        public int SuppressUpdateLanguageModelDepth { get; private set; }
        public int SuppressUpdateLanguageModelCount { get; private set; }
        public void BeginSuppressUpdateLanguageModel() { SuppressUpdateLanguageModelDepth++; SuppressUpdateLanguageModelCount++; }
        public void EndSuppressUpdateLanguageModel() { if (SuppressUpdateLanguageModelDepth > 0) SuppressUpdateLanguageModelDepth--; }
    }
}
