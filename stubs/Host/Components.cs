// Stand-in for the host IDE: component manager, profile, component attributes and the component model's dependency injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Components
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class TypeGuidAttribute : Attribute
    {
        public TypeGuidAttribute(string guid) { Guid = new Guid(guid); }
        public Guid Guid { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SystemInterfaceAttribute : Attribute
    {
        public SystemInterfaceAttribute(string name) { }
    }

    public interface ISystemInstanceRequiresInitialization
    {
        void OnAllSystemInstancesAvailable();
    }

    public class PlugInVersionCache
    {
        readonly Dictionary<Guid, Version[]> _versions = new Dictionary<Guid, Version[]>();
        public void SetVersions(Guid plugIn, params Version[] versions) { lock (_versions) _versions[plugIn] = versions.Where(v => v != null).ToArray(); }
        public Version[] GetPlugInVersionsFast(Guid plugIn) { lock (_versions) return _versions.TryGetValue(plugIn, out var v) ? v : new Version[0]; }
    }

    public class ComponentManager
    {
        public static ComponentManager Singleton { get; } = new ComponentManager();
        public PlugInVersionCache PlugInCache { get; } = new PlugInVersionCache();
        public void SetPlugInVersion(Guid plugIn, Version version) => PlugInCache.SetVersions(plugIn, version);

        // As the IDE does: creates each [SystemInterface] class of the assembly that needs initialization, then initializes them.
        public IList<ISystemInstanceRequiresInitialization> StartSystemInstances(Assembly assembly)
        {
            var instances = assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SystemInterfaceAttribute), false)
                && typeof(ISystemInstanceRequiresInitialization).IsAssignableFrom(t))
                .Select(t => (ISystemInstanceRequiresInitialization)Activator.CreateInstance(t, true)).ToList();
            instances.ForEach(i => i.OnAllSystemInstancesAvailable());
            return instances;
        }
    }

    public class VersionConstraint
    {
        public Version FindVersionFast(Version[] versions) => versions?.Where(v => v != null).OrderByDescending(v => v).FirstOrDefault();
    }

    public class Profile
    {
        public VersionConstraint GetVersionConstraint(Guid plugIn) => new VersionConstraint();
    }
}

namespace PELTELOR.ElreVia.Core.ComponentModel
{
    public interface IDependencyInjectable
    {
        void InjectionComplete();
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InjectSingleInstanceAttribute : Attribute
    {
        public bool Shared { get; set; }
        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InjectMultipleInstancesAttribute : Attribute
    {
        public bool Shared { get; set; }
        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InjectActiveProfileAttribute : Attribute { }

    public interface ISharedSingleInstanceProvider<T> { T Value { get; } }
    public interface ISingleInstanceProvider<T> { T Create(); }
    public interface ISharedMultipleInstancesProvider<T> { IEnumerable<T> Value { get; } }
    public interface IProfileInformation { Profile Profile { get; } }

    // Registry of the stand-in's own implementations: its public classes, one shared instance per class.
    public class ComponentModel
    {
        public static ComponentModel Singleton { get; } = new ComponentModel();
        static readonly Type[] s_ownTypes = typeof(ComponentModel).Assembly.GetTypes()
            .Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null).ToArray();
        readonly object _lock = new object();
        readonly Dictionary<Type, object> _shared = new Dictionary<Type, object>();

        public Profile ActiveProfile { get; } = new Profile();

        IEnumerable<Type> GetImplementations(Type service) => s_ownTypes.Where(service.IsAssignableFrom);

        // One instance per implementation, created on first use; null when the service has no implementation.
        public object Shared(Type service)
        {
            lock (_lock)
            {
                Type impl = GetImplementations(service).FirstOrDefault();
                return impl == null ? null : GetShared(impl);
            }
        }

        public T Shared<T>() => (T)Shared(typeof(T));

        public IList<object> SharedAll(Type service)
        {
            lock (_lock)
                return GetImplementations(service).Select(GetShared).ToList();
        }

        // A new instance of the first implementation, or null.
        public object Create(Type service)
        {
            Type impl = GetImplementations(service).FirstOrDefault();
            return impl == null ? null : Activator.CreateInstance(impl);
        }

        public void InjectDependencies(object target, Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = null;
                    Type pt = p.PropertyType, def = pt.IsGenericType ? pt.GetGenericTypeDefinition() : null;
                    if (p.IsDefined(typeof(InjectActiveProfileAttribute), true))
                        value = new ActiveProfileInformation(this);
                    else if (def != null && (p.IsDefined(typeof(InjectSingleInstanceAttribute), true) || p.IsDefined(typeof(InjectMultipleInstancesAttribute), true)))
                    {
                        Type provider = def == typeof(ISharedSingleInstanceProvider<>) ? typeof(SharedSingleInstanceProvider<>)
                            : def == typeof(ISingleInstanceProvider<>) ? typeof(SingleInstanceProvider<>)
                            : def == typeof(ISharedMultipleInstancesProvider<>) ? typeof(SharedMultipleInstancesProvider<>) : null;
                        if (provider != null)
                            value = Activator.CreateInstance(provider.MakeGenericType(pt.GetGenericArguments()), this);
                    }
                    if (value != null)
                        p.GetSetMethod(true)?.Invoke(target, new[] { value });
                }
            }
            (target as IDependencyInjectable)?.InjectionComplete();
        }

        object GetShared(Type impl)
        {
            if (!_shared.TryGetValue(impl, out object o))
                _shared[impl] = o = Activator.CreateInstance(impl);
            return o;
        }
    }

    public class SharedSingleInstanceProvider<T> : ISharedSingleInstanceProvider<T>
    {
        readonly ComponentModel _model;
        public SharedSingleInstanceProvider(ComponentModel model) { _model = model; }
        public T Value => (T)_model.Shared(typeof(T));
    }

    public class SingleInstanceProvider<T> : ISingleInstanceProvider<T>
    {
        readonly ComponentModel _model;
        public SingleInstanceProvider(ComponentModel model) { _model = model; }
        public T Create() => (T)_model.Create(typeof(T));
    }

    public class SharedMultipleInstancesProvider<T> : ISharedMultipleInstancesProvider<T>
    {
        readonly ComponentModel _model;
        public SharedMultipleInstancesProvider(ComponentModel model) { _model = model; }
        public IEnumerable<T> Value => _model.SharedAll(typeof(T)).Cast<T>().ToList();
    }

    public class ActiveProfileInformation : IProfileInformation
    {
        readonly ComponentModel _model;
        public ActiveProfileInformation(ComponentModel model) { _model = model; }
        public Profile Profile => _model.ActiveProfile;
    }
}
