// Stand-in for the host IDE: object base class, storage attributes, meta objects and an in-memory object manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace PELTELOR.ElreVia.Core.Objects
{
    public enum DuplicationMethod { Deep, Reference, Value }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DefaultSerializationAttribute : Attribute
    {
        public DefaultSerializationAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DefaultDuplicationAttribute : Attribute
    {
        public DefaultDuplicationAttribute(DuplicationMethod method) { Method = method; }
        public DuplicationMethod Method { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class StorageDefaultValueAttribute : Attribute
    {
        public StorageDefaultValueAttribute(object value) { Value = value; }
        public object Value { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class StorageIgnorableAttribute : Attribute { }

    public class GenericObject2
    {
        public GenericObject2() { }
        public virtual void AfterClone() { }
        public virtual void AfterDeserialize() { }
        public virtual void BeforeSerialize(IArchiveVersionInfo info) { }
    }

    public interface IArchiveVersionInfo
    {
        Version GetTargetVersion(object obj);
    }

    public interface IArchiveReader
    {
        void Initialize(Stream stream);
    }

    public interface IObjectProperty { }
    public interface IHiddenObject { }

    public interface IHiddenObjectAdorner
    {
        bool ShouldBeHidden(IMetaObjectStub stub);
    }

    public interface IUndoableAction
    {
        string Description { get; }
        object Undo();
        object Redo();
        bool Merge(IUndoableAction action);
    }

    public interface IMetaObjectStub
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        string Name { get; }
        Type ObjectType { get; }
        Guid ParentObjectGuid { get; }
        Guid[] SubObjectGuids { get; }
        IObjectProperty[] Properties { get; }
    }

    public interface IMetaObject
    {
        object Object { get; }
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        string Name { get; }
    }

    public class ObjectRemovedEventArgs : EventArgs
    {
        public ObjectRemovedEventArgs(IMetaObject metaObject) { MetaObject = metaObject; }
        public IMetaObject MetaObject { get; }
    }

    public delegate void ObjectRemovedEventHandler(object sender, ObjectRemovedEventArgs e);

    public interface IObjectManager
    {
        event ObjectRemovedEventHandler ObjectRemoved;
        IMetaObjectStub GetMetaObjectStub(int projectHandle, Guid objectGuid);
        IMetaObject GetObjectToRead(int projectHandle, Guid objectGuid);
        IMetaObject GetObjectToModify(int projectHandle, Guid objectGuid);
        void SetObject(IMetaObject metaObject, bool unlock, object hint);
        bool ExistsObject(int projectHandle, Guid objectGuid);
        Guid[] GetAllObjects(int projectHandle);
    }

    // Base of the stand-in's object kinds: the object manager tells it where it is stored.
    [Serializable]
    public abstract class HostObject
    {
        public int ProjectHandle { get; internal set; } = -1;
        public Guid ObjectGuid { get; internal set; }
        public string Name { get; internal set; }
        public IMetaObject MetaObject => new StoredMetaObject(ProjectHandle, ObjectGuid, Name, this);
    }

    public class StoredMetaObject : IMetaObject
    {
        public StoredMetaObject(int projectHandle, Guid objectGuid, string name, object obj) { ProjectHandle = projectHandle; ObjectGuid = objectGuid; Name = name; Object = obj; }
        public object Object { get; set; }
        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
        public string Name { get; }
    }

    public class StoredMetaObjectStub : IMetaObjectStub
    {
        public int ProjectHandle { get; set; }
        public Guid ObjectGuid { get; set; }
        public string Name { get; set; }
        public Type ObjectType { get; set; }
        public Guid ParentObjectGuid { get; set; }
        public Guid[] SubObjectGuids { get; set; }
        public IObjectProperty[] Properties { get; set; }
    }

    // Per project handle a tree of objects (any object; HostObject ones learn their place).
    public class ObjectManager : IObjectManager
    {
        [Serializable]
        class Entry
        {
            public Guid Guid, Parent;
            public string Name;
            public object Object;
            public bool ReadOnly;
            public List<Guid> Children = new List<Guid>();
            public IObjectProperty[] Properties;
        }

        readonly Dictionary<int, Dictionary<Guid, Entry>> _projects = new Dictionary<int, Dictionary<Guid, Entry>>();

        public event ObjectRemovedEventHandler ObjectRemoved;

        public List<IMetaObject> SetObjectCalls { get; } = new List<IMetaObject>();

        public Guid AddObject(int projectHandle, Guid parentGuid, string name, object obj, params IObjectProperty[] properties)
        {
            Guid objectGuid = Guid.NewGuid();
            if (!_projects.TryGetValue(projectHandle, out var objects))
                _projects[projectHandle] = objects = new Dictionary<Guid, Entry>();
            if (parentGuid != Guid.Empty)
                Get(projectHandle, parentGuid).Children.Add(objectGuid);
            objects[objectGuid] = new Entry { Guid = objectGuid, Parent = parentGuid, Name = name, Object = obj, Properties = properties ?? new IObjectProperty[0] };
            Attach(projectHandle, objects[objectGuid]);
            return objectGuid;
        }

        // Removes the object with its subtree, then raises ObjectRemoved for each (children first).
        public void RemoveObject(int projectHandle, Guid objectGuid)
        {
            Entry root = Get(projectHandle, objectGuid);
            var objects = _projects[projectHandle];
            if (objects.TryGetValue(root.Parent, out Entry parent))
                parent.Children.Remove(objectGuid);
            var removed = new List<Entry>();
            Collect(objects, root, removed);
            removed.ForEach(e => objects.Remove(e.Guid));
            foreach (Entry e in removed)
                ObjectRemoved?.Invoke(this, new ObjectRemovedEventArgs(new StoredMetaObject(projectHandle, e.Guid, e.Name, e.Object)));
        }

        // The project's objects, written to and read from a project file (BinaryFormatter of the tree's entries).
        public void SaveObjects(int projectHandle, Stream stream)
            => new BinaryFormatter().Serialize(stream, _projects.TryGetValue(projectHandle, out var objects) ? objects.Values.ToList() : new List<Entry>());

        public void LoadObjects(int projectHandle, Stream stream, bool readOnly)
        {
            var entries = (List<Entry>)new BinaryFormatter().Deserialize(stream);
            _projects[projectHandle] = entries.ToDictionary(e => e.Guid);
            foreach (Entry e in entries)
            {
                e.ReadOnly |= readOnly;
                Attach(projectHandle, e);
            }
        }

        public void UnloadObjects(int projectHandle) => _projects.Remove(projectHandle);

        // A read-only object can't be got for modification.
        public void SetReadOnly(int projectHandle, Guid objectGuid, bool readOnly) => Get(projectHandle, objectGuid).ReadOnly = readOnly;

        public IMetaObjectStub GetMetaObjectStub(int projectHandle, Guid objectGuid)
        {
            Entry e = Get(projectHandle, objectGuid);
            return new StoredMetaObjectStub
            {
                ProjectHandle = projectHandle, ObjectGuid = e.Guid, Name = e.Name, ObjectType = e.Object?.GetType() ?? typeof(object),
                ParentObjectGuid = e.Parent, SubObjectGuids = e.Children.ToArray(), Properties = e.Properties.ToArray()
            };
        }

        public IMetaObject GetObjectToRead(int projectHandle, Guid objectGuid)
        {
            Entry e = Get(projectHandle, objectGuid);
            return new StoredMetaObject(projectHandle, e.Guid, e.Name, e.Object);
        }

        public IMetaObject GetObjectToModify(int projectHandle, Guid objectGuid)
        {
            Entry e = Get(projectHandle, objectGuid);
            if (e.ReadOnly)
                throw new InvalidOperationException("Object '" + e.Name + "' is read-only");
            return new StoredMetaObject(projectHandle, e.Guid, e.Name, e.Object);
        }

        public void SetObject(IMetaObject metaObject, bool unlock, object hint)
        {
            Entry e = Get(metaObject.ProjectHandle, metaObject.ObjectGuid);
            e.Object = metaObject.Object;
            Attach(metaObject.ProjectHandle, e);
            SetObjectCalls.Add(metaObject);
        }

        public bool ExistsObject(int projectHandle, Guid objectGuid) => _projects.TryGetValue(projectHandle, out var objects) && objects.ContainsKey(objectGuid);

        public Guid[] GetAllObjects(int projectHandle) => _projects.TryGetValue(projectHandle, out var objects) ? objects.Keys.ToArray() : new Guid[0];

        static void Attach(int projectHandle, Entry e)
        {
            if (e.Object is HostObject h)
            {
                h.ProjectHandle = projectHandle; h.ObjectGuid = e.Guid; h.Name = e.Name;
            }
        }

        static void Collect(Dictionary<Guid, Entry> objects, Entry e, List<Entry> result)
        {
            foreach (Guid c in e.Children)
                if (objects.TryGetValue(c, out Entry child))
                    Collect(objects, child, result);
            result.Add(e);
        }

        Entry Get(int projectHandle, Guid objectGuid)
        {
            if (_projects.TryGetValue(projectHandle, out var objects) && objects.TryGetValue(objectGuid, out Entry e))
                return e;
            throw new ArgumentException("Unknown object " + objectGuid + " in project " + projectHandle);
        }
    }

    // Hides the objects whose guids the host program puts into HiddenObjects.
    public class ObjectGuidHidingAdorner : IHiddenObjectAdorner
    {
        public HashSet<Guid> HiddenObjects { get; } = new HashSet<Guid>();
        public bool ShouldBeHidden(IMetaObjectStub stub) => stub != null && HiddenObjects.Contains(stub.ObjectGuid);
    }
}
