// Stand-in for the host IDE: the compiler's language model (compile contexts, signatures, variables, types), its manager and services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using Registry = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>
    /// Defines the language-model contracts (signatures, variables, types, address infos) and
    /// serializable data classes that implement them, a manager keyed by application Guid, and a
    /// binary-file persistence service. CompileContext.Add gives an unset Id one more than the
    /// highest existing Id, and CompileScope resolves Ids back through GetSignatureById, which
    /// CompiledUserdefType.Size relies on. Compile stores the context, raises BeforeCompile, then,
    /// only when the project path and application object are found through the shared registry,
    /// serializes the context with BinaryFormatter to a .compileinfo file named from the visible
    /// device and application names. GetDownloadIds reads CodeId and DataId by reflection, else
    /// Guid.Empty.
    /// </summary>
    public enum TypeClass
    {
        BOOL, BIT, SINT, USINT, BYTE, INT, UINT, WORD, DINT, UDINT, DWORD, LINT, ULINT, LWORD, REAL, LREAL,
        TIME, LTIME, STRING, WSTRING, DATE, DATE_AND_TIME, TIME_OF_DAY, ENUM,
        Userdef, Array, Pointer, Method, Property, ScalarType, StrType,
        Enum = ENUM, T_STRING = STRING, T_WSTRING = WSTRING
    }

    public enum Operator { None, Adr, GlobalVariableList, Task, Program, FunctionBlock, Function, Struct, Enum }

    [Flags]
    public enum VarFlag { None = 0, BaseVar = 1, HiddenVariable = 2 }

    [Flags]
    public enum SignatureFlag { None = 0, Interface = 1 }

    public enum KindOfLiteral { None, SignedLong, UnsignedLong, Bool, Real, String }

    [Flags]
    public enum GUIHidingFlags : ulong { None = 0, Hidden = 1 }

    public static class CompileAttributes
    {
        public const string ATTRIBUTE_PROPERTY = "property";
        public const string ATTRIBUTE_MONITORING = "monitoring";
    }

    public interface IScope
    {
        ISignature this[int signatureId] { get; }
    }

    public interface ISignature
    {
        int BaseSignatureId { get; }
        IVariable[] All { get; }
        ISignature[] SubSignatures { get; }
        string Name { get; }
        string OrgName { get; }
        string LibraryPath { get; }
        IDataLocation FPDataLocation { get; }
        bool HasAttribute(string attribute);
        Operator POUType { get; }
        int Size { get; }
        bool GetFlag(SignatureFlag flag);
    }

    public interface IVariable
    {
        bool HasAttribute(string attribute);
        string GetAttributeValue(string attribute);
        string OrgName { get; }
        string Name { get; }
        IType Type { get; }
        IDataLocation DataLocation { get; }
        bool HasFlag(VarFlag flag);
        ICompiledType CompiledType { get; }
        IInitializer Initial { get; }
    }

    public interface IInitializer
    {
        ILiteralValue Literal(IScope scope);
    }

    public interface IDataLocation
    {
        int Area { get; }
        int Offset { get; }
        byte BitNr { get; }
    }

    public interface IType
    {
        TypeClass Class { get; }
    }

    public interface ICompiledType : IType
    {
        int Size(IScope scope);
        ICompiledType BaseType { get; }
    }

    public interface IArrayType : ICompiledType
    {
        IType Base { get; }
        IArrayDimension[] Dimensions { get; }
    }

    public interface IArrayDimension
    {
        int LowerBorderInt(out bool bOk, IScope scope);
        int UpperBorderInt(out bool bOk, IScope scope);
    }

    public interface IUserdefType : ICompiledType
    {
        int SignatureId { get; }
    }

    public interface IUserdefType2 : IUserdefType
    {
        IExpression NameExpression { get; }
    }

    public interface IEnumType2 : ICompiledType
    {
        string Name { get; }
        int SignatureId { get; }
    }

    public interface ILiteralValue
    {
        KindOfLiteral KindOf { get; }
        long SignedLong { get; }
        ulong UnsignedLong { get; }
    }

    public interface ICompileContext
    {
        IScope CreateGlobalIScope();
        ISignature[] AllSignatures { get; }
        ISignature GetSignatureById(int id);
    }

    public interface ICompileContext10 : ICompileContext
    {
        int PointerSize { get; }
    }

    public interface ILanguageModelProvider { }
    public interface IPreCompileContext { }

    public class CompileEventArgs : EventArgs
    {
        public CompileEventArgs(Guid applicationGuid) { ApplicationGuid = applicationGuid; }
        public Guid ApplicationGuid { get; }
    }

    public interface ILanguageModelManager15
    {
        event EventHandler<CompileEventArgs> BeforeCompile;
        event EventHandler<CompileEventArgs> CodeChanged;
        ICompileContext GetCompileContext(Guid applicationGuid);
        void RemoveLanguageModelOfObject(int projectHandle, Guid objectGuid);
        void PutLanguageModel(ILanguageModelProvider provider, bool bRemove);
        void GetDownloadIds(Guid applicationGuid, out Guid codeId, out Guid dataId);
        bool IsHiddenSignature(ISignature signature, GUIHidingFlags flags);
    }

    public interface ICompilerVersionManager6
    {
        bool CompilerVersionGreaterEq(int major, int minor, int build, int revision);
    }

    public interface IAddressInfo { }

    public interface IAbsoluteAddressInfo : IAddressInfo
    {
        int Area { get; }
        int Offset { get; }
        byte BitOffset { get; }
        int Size { get; }
    }

    public interface ICompoAddressInfo : IAddressInfo
    {
        int Offset { get; }
        int BitOffset { get; }
        int Size { get; }
        IAddressInfo Base { get; }
    }

    public interface IBitAddressInfo2 : IAddressInfo
    {
        IAddressInfo Base { get; }
        int BitOffset { get; }
        int AccessedElementSize { get; }
    }

    public interface IPropertyAddressInfo : IAddressInfo
    {
        int AreaProperty { get; }
        int OffsetGet { get; }
        int OffsetSet { get; }
        int AreaInstance { get; }
        int OffsetInstance { get; }
        int Size { get; }
    }

    public interface ISecondLevelPlaceholderResolution2
    {
        string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace, out string stResolutionInfo);
        string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace);
    }

    // Plain data of a compiled application, filled by the host program.

    [Serializable]
    public class CompiledDataLocation : IDataLocation
    {
        public CompiledDataLocation() { }
        public CompiledDataLocation(int area, int offset, byte bitNr = 0) { Area = area; Offset = offset; BitNr = bitNr; }
        public int Area { get; set; }
        public int Offset { get; set; }
        public byte BitNr { get; set; }
    }

    [Serializable]
    public class LiteralValue : ILiteralValue, IInitializer
    {
        public LiteralValue() { }
        public LiteralValue(long value) { KindOf = KindOfLiteral.SignedLong; SignedLong = value; UnsignedLong = unchecked((ulong)value); }
        public LiteralValue(ulong value) { KindOf = KindOfLiteral.UnsignedLong; UnsignedLong = value; SignedLong = unchecked((long)value); }
        public KindOfLiteral KindOf { get; set; }
        public long SignedLong { get; set; }
        public ulong UnsignedLong { get; set; }
        public ILiteralValue Literal(IScope scope) => this;
    }

    [Serializable]
    public class CompiledType : ICompiledType
    {
        public CompiledType() { }
        public CompiledType(TypeClass typeClass, string name, int size) { Class = typeClass; Name = name; ByteSize = size; }
        public TypeClass Class { get; set; }
        public string Name { get; set; }
        public int ByteSize { get; set; }
        public ICompiledType BaseType { get; set; }
        public virtual int Size(IScope scope) => ByteSize;
        public override string ToString() => Name;
        public static CompiledType Pointer(ICompiledType target, int pointerSize) => new CompiledType(TypeClass.Pointer, "POINTER TO " + target, pointerSize) { BaseType = target };
    }

    [Serializable]
    public class CompiledArrayDimension : IArrayDimension
    {
        public CompiledArrayDimension() { }
        public CompiledArrayDimension(int lower, int upper) { Lower = lower; Upper = upper; }
        public int Lower { get; set; }
        public int Upper { get; set; }
        public int LowerBorderInt(out bool bOk, IScope scope) { bOk = true; return Lower; }
        public int UpperBorderInt(out bool bOk, IScope scope) { bOk = true; return Upper; }
    }

    [Serializable]
    public class CompiledArrayType : CompiledType, IArrayType
    {
        public CompiledArrayType() { Class = TypeClass.Array; }
        public CompiledArrayType(IType baseType, params CompiledArrayDimension[] dimensions) : this()
        {
            Base = baseType;
            Dimensions = dimensions;
            Name = "ARRAY [" + string.Join(", ", dimensions.Select(d => d.Lower + ".." + d.Upper)) + "] OF " + baseType;
        }
        public IType Base { get; set; }
        public IArrayDimension[] Dimensions { get; set; } = new IArrayDimension[0];
        public override int Size(IScope scope)
        {
            if (ByteSize > 0 || !(Base is ICompiledType ct))
                return ByteSize;
            int n = ct.Size(scope);
            foreach (IArrayDimension d in Dimensions)
                n *= d.UpperBorderInt(out bool _, scope) - d.LowerBorderInt(out bool _, scope) + 1;
            return n;
        }
    }

    [Serializable]
    public class CompiledUserdefType : CompiledType, IUserdefType2
    {
        public CompiledUserdefType() { Class = TypeClass.Userdef; }
        public CompiledUserdefType(string name, int signatureId) : this() { Name = name; SignatureId = signatureId; }
        public int SignatureId { get; set; } = -1;
        public IExpression NameExpression => new IecExpression(ExpressionKind.Variable, Name);
        public override int Size(IScope scope) => ByteSize > 0 || scope == null ? ByteSize : scope[SignatureId]?.Size ?? 0;
    }

    [Serializable]
    public class CompiledEnumType : CompiledType, IEnumType2
    {
        public CompiledEnumType() { Class = TypeClass.Enum; }
        public CompiledEnumType(string name, int signatureId, ICompiledType baseType) : this() { Name = name; SignatureId = signatureId; BaseType = baseType; }
        public int SignatureId { get; set; } = -1;
        public override int Size(IScope scope) => ByteSize > 0 || BaseType == null ? ByteSize : BaseType.Size(scope);
    }

    [Serializable]
    public class CompiledVariable : IVariable
    {
        public CompiledVariable() { }
        public CompiledVariable(string name, IType type, IDataLocation location = null) { OrgName = name; Type = type; DataLocation = location; }
        string _name;
        public string OrgName { get; set; }
        public string Name { get => _name ?? OrgName; set => _name = value; }
        public IType Type { get; set; }
        public IDataLocation DataLocation { get; set; }
        public VarFlag Flags { get; set; }
        public IInitializer Initial { get; set; }
        public List<KeyValuePair<string, string>> Attributes { get; } = new List<KeyValuePair<string, string>>();
        public CompiledVariable SetAttribute(string name, string value = "") { Attributes.Add(new KeyValuePair<string, string>(name, value)); return this; }
        public bool HasAttribute(string attribute) => Attributes.Any(a => string.Equals(a.Key, attribute, StringComparison.OrdinalIgnoreCase));
        public string GetAttributeValue(string attribute) => Attributes.FirstOrDefault(a => string.Equals(a.Key, attribute, StringComparison.OrdinalIgnoreCase)).Value;
        public bool HasFlag(VarFlag flag) => flag != 0 && (Flags & flag) == flag;
        public ICompiledType CompiledType => Type as ICompiledType;
        public override string ToString() => OrgName + " : " + Type;
    }

    [Serializable]
    public class CompiledSignature : ISignature
    {
        public CompiledSignature() { }
        public CompiledSignature(string name, Operator pouType, int size = 0) { OrgName = name; POUType = pouType; Size = size; }
        string _name;
        public int Id { get; set; } = -1;
        public string OrgName { get; set; }
        public string Name { get => _name ?? OrgName; set => _name = value; }
        public string LibraryPath { get; set; }
        public int BaseSignatureId { get; set; } = -1;
        public Operator POUType { get; set; }
        public int Size { get; set; }
        public SignatureFlag Flags { get; set; }
        public GUIHidingFlags HidingFlags { get; set; }
        public IDataLocation FPDataLocation { get; set; }
        public List<IVariable> Variables { get; } = new List<IVariable>();
        public List<ISignature> SubSignatureList { get; } = new List<ISignature>();
        public List<string> Attributes { get; } = new List<string>();
        public IVariable[] All => Variables.ToArray();
        public ISignature[] SubSignatures => SubSignatureList.ToArray();
        public CompiledSignature Add(IVariable variable) { Variables.Add(variable); return this; }
        public bool HasAttribute(string attribute) => Attributes.Any(a => string.Equals(a, attribute, StringComparison.OrdinalIgnoreCase));
        public bool GetFlag(SignatureFlag flag) => flag != 0 && (Flags & flag) == flag;
        public override string ToString() => OrgName;
    }

    [Serializable]
    public class CompileScope : IScope
    {
        readonly ICompileContext _context;
        public CompileScope(ICompileContext context) { _context = context; }
        public ISignature this[int signatureId] => _context.GetSignatureById(signatureId);
    }

    [Serializable]
    public class CompileContext : ICompileContext10
    {
        public Guid ApplicationGuid { get; set; }
        public Guid CodeId { get; set; } = Guid.NewGuid();
        public Guid DataId { get; set; } = Guid.NewGuid();
        public int PointerSize { get; set; }
        public List<CompiledSignature> Signatures { get; } = new List<CompiledSignature>();
        public ISignature[] AllSignatures => Signatures.ToArray();
        public IScope CreateGlobalIScope() => new CompileScope(this);
        public ISignature GetSignatureById(int id) => id < 0 ? null : Signatures.FirstOrDefault(s => s.Id == id);
        public CompiledSignature Add(CompiledSignature signature)
        {
            if (signature.Id < 0)
                signature.Id = Signatures.Count == 0 ? 0 : Signatures.Max(s => s.Id) + 1;
            Signatures.Add(signature);
            return signature;
        }
    }

    // Keeps the compile contexts per application; the host program compiles or changes applications through it.
    public class LanguageModelManager : ILanguageModelManager15
    {
        readonly Dictionary<Guid, ICompileContext> _contexts = new Dictionary<Guid, ICompileContext>();
        public event EventHandler<CompileEventArgs> BeforeCompile;
        public event EventHandler<CompileEventArgs> CodeChanged;
        public List<Tuple<int, Guid>> RemovedLanguageModels { get; } = new List<Tuple<int, Guid>>();
        public List<Tuple<ILanguageModelProvider, bool>> PutLanguageModels { get; } = new List<Tuple<ILanguageModelProvider, bool>>();

        public void SetCompileContext(Guid applicationGuid, ICompileContext context)
        {
            if (context == null) _contexts.Remove(applicationGuid); else _contexts[applicationGuid] = context;
        }

        // Stores the new context, raises BeforeCompile and, for a project with a file, writes the compile info file next to it.
        public void Compile(int projectHandle, Guid applicationGuid, ICompileContext context)
        {
            SetCompileContext(applicationGuid, context);
            BeforeCompile?.Invoke(this, new CompileEventArgs(applicationGuid));
            string compileInfoPath = CompileInfoPath(projectHandle, applicationGuid);
            if (compileInfoPath != null)
                LanguageModelUtilities.LMPouSetPersistenceService.SaveToFile(context, compileInfoPath);
        }

        public void ChangeCode(Guid applicationGuid) => CodeChanged?.Invoke(this, new CompileEventArgs(applicationGuid));

        public ICompileContext GetCompileContext(Guid applicationGuid) => _contexts.TryGetValue(applicationGuid, out var c) ? c : null;
        public void RemoveLanguageModelOfObject(int projectHandle, Guid objectGuid) => RemovedLanguageModels.Add(Tuple.Create(projectHandle, objectGuid));
        public void PutLanguageModel(ILanguageModelProvider provider, bool bRemove) => PutLanguageModels.Add(Tuple.Create(provider, bRemove));

        public void GetDownloadIds(Guid applicationGuid, out Guid codeId, out Guid dataId)
        {
            ICompileContext c = GetCompileContext(applicationGuid);
            codeId = c?.GetType().GetProperty("CodeId")?.GetValue(c) is Guid g1 ? g1 : Guid.Empty;
            dataId = c?.GetType().GetProperty("DataId")?.GetValue(c) is Guid g2 ? g2 : Guid.Empty;
        }

        public bool IsHiddenSignature(ISignature signature, GUIHidingFlags flags) => signature is CompiledSignature s && (s.HidingFlags & flags) != 0;

        // The file name the plug-in computes: "<dir>\<project>.<first>.<last>.<guid>.compileinfo" of the visible device/application path.
        public static string CompileInfoFileName(Guid applicationGuid, string applicationPath, string projectPath)
        {
            string[] parts = applicationPath.Split('.');
            return Path.GetDirectoryName(projectPath) + @"\" + Path.GetFileNameWithoutExtension(projectPath) + "." + parts.First() + "." + parts.Last() + "." + applicationGuid + ".compileinfo";
        }

        static string CompileInfoPath(int projectHandle, Guid applicationGuid)
        {
            string projectPath = (Registry.Singleton.Shared<IEngine9>()?.Projects.Find(projectHandle) as Project)?.Path;
            IObjectManager om = Registry.Singleton.Shared<IObjectManager>();
            if (string.IsNullOrEmpty(projectPath) || om == null || !om.ExistsObject(projectHandle, applicationGuid))
                return null;
            var names = new List<string>();
            for (IMetaObjectStub mos = om.GetMetaObjectStub(projectHandle, applicationGuid); mos != null;
                mos = mos.ParentObjectGuid == Guid.Empty ? null : om.GetMetaObjectStub(projectHandle, mos.ParentObjectGuid))
            {
                bool relevant = typeof(DeviceObject.IDeviceObject).IsAssignableFrom(mos.ObjectType) || typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(mos.ObjectType);
                if (names.Count == 0 || relevant && !typeof(IHiddenObject).IsAssignableFrom(mos.ObjectType)
                    && !Registry.Singleton.SharedAll(typeof(IHiddenObjectAdorner)).Cast<IHiddenObjectAdorner>().Any(a => a.ShouldBeHidden(mos)))
                    names.Insert(0, mos.Name);
            }
            return CompileInfoFileName(applicationGuid, string.Join(".", names), projectPath);
        }
    }

    public class CompilerVersionManager : ICompilerVersionManager6
    {
        public Version CompilerVersion { get; set; }
        public bool CompilerVersionGreaterEq(int major, int minor, int build, int revision) => CompilerVersion >= new Version(major, minor, build, revision);
    }
}

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
    using PELTELOR.ElreVia.Core.LanguageModel;

    public interface ILMPouSetPersistenceService
    {
        object LoadFromFile(string path);
    }

    public interface ILMServiceProvider2
    {
        ILMPouSetPersistenceService LMPouSetPersistenceService { get; }
    }

    // Writes and reads compile contexts made of the stand-in's serializable data classes.
    public class LMPouSetPersistenceService : ILMPouSetPersistenceService
    {
        public static void SaveToFile(ICompileContext context, string path)
        {
            using (var s = File.Create(path))
                new BinaryFormatter().Serialize(s, context);
        }

        public object LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            using (var s = File.OpenRead(path))
                return new BinaryFormatter().Deserialize(s);
        }
    }

    public class LMServiceProvider : ILMServiceProvider2
    {
        public ILMPouSetPersistenceService LMPouSetPersistenceService { get; } = new LMPouSetPersistenceService();
    }
}
