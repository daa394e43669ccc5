// Stand-in for the host IDE: the archive of GenericObject2 objects (their [DefaultSerialization] fields and
// properties, written for a target version and read back) and their clone.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    // The version the archive is written for (null: the current format), the same for every object in it.
    public class ArchiveVersionInfo : IArchiveVersionInfo
    {
        public ArchiveVersionInfo(Version targetVersion) { TargetVersion = targetVersion; }
        public Version TargetVersion { get; }
        public Version GetTargetVersion(object obj) => TargetVersion;
    }

    /// <summary>
    /// An archived object: the TypeGuid of its class and its entries by serialization name. An entry's
    /// value is null, a bool, number, string or Guid (enumerations as long), an ArchivedObject, an
    /// ArchivedList or an ArchivedMap.
    /// </summary>
    public class ArchivedObject
    {
        public Guid TypeGuid { get; set; }
        public Dictionary<string, object> Entries { get; } = new Dictionary<string, object>();
        public object this[string name] => Entries.TryGetValue(name, out object v) ? v : null;
    }

    public class ArchivedList : List<object> { }
    public class ArchivedMap : List<KeyValuePair<object, object>> { }

    /// <summary>
    /// Writes and reads objects as the host's storage does: only the fields and properties marked
    /// [DefaultSerialization], by their names. Writing calls BeforeSerialize with the target version
    /// first and leaves out a value equal to its [StorageDefaultValue]; reading creates each object,
    /// sets what the archive holds, gives a missing entry its [StorageDefaultValue], leaves a missing
    /// [StorageIgnorable] one as constructed, fails on any other missing entry, and calls
    /// AfterDeserialize (inner objects first).
    /// </summary>
    public static class ObjectArchive
    {
        public static ArchivedObject Write(GenericObject2 obj, Version targetVersion = null) => WriteObject(obj, new ArchiveVersionInfo(targetVersion));

        public static GenericObject2 Read(ArchivedObject archived) => ReadObject(archived ?? throw new ArgumentNullException("archived"));

        public static byte[] Store(GenericObject2 obj, Version targetVersion = null)
        {
            using (var s = new MemoryStream())
            {
                Save(Write(obj, targetVersion), s);
                return s.ToArray();
            }
        }

        public static T Reload<T>(byte[] data) where T : GenericObject2
        {
            using (var s = new MemoryStream(data))
                return (T)Read(Load(s));
        }

        /// <summary>
        /// A copy of the object: first all its fields as they are, then each member marked
        /// [DefaultDuplication] duplicated by its method. Deep and Value copy collections element by
        /// element; Reference keeps the same value, except that a GenericObject2 (which belongs to one
        /// owner) is cloned in turn. AfterClone is called on every cloned object, inner ones first.
        /// </summary>
        public static T Clone<T>(T obj) where T : GenericObject2 => (T)CloneObject(obj ?? throw new ArgumentNullException("obj"));

        #region Writing and reading objects

        static ArchivedObject WriteObject(GenericObject2 obj, IArchiveVersionInfo info)
        {
            obj.BeforeSerialize(info);
            var archived = new ArchivedObject { TypeGuid = TypeGuidOf(obj.GetType()) };
            foreach (Member m in Member.Of(obj.GetType()))
            {
                object value = m.Get(obj);
                if (m.HasDefault && Equals(m.Convert(m.Default), value))
                    continue;
                archived.Entries[m.Name] = ToArchive(value, info, m);
            }
            return archived;
        }

        static object ToArchive(object value, IArchiveVersionInfo info, Member m)
        {
            switch (value)
            {
                case null: return null;
                case Enum e: return Enum.GetUnderlyingType(e.GetType()) == typeof(ulong) ? unchecked((long)Convert.ToUInt64(e)) : Convert.ToInt64(e);
                case string _: case Guid _: case bool _: case char _: return value;
                case GenericObject2 o: return WriteObject(o, info);
                case IDictionary d:
                    var map = new ArchivedMap();
                    foreach (DictionaryEntry entry in d)
                        map.Add(new KeyValuePair<object, object>(ToArchive(entry.Key, info, m), ToArchive(entry.Value, info, m)));
                    return map;
                case IEnumerable items:
                    var list = new ArchivedList();
                    list.AddRange(items.Cast<object>().Select(i => ToArchive(i, info, m)));
                    return list;
            }
            if (value.GetType().IsPrimitive || value is decimal || value is DateTime)
                return value;
            throw new SerializationException(m.DeclaringType.Name + "." + m.Name + ": a " + value.GetType().Name + " can't be archived");
        }

        static GenericObject2 ReadObject(ArchivedObject archived)
        {
            Type type = TypeOf(archived.TypeGuid);
            var obj = (GenericObject2)Activator.CreateInstance(type, true);
            foreach (Member m in Member.Of(type))
            {
                if (archived.Entries.TryGetValue(m.Name, out object value))
                    m.Set(obj, FromArchive(value, m.Type, m));
                else if (m.HasDefault)
                    m.Set(obj, m.Convert(m.Default));
                else if (!m.Ignorable)
                    throw new SerializationException("The archive of " + type.Name + " lacks the entry '" + m.Name + "'");
            }
            obj.AfterDeserialize();
            return obj;
        }

        static object FromArchive(object value, Type type, Member m)
        {
            switch (value)
            {
                case null: return type.IsValueType ? Activator.CreateInstance(type) : null;
                case ArchivedObject o: return ReadObject(o);
                case ArchivedMap map:
                    var d = (IDictionary)Activator.CreateInstance(Concrete(type, typeof(Dictionary<,>)));
                    Type[] kv = ElementTypes(d.GetType(), typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
                    foreach (var entry in map)
                        d.Add(FromArchive(entry.Key, kv[0], m), FromArchive(entry.Value, kv[1], m));
                    return d;
                case ArchivedList list:
                    Type element = type.IsArray ? type.GetElementType() : (ElementTypes(type, typeof(IEnumerable<>)) ?? new[] { typeof(object) })[0];
                    object[] items = list.Select(i => FromArchive(i, element, m)).ToArray();
                    if (type.IsArray)
                    {
                        Array a = Array.CreateInstance(element, items.Length);
                        Array.Copy(items, a, items.Length);
                        return a;
                    }
                    var l = (IList)Activator.CreateInstance(Concrete(type, typeof(List<>)));
                    foreach (object i in items)
                        l.Add(i);
                    return l;
            }
            return Member.ConvertTo(value, type);
        }

        static Type Concrete(Type type, Type generic)
        {
            if (!type.IsInterface && !type.IsAbstract)
                return type;
            Type[] args = generic == typeof(Dictionary<,>) ? ElementTypes(type, typeof(IDictionary<,>)) : ElementTypes(type, typeof(IEnumerable<>));
            return args == null ? (generic == typeof(Dictionary<,>) ? typeof(Hashtable) : typeof(ArrayList)) : generic.MakeGenericType(args);
        }

        static Type[] ElementTypes(Type type, Type genericInterface)
        {
            Type i = new[] { type }.Concat(type.GetInterfaces()).FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == genericInterface);
            return i?.GetGenericArguments();
        }

        #endregion

        #region Clone

        static GenericObject2 CloneObject(GenericObject2 obj)
        {
            var copy = (GenericObject2)s_memberwiseClone.Invoke(obj, null);
            foreach (Member m in Member.Of(obj.GetType(), duplication: true))
                m.Set(copy, Duplicate(m.Get(obj), m.Duplication != DuplicationMethod.Reference));
            copy.AfterClone();
            return copy;
        }

        static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static object Duplicate(object value, bool deep)
        {
            switch (value)
            {
                case GenericObject2 o: return CloneObject(o);
                case string _: return value;
                case Array a when deep:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < array.Length; i++)
                        array.SetValue(Duplicate(array.GetValue(i), true), i);
                    return array;
                case IDictionary d when deep:
                    var dict = (IDictionary)Activator.CreateInstance(d.GetType());
                    foreach (DictionaryEntry e in d)
                        dict.Add(e.Key, Duplicate(e.Value, true));
                    return dict;
                case IList l when deep:
                    var list = (IList)Activator.CreateInstance(l.GetType());
                    foreach (object i in l)
                        list.Add(Duplicate(i, true));
                    return list;
                default: return value;
            }
        }

        #endregion

        #region Types by TypeGuid

        static readonly ConcurrentDictionary<Guid, Type> s_types = new ConcurrentDictionary<Guid, Type>();

        static Guid TypeGuidOf(Type type)
        {
            var attribute = (TypeGuidAttribute)type.GetCustomAttributes(typeof(TypeGuidAttribute), false).FirstOrDefault()
                ?? throw new SerializationException(type.FullName + " has no TypeGuid and can't be archived");
            s_types[attribute.Guid] = type;
            return attribute.Guid;
        }

        static Type TypeOf(Guid typeGuid)
        {
            if (s_types.TryGetValue(typeGuid, out Type type))
                return type;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types.Where(t => typeof(GenericObject2).IsAssignableFrom(t) && t.IsDefined(typeof(TypeGuidAttribute), false)))
                    TypeGuidOf(t);
            }
            return s_types.TryGetValue(typeGuid, out type) ? type : throw new SerializationException("No archivable class has the TypeGuid " + typeGuid);
        }

        #endregion

        #region The stream format

        enum Tag : byte { Null, Bool, Byte, SByte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Single, Double, Decimal, Char, String, Guid, DateTime, Object, List, Map }

        const string Magic = "HOST-ARCHIVE";

        static void Save(ArchivedObject archived, Stream stream)
        {
            using (var w = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                w.Write(Magic);
                WriteValue(w, archived);
            }
        }

        static ArchivedObject Load(Stream stream)
        {
            using (var r = new BinaryReader(stream, Encoding.UTF8, true))
            {
                if (r.ReadString() != Magic)
                    throw new SerializationException("Not an archive");
                return ReadValue(r) as ArchivedObject ?? throw new SerializationException("The archive holds no object");
            }
        }

        static void WriteValue(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write((byte)Tag.Null); break;
                case bool v: w.Write((byte)Tag.Bool); w.Write(v); break;
                case byte v: w.Write((byte)Tag.Byte); w.Write(v); break;
                case sbyte v: w.Write((byte)Tag.SByte); w.Write(v); break;
                case short v: w.Write((byte)Tag.Int16); w.Write(v); break;
                case ushort v: w.Write((byte)Tag.UInt16); w.Write(v); break;
                case int v: w.Write((byte)Tag.Int32); w.Write(v); break;
                case uint v: w.Write((byte)Tag.UInt32); w.Write(v); break;
                case long v: w.Write((byte)Tag.Int64); w.Write(v); break;
                case ulong v: w.Write((byte)Tag.UInt64); w.Write(v); break;
                case float v: w.Write((byte)Tag.Single); w.Write(v); break;
                case double v: w.Write((byte)Tag.Double); w.Write(v); break;
                case decimal v: w.Write((byte)Tag.Decimal); w.Write(v); break;
                case char v: w.Write((byte)Tag.Char); w.Write(v); break;
                case string v: w.Write((byte)Tag.String); w.Write(v); break;
                case Guid v: w.Write((byte)Tag.Guid); w.Write(v.ToByteArray()); break;
                case DateTime v: w.Write((byte)Tag.DateTime); w.Write(v.ToBinary()); break;
                case ArchivedObject o:
                    w.Write((byte)Tag.Object);
                    w.Write(o.TypeGuid.ToByteArray());
                    w.Write(o.Entries.Count);
                    foreach (var e in o.Entries)
                    {
                        w.Write(e.Key);
                        WriteValue(w, e.Value);
                    }
                    break;
                case ArchivedList l:
                    w.Write((byte)Tag.List);
                    w.Write(l.Count);
                    l.ForEach(i => WriteValue(w, i));
                    break;
                case ArchivedMap m:
                    w.Write((byte)Tag.Map);
                    w.Write(m.Count);
                    foreach (var e in m)
                    {
                        WriteValue(w, e.Key);
                        WriteValue(w, e.Value);
                    }
                    break;
                default: throw new SerializationException("Not an archive value: " + value.GetType().Name);
            }
        }

        static object ReadValue(BinaryReader r)
        {
            var tag = (Tag)r.ReadByte();
            switch (tag)
            {
                case Tag.Null: return null;
                case Tag.Bool: return r.ReadBoolean();
                case Tag.Byte: return r.ReadByte();
                case Tag.SByte: return r.ReadSByte();
                case Tag.Int16: return r.ReadInt16();
                case Tag.UInt16: return r.ReadUInt16();
                case Tag.Int32: return r.ReadInt32();
                case Tag.UInt32: return r.ReadUInt32();
                case Tag.Int64: return r.ReadInt64();
                case Tag.UInt64: return r.ReadUInt64();
                case Tag.Single: return r.ReadSingle();
                case Tag.Double: return r.ReadDouble();
                case Tag.Decimal: return r.ReadDecimal();
                case Tag.Char: return r.ReadChar();
                case Tag.String: return r.ReadString();
                case Tag.Guid: return new Guid(r.ReadBytes(16));
                case Tag.DateTime: return DateTime.FromBinary(r.ReadInt64());
                case Tag.Object:
                    var o = new ArchivedObject { TypeGuid = new Guid(r.ReadBytes(16)) };
                    for (int n = r.ReadInt32(); n > 0; n--)
                        o.Entries[r.ReadString()] = ReadValue(r);
                    return o;
                case Tag.List:
                    var l = new ArchivedList();
                    for (int n = r.ReadInt32(); n > 0; n--)
                        l.Add(ReadValue(r));
                    return l;
                case Tag.Map:
                    var m = new ArchivedMap();
                    for (int n = r.ReadInt32(); n > 0; n--)
                        m.Add(new KeyValuePair<object, object>(ReadValue(r), ReadValue(r)));
                    return m;
                default: throw new SerializationException("Unknown archive tag " + tag);
            }
        }

        #endregion

        // A field or property marked [DefaultSerialization] (or, for the clone, [DefaultDuplication]).
        class Member
        {
            static readonly ConcurrentDictionary<Tuple<Type, bool>, Member[]> s_members = new ConcurrentDictionary<Tuple<Type, bool>, Member[]>();

            public string Name;
            public Type Type, DeclaringType;
            public Func<object, object> Get;
            public Action<object, object> Set;
            public bool HasDefault, Ignorable;
            public object Default;
            public DuplicationMethod Duplication;

            public static Member[] Of(Type type, bool duplication = false) => s_members.GetOrAdd(Tuple.Create(type, duplication), k => Collect(k.Item1, k.Item2));

            static Member[] Collect(Type type, bool duplication)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var result = new List<Member>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MemberInfo mi in t.GetFields(flags).Cast<MemberInfo>().Concat(t.GetProperties(flags)))
                    {
                        var serialization = (DefaultSerializationAttribute)mi.GetCustomAttribute(typeof(DefaultSerializationAttribute));
                        var dup = (DefaultDuplicationAttribute)mi.GetCustomAttribute(typeof(DefaultDuplicationAttribute));
                        if (duplication ? dup == null : serialization == null)
                            continue;
                        var m = new Member { Name = serialization?.Name ?? mi.Name, DeclaringType = t, Duplication = dup?.Method ?? DuplicationMethod.Deep };
                        var def = (StorageDefaultValueAttribute)mi.GetCustomAttribute(typeof(StorageDefaultValueAttribute));
                        m.HasDefault = def != null;
                        m.Default = def?.Value;
                        m.Ignorable = mi.IsDefined(typeof(StorageIgnorableAttribute));
                        if (mi is FieldInfo f)
                        {
                            m.Type = f.FieldType;
                            m.Get = f.GetValue;
                            m.Set = f.SetValue;
                        }
                        else
                        {
                            var p = (PropertyInfo)mi;
                            if (p.GetIndexParameters().Length > 0 || p.GetGetMethod(true) == null || p.GetSetMethod(true) == null)
                                throw new SerializationException(t.Name + "." + p.Name + " must have a getter and a setter to be stored");
                            m.Type = p.PropertyType;
                            m.Get = p.GetValue;
                            m.Set = p.SetValue;
                        }
                        result.Add(m);
                    }
                }
                return result.ToArray();
            }

            public object Convert(object value) => ConvertTo(value, Type);

            public static object ConvertTo(object value, Type type)
            {
                if (value == null || type.IsInstanceOfType(value))
                    return value;
                Type target = Nullable.GetUnderlyingType(type) ?? type;
                if (target.IsEnum)
                    return Enum.ToObject(target, value);
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
        }
    }
}
