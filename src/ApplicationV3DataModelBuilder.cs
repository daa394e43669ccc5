/*
 * Builds a browsable data model of structures, arrays, enums and scalar types from the compile
 * context of an application, and records an address info for each exposed member in the provider
 * settings. Initialize stores the parameters. The first read of ToplevelVariables or DataTypes
 * then runs Fill, which finds the compile context, checks or stores the code and data ids, and
 * walks the global variable list and task signatures. Type creation recurses through
 * DeriveDatatypesFromSignature and the GetOrCreate helpers, which share the type list, the path
 * stack and the error flags. The static helpers locate an application by its dotted path and load
 * a compile context from a file.
 */
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourcesObject;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using IVariable = PELTELOR.ElreVia.Core.LanguageModel.IVariable;
using IArrayType = PELTELOR.ElreVia.Core.LanguageModel.IArrayType;
using IArrayDimension = PELTELOR.ElreVia.Core.LanguageModel.IArrayDimension;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    /// <summary>
    /// Implements both the variable/type listing and the data model information interfaces over one
    /// lazily filled type list. Instances are reused: Initialize resets the fill state and error
    /// flags between runs.
    /// </summary>
    internal class ApplicationV3DataModelBuilder : IDataModelInformation, IVariablesAndDataTypes
    {
        /// <summary>
        /// Header values compared against the first two 32-bit words of a stream in
        /// CreateArchiveReader to choose between the two archive reader kinds.
        /// </summary>
        private static readonly UInt32 MAGIC_1 = 2234522913;
        private static readonly UInt32 MAGIC_2 = 124779626;

        /// <summary>
        /// Used as a case-insensitive set; the values are null. Signatures named here also
        /// contribute members marked with the attribute symbol set to read, through
        /// DetermineImplicitlyAddedVariablesFromSignature.
        /// </summary>
        private static Dictionary<string, object> s_htSignaturesWithVariablesToAddImplicitly = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private Settings _settings;
        private int _projectHandle;
        private Guid _objectGuidContext;
        private Guid _appGuidContext;
        private ICompileContext _comcon;
        /// <summary>
        /// Dotted path of the member being processed. The bottom entry is the outermost signature
        /// name, and each member pushes parent plus "." plus its name, so a nested member yields
        /// something like "GVL.a.b". FillScalarArrayAddressInfos uses the top entry as its address
        /// key.
        /// </summary>
        private Stack _pathStack = new Stack();
        /// <summary>
        /// Bit flags combined with |= during Fill, so several failures can be reported together;
        /// Initialize resets them to No_Error.
        /// </summary>
        private ApplicationV3DataModelBuilderError _error;
        /// <summary>
        /// Types are deduplicated by case-insensitive name through FindTypeByName, so each name
        /// should appear once in this list.
        /// </summary>
        protected List<IDataType> _dataTypes = new List<IDataType>();
        protected List<PELTELOR.ElreVia.DataSourcesObject.Provider.IVariable> _toplevels = new List<PELTELOR.ElreVia.DataSourcesObject.Provider.IVariable>();
        private ProviderValidationType _providerValidationType;
        private bool _bContainsEnumType;
        /// <summary>
        /// Set after the first Fill attempt, even when Fill returned early, so a failed build is
        /// not retried until Initialize is called again.
        /// </summary>
        private bool _filled;

        private IAdditionalBrowseInfoSet _additionalBrowseInfo;

        static ApplicationV3DataModelBuilder()
        { 
            s_htSignaturesWithVariablesToAddImplicitly.Add("AlarmGlobals", null);
        }

        internal ApplicationV3DataModelBuilder()
        {
        }

        internal IAdditionalBrowseInfoSet AddtionalBrowseInfo { get { return _additionalBrowseInfo; } }
        internal ApplicationV3DataModelBuilderError Error { get { return _error; } }

        #region IVariablesAndDataTypes Members

        public IEnumerable<PELTELOR.ElreVia.DataSourcesObject.Provider.IVariable> ToplevelVariables
        {
            get 
            {
                // Building is deferred to the first read, so Initialize has to be called before
                // either property is read.
                AssureFilled();
                return _toplevels; 
            }
        }

        /// <summary>
        /// Runs Fill at most once per Initialize call; later reads return the lists as they are.
        /// </summary>
        private void AssureFilled()
        {
            if (!_filled)
                Fill();
            _filled = true;
        }

        public IEnumerable<IDataType> DataTypes
        {
            get 
            {
                AssureFilled();
                return _dataTypes; 
            }
        }

        #endregion

        /// <summary>
        /// Only stores parameters and resets the state; no project or compile context is touched
        /// until a property is read. _appGuidContext is not reset here, because
        /// DeriveCompileContext sets it to Guid.Empty at its start.
        /// </summary>
        internal void Initialize(Settings settings, int projectHandle, Guid objectGuidContext, ProviderValidationType validationTpye, bool bContainsEnumType)
        {
            _settings = settings;
            _projectHandle = projectHandle;
            _objectGuidContext = objectGuidContext;
            _filled = false;
            _error = ApplicationV3DataModelBuilderError.No_Error;
            _providerValidationType = validationTpye;
            _bContainsEnumType = bContainsEnumType;
        }

        #region IDataModelInformation Members

        /// <summary>
        /// No messages are ever produced; build problems are reported only through the Error flags.
        /// </summary>
        public IEnumerable<IDataModelMessage> Messages
        {
            get
            {
                return new IDataModelMessage[0];
            }
        }

        public DataModelInformationFlags Flags
        {
            get
            {
                return DataModelInformationFlags.LowLevelVars;
            }
        }

        /// <summary>
        /// Copies the address infos collected in this builder's settings during Fill into the
        /// settings of the given data source object.
        /// </summary>
        public void FillObject(IDataSourceObject dso)
        {
            Settings settings = dso.ProviderSettings as Settings;
            _settings.FillAddressInfos(settings);
        }

        #endregion

        /// <summary>
        /// Resolves the compile context and checks the download ids. Outside NormalInit the method
        /// ends inside the try/catch, so validation passes only set error flags and leave both
        /// lists as they were. A normal init continues to gather browse info and builds top-level
        /// structures from the signatures.
        /// </summary>
        protected void Fill()
        {
            // Only a normal init rebuilds from scratch; validation passes keep the earlier lists.
            if (_providerValidationType == ProviderValidationType.NormalInit)
            {
                _toplevels.Clear();
                _dataTypes.Clear();
            }

            int iProjectHandle;
            // Also sets _appGuidContext and the project handle that is later passed to the
            // additional browse info provider, which is -1 when no other project was opened.
            _comcon = DeriveCompileContext(_settings, _projectHandle, _objectGuidContext, ref _appGuidContext, out iProjectHandle, _providerValidationType);
            if (_comcon == null)
            {
                _error |= ApplicationV3DataModelBuilderError.NoCompileContext;
                return;
            }

            // Address infos are rebuilt together with the types, so the stale entries are dropped
            // first.
            if (_providerValidationType == ProviderValidationType.NormalInit)
                _settings.ClearAddressInfos();

            try
            {
                // CodeId and DataId are read by reflection, so a context type lacking them throws
                // and lands in the catch, which ends a validation pass as above and resets the
                // stored download ids on a normal init.
                Guid guidCode = (Guid)_comcon.GetType().GetProperty("CodeId").GetGetMethod().Invoke(_comcon, null);
                Guid guidData = (Guid)_comcon.GetType().GetProperty("DataId").GetGetMethod().Invoke(_comcon, null);

                DownloadIds downloadIds = _settings.DownloadIds;
                // A mismatch counts as an error only in SecondUpdateBeforeSynchronization. Other
                // validation types return a few lines later whether or not the ids match.
                if (downloadIds.CodeGuid != guidCode || downloadIds.DataGuid != guidData)
                { 
                    if (_providerValidationType == ProviderValidationType.SecondUpdateBeforeSynchronization)
                    {
                        _error |= ApplicationV3DataModelBuilderError.WrongCodeOrDataGuid;
                        return;
                    }
                }

                if (_providerValidationType != ProviderValidationType.NormalInit)
                    return;

                // Reached only on NormalInit, so the current ids become the stored reference for
                // later validation passes.
                _settings.DownloadIds.Set(guidCode, guidData);

                ICompileContext10 comcon10 = _comcon as ICompileContext10;
                // The pointer size is updated only when the context implements ICompileContext10;
                // otherwise the earlier setting value is kept.
                if (comcon10 != null)
                    _settings.PointerSize = comcon10.PointerSize;
            }
            catch (Exception)
            {
                if (_providerValidationType != ProviderValidationType.NormalInit)
                    return;
                _settings.DownloadIds.Reset();
            }
            
            // When no provider can be created, an empty browse info set is used, so the alarm loop
            // below and later readers of AddtionalBrowseInfo always get a set.
            var additionalBrowseInfoProvider = APEnvironment.TryCreateELREVIABasedAdditionalBrowseInfoProvider();
            if (additionalBrowseInfoProvider != null)
            {
                additionalBrowseInfoProvider.Initialize(iProjectHandle, _appGuidContext);
                _additionalBrowseInfo = additionalBrowseInfoProvider.DeriveAdditionalBrowseInfo();
            }
            else
            {
                _additionalBrowseInfo = APEnvironment.CreateAdditionalBrowseInfoSet();
            }

            foreach (var alarmConfigInfo in _additionalBrowseInfo.AlarmConfigInfos)
            {
                // Only alarm configs that implement IAlarmConfigInfo2 receive the transition info;
                // the others are left unchanged.
                var alarmConfigInfo2 = alarmConfigInfo as IAlarmConfigInfo2;
                if (alarmConfigInfo2 != null)
                {
                    alarmConfigInfo2.StateTransitionInfo = new AppV3TrasnsitionInfo();
                }
            }

            IScope scope = _comcon.CreateGlobalIScope();
            // Only global variable lists and tasks are considered. Hidden signatures, names
            // containing "__", and signatures with the hide or conditionalshow attribute are
            // skipped.
            foreach (ISignature sign in _comcon.AllSignatures)
            {
                if (sign.POUType == Operator.GlobalVariableList || sign.POUType == Operator.Task)
                {
                    if (!APEnvironment.LanguageModelMgr.IsHiddenSignature(sign, unchecked((GUIHidingFlags)0xFFFF000000070001UL))
                        && sign.OrgName.IndexOf("__") < 0 
                        && !sign.HasAttribute("hide")
                        && !sign.HasAttribute("conditionalshow"))
                    {
                        IDataType dt = null;

                        //1ST try to create top level implicitly added variables
                        if (s_htSignaturesWithVariablesToAddImplicitly.ContainsKey(sign.OrgName))
                        {
                            dt = DetermineImplicitlyAddedVariablesFromSignature(sign, scope);

                            if (dt != null)
                                _toplevels.Add(new Variable(dt.Name, dt));
                        }

                        // Signatures with a library path contribute only their implicitly added
                        // members, never a full structure.
                        if (string.IsNullOrEmpty(sign.LibraryPath))
                        {
                            dt = DeriveDatatypesFromSignature(sign, scope, false);

                            if (dt != null)
                                _toplevels.Add(new Variable(dt.Name, dt));
                        }
                    }
                }
            }
        }

        private IAddressInfo CreateAddressInfo(ISignature sign, IVariable var, IScope scope)
        {
            return Utilities.GetAddressInfoFromVariableOrSignature(sign, var, scope);
        }

        /// <summary>
        /// Converts a component address into offset, bit and size. A plain component address uses
        /// bit 255. A bit address over a component base uses the base offset, its own bit offset
        /// and the accessed element size. For example, base offset 16 with bit offset 3 gives (16,
        /// 3, element size). Any other address kind yields false with a null result.
        /// </summary>
        private bool IsRelativeAddrInfo(IAddressInfo addrInfo, out RelativeAddressInfo result)
        {
            ICompoAddressInfo compoAddr = addrInfo as ICompoAddressInfo;
            IBitAddressInfo2 bitAddr = addrInfo as IBitAddressInfo2;
            if (compoAddr != null)
                result = new RelativeAddressInfo(compoAddr.Offset, 255, compoAddr.Size);
            else if (bitAddr != null && (compoAddr = bitAddr.Base as ICompoAddressInfo) != null)
                result = new RelativeAddressInfo(compoAddr.Offset, (byte)bitAddr.BitOffset, bitAddr.AccessedElementSize);
            else result = null;
            return result != null;
        }

        /// <summary>
        /// Builds a Structure for a signature and registers it in _dataTypes. Members are resolved
        /// through the GetOrCreate helpers, which recurse back here for user-defined types. When
        /// bDerivedType is true, members without an address info are still kept; this is used for
        /// base signatures and for types reached through them. The method returns null when nothing
        /// is worth exposing.
        /// </summary>
        private IDataType DeriveDatatypesFromSignature(ISignature sign, IScope scope, bool bDerivedType)
        {
            // Stays true only when every variable is a BaseVar of a base type class. A signature
            // with no variables also keeps it true, and both cases return null below.
            bool bBasetypesOnly = true;
            foreach (IVariable var in sign.AllVarsInclBase(scope))
            {
                if(var.HasFlag(VarFlag.BaseVar))
                {
                    if (!Utilities.IsBaseType(var.CompiledType.Class))
                        bBasetypesOnly = false;
                }
                else
                    bBasetypesOnly = false;
            }

            if (bBasetypesOnly ||
                sign.Name.Contains("IMPLICIT_FUNCTION_POINTERS") ||
                sign.Name.Equals("EXCEPTIONFLAGS"))
                return null;

            // IOCONFIG signatures are dropped unless they are one of the three globals prefixes.
            // For example, "IOCONFIG_TASK_MAP" is skipped, while "IOCONFIG_GLOBALS_MAPPING" is
            // kept.
            if (sign.Name.StartsWith("IOCONFIG") && 
                !sign.Name.StartsWith("IOCONFIG_GLOBALS_MAPPING") && 
                !sign.Name.StartsWith("IOCONFIG_GLOBALS") && 
                !sign.Name.StartsWith("IOCONFIGREMOTE_GLOBALS"))
                return null;

            // Only the outermost call pushes the root name. Nested calls build on the path that is
            // already present, and bRemovePath makes sure only the pushing call pops it.
            bool bRemovePath = false;
            if (_pathStack.Count <= 0)
            {
                bRemovePath = true;
                _pathStack.Push(sign.OrgName);
            }

            ISignature signBaseSig = null;
            IDataType dtBase = null;
            if (sign.BaseSignatureId != -1)
            {
                signBaseSig = scope[sign.BaseSignatureId];
                // The base signature is built with bDerivedType set to true, so its members
                // survive even without addresses, and it becomes the base type of this structure.
                dtBase = DeriveDatatypesFromSignature(signBaseSig, scope, true);
            }
            Structure stResult = new Structure(sign.OrgName, signBaseSig != null ? signBaseSig.OrgName : string.Empty, dtBase, sign.Size);

            foreach (IVariable var in sign.AllVarsInclBase(scope))
            {
                // Skips compiler-internal names containing "__", hidden variables, base variables,
                // methods and properties.
                if (!var.OrgName.Contains("__") && !var.HasFlag(VarFlag.HiddenVariable) && !var.HasFlag(VarFlag.BaseVar) && var.Type.Class != TypeClass.Method && var.Type.Class != TypeClass.Property)
                {
                    // Peek requires a non-empty stack; the root push above guarantees one entry.
                    _pathStack.Push(_pathStack.Peek().ToString() + "." + var.OrgName);
                    IDataType dataType = null;
                    if (var.Type.Class == TypeClass.Userdef)
                    {
                        IUserdefType userdefType = (IUserdefType)var.Type;
                        if (-1 != userdefType.SignatureId)
                        {
                            ISignature signature = _comcon.GetSignatureById(userdefType.SignatureId);
                            if (signature != null && signature.GetFlag(SignatureFlag.Interface))
                            {
                                // Interface-typed members are not exposed. The pop keeps the stack
                                // balanced before continue.
                                _pathStack.Pop();
                                continue;
                            }                        
                        }
                        dataType = GetOrCreateUserdefType((IUserdefType2)var.Type, sign, var, scope, bDerivedType);
                    }
                    else if (var.Type.Class == TypeClass.Array)
                    {
                        IArrayType arType = var.Type as IArrayType;
                        // Arrays with no element type, or with method or property elements, are
                        // skipped the same way, with a balancing pop.
                        if (arType.Base == null || arType.Base.Class == TypeClass.Method || arType.Base.Class == TypeClass.Property)
                        {
                            _pathStack.Pop();
                            continue;
                        }
                        dataType = GetOrCreateArrayType(arType, sign, var, scope, bDerivedType);
                    }
                    else if (var.Type.Class == TypeClass.Enum)
                    {
                        IEnumType2 enumType = var.Type as IEnumType2;
                        dataType = GetOrCreateEnumType(enumType, scope);
                    }
                    else if (var.Type.Class == TypeClass.Pointer)
                    {
                        // Pointer members are described by the type they point to, not as a
                        // pointer type.
                        ICompiledType ct = var.Type as ICompiledType;
                        dataType = GetOrCreateScalarType(ct.BaseType, scope);
                    }
                    else
                    {
                        ICompiledType ct = var.Type as ICompiledType;
                        dataType = GetOrCreateScalarType(ct, scope);
                    }

                    IAddressInfo addrInfo = null;
                    // The key is always the signature name plus the member name, for example
                    // "GVL.x", regardless of how deep the path stack is.
                    string stKey = sign.OrgName + "." + var.OrgName;
                    if (dataType != null)
                    {
                        try
                        {
                          // A failing address lookup is not fatal: the flag is recorded and the
                          // member is then dropped, unless bDerivedType keeps it.
                          addrInfo = CreateAddressInfo(sign, var, scope);
                        }
                        catch(Exception)
                        {
                          _error |= ApplicationV3DataModelBuilderError.NoAddressInfoError;
                        }
                    }

                    // Popped before the member is added, so the stack is back at the parent path
                    // whatever the outcome.
                    _pathStack.Pop();

                    // Normal members need an address to appear. In derived mode a member without
                    // an address is still added, but no address info is stored for it.
                    if (addrInfo != null || bDerivedType)
                    {
                        if (dataType != null)
                        {
                            stResult.Add(new Variable(var.OrgName, dataType));
                        }
                        if (addrInfo != null)
                        {
                            _settings.AddAddressInfo(stKey, addrInfo);
                        }
                    }
                }
            }

            if(bRemovePath)
                _pathStack.Pop();

            // An empty structure is discarded unless it has a base signature. The new instance is
            // returned even when a type of the same name is already registered; in that case the
            // existing list entry is kept as it is.
            if (stResult.MemberCount > 0 || sign.BaseSignatureId != -1)
            {
                if (FindTypeByName(sign.OrgName) == null)
                {
                    _dataTypes.Add(stResult);
                }
            }
            else
            {
                stResult = null;
            }

            return stResult;
        }

        /// <summary>
        /// Builds a structure from only the members whose symbol attribute is read
        /// (case-insensitive). Each member is treated as a scalar of its compiled type and is kept
        /// only when an address info could be created. Registration and return follow the same
        /// rules as DeriveDatatypesFromSignature.
        /// </summary>
        private IDataType DetermineImplicitlyAddedVariablesFromSignature(ISignature sign, IScope scope)
        {
            bool bRemovePath = false;
            if (_pathStack.Count <= 0)
            {
                bRemovePath = true;
                _pathStack.Push(sign.OrgName);
            }

            ISignature signBaseSig = null;
            IDataType dtBase = null;
            if (sign.BaseSignatureId != -1)
            {
                signBaseSig = scope[sign.BaseSignatureId];
                dtBase = DeriveDatatypesFromSignature(signBaseSig, scope, true);
            }
            Structure stResult = new Structure(sign.OrgName, signBaseSig != null ? signBaseSig.OrgName : string.Empty, dtBase, sign.Size);

            foreach (IVariable var in sign.AllVarsInclBase(scope))
            {
                if (var.HasAttribute("symbol") && "read".Equals(var.GetAttributeValue("symbol"), StringComparison.OrdinalIgnoreCase))
                {
                    _pathStack.Push(_pathStack.Peek().ToString() + "." + var.OrgName);

                    ICompiledType ct = var.Type as ICompiledType;
                    IDataType dataType = GetOrCreateScalarType(ct, scope);

                    string stKey = sign.OrgName + "." + var.OrgName;

                    IAddressInfo addrInfo = null;
                    try
                    {
                        addrInfo = CreateAddressInfo(sign, var, scope);
                    }
                    catch (Exception)
                    {
                        _error |= ApplicationV3DataModelBuilderError.NoAddressInfoError;
                    }

                    // The guarded pop removes this member's path entry and leaves the root entry
                    // for the final pop below.
                    if (_pathStack.Count > 0)
                        _pathStack.Pop();

                    if (addrInfo != null)
                    {
                        if (dataType != null)
                        {
                            // Unlike the members of derived structures, these are created with the
                            // extra true argument.
                            stResult.Add(new Variable(var.OrgName, dataType, true));
                        }
                        _settings.AddAddressInfo(stKey, addrInfo);
                    }
                }
            }
            if (bRemovePath)
                _pathStack.Pop();

            if (stResult.MemberCount > 0 || sign.BaseSignatureId != -1)
            {
                if (FindTypeByName(sign.OrgName) == null)
                {
                    _dataTypes.Add(stResult);
                }
                return stResult;
            }
            return null;
        }

        /// <summary>
        /// Normalizes string type names to include their character count, taken from the byte size,
        /// which includes the terminator. STRING of size 81 becomes "STRING(80)". WSTRING of size
        /// 162 becomes 162/2-1, which is "WSTRING(80)". Other names are only upper-cased.
        /// </summary>
        private IDataType GetOrCreateScalarType(ICompiledType compiledType, IScope scope)
        {
            string typeName = compiledType.ToString().ToUpperInvariant();

            int size = compiledType.Size(scope);
            if (typeName.StartsWith("STRING"))
            {
                typeName = "STRING(" + (size - 1).ToString() + ")";
            }
            else if (typeName.StartsWith("WSTRING"))
            {
                typeName = "WSTRING(" + (size / 2 - 1).ToString() + ")";
            }
            return GetOrCreateScalarType(typeName, size);
        }

        /// <summary>
        /// Lookup is case-insensitive, so iSize is used only when the name is first created. A
        /// later request for the same name with another size returns the existing type.
        /// </summary>
        private IDataType GetOrCreateScalarType(string name, int iSize)
        {
            IDataType type = FindTypeByName(name);
            if (type == null)
            {
                type = new ScalarType(name, iSize);
                _dataTypes.Add(type);
            }
            return type;
        }

        /// <summary>
        /// A full EnumType is created only when the enum has a signature and the builder was
        /// initialized with bContainsEnumType. Otherwise the enum is exposed as its base scalar
        /// type. The new type is registered under the signature name, or under type.Name when that
        /// name is empty.
        /// </summary>
        private IDataType GetOrCreateEnumType(IEnumType2 type, IScope scope)
        {
            IDataType dataType = FindTypeByName(type.Name);
            if (dataType != null)
                return dataType;

            if (type.SignatureId != -1 && _bContainsEnumType)
            {
                string stName;
                EnumValue[] values = GetEnumInfos(_comcon.GetSignatureById(type.SignatureId), scope, out stName);
                if (string.IsNullOrEmpty(stName))
                    stName = type.Name;

                // The enum's size and base type name come from its base type, for example the size
                // of INT with the name "INT".
                int iSize = type.BaseType.Size(scope);
                string stTypeName = type.BaseType.ToString().ToUpperInvariant();

                dataType = new EnumType(stName, values.Length, values, stTypeName, iSize);
                _dataTypes.Add(dataType);
                return dataType;
            }
            return GetOrCreateScalarType(type.BaseType, scope);
        }

        /// <summary>
        /// Turns each variable of the enum signature into a value and literal-name pair, in
        /// signature order. A null signature gives an empty array and an empty name.
        /// </summary>
        private EnumValue[] GetEnumInfos(ISignature signature, IScope scope, out string stName)
        {
            stName = string.Empty;
            List<EnumValue> enumValues = new List<EnumValue>();
            if (signature != null)
            {
                stName = signature.OrgName;
                foreach (IVariable var in signature.All)
                {
                    // A member without an initial value passes null and therefore gets the value
                    // 0.
                    enumValues.Add(new EnumValue(GetEnumLiteral(var.Initial?.Literal(scope)), var.OrgName));
                }
            }
            return enumValues.ToArray();
        }
        
        /// <summary>
        /// Only signed and unsigned long literals give a value; null or any other kind gives 0. The
        /// unsigned cast is unchecked, so values above long.MaxValue wrap to negative numbers.
        /// </summary>
        private long GetEnumLiteral(ILiteralValue literalValue)
        {
            if (literalValue != null)
            {
                switch (literalValue.KindOf)
                {
                    case KindOfLiteral.SignedLong:
                        return literalValue.SignedLong;
                    case KindOfLiteral.UnsignedLong:
                        return (long)literalValue.UnsignedLong;
                    default:
                        break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Reuses a type registered under the name expression. Otherwise the type is built from its
        /// signature in the scope, passing bDerivedType on so derived mode reaches nested types.
        /// </summary>
        private IDataType GetOrCreateUserdefType(IUserdefType2 type, ISignature sign, IVariable var, IScope scope, bool bDerivedType)
        {
            string stTypeName = type.NameExpression.ToString();
            IDataType dataType = FindTypeByName(stTypeName);
            if (dataType != null)
            {
                return dataType;
            }
            var signature = scope[type.SignatureId];
            return DeriveDatatypesFromSignature(signature, scope, bDerivedType);
        }

        /// <summary>
        /// Produces the name under which array types are registered. For example, a two-dimensional
        /// INT array gives "ARRAY [0..9, 1..3] OF INT". Nested arrays recurse into the element
        /// name, and string elements get the same character-count naming as GetOrCreateScalarType.
        /// </summary>
        private string GetNameExpression(IScope scope, IType type)
        {
            if (type.Class == TypeClass.Array)
            {
                IArrayType array = (IArrayType)type;
                IType baseType = array.Base;
                IArrayDimension[] dims = array.Dimensions;
                StringBuilder sb = new StringBuilder();
                sb.Append("ARRAY [");
                bool bErrorOccured = false;
                for (int i = 0; i < dims.Length; i++)
                {
                    int iLower = dims[i].LowerBorderInt(out bErrorOccured, scope);
                    int iUpper = dims[i].UpperBorderInt(out bErrorOccured, scope);
                    sb.Append($"{iLower}..{iUpper}");
                    if (i < dims.Length - 1)
                        sb.Append(", ");
                }
                sb.AppendFormat("] OF {0}", GetNameExpression(scope, baseType));
                return sb.ToString();
            }

            if (type.Class == TypeClass.ScalarType || type.Class == TypeClass.StrType)
            {
                ICompiledType ct = type as ICompiledType;
                if (ct != null)
                {
                    string typeName = ct.ToString().ToUpperInvariant();

                    int size = ct.Size(scope);
                    if (typeName.StartsWith("STRING"))
                    {
                        typeName = "STRING(" + (size - 1).ToString() + ")";
                    }
                    else if (typeName.StartsWith("WSTRING"))
                    {
                        typeName = "WSTRING(" + (size / 2 - 1).ToString() + ")";
                    }
                    return typeName;
                }
            }
            // Other type classes fall back to the type's own string form, which is not
            // upper-cased.
            return type.ToString();
        }

        /// <summary>
        /// Steps through every index combination like an odometer and builds symbols such as "[0,
        /// 0]", "[0, 1]" and "[0, 2]". It then stores one address info for the whole array under
        /// the current path.
        /// </summary>
        private void FillScalarArrayAddressInfos(IArrayDimension[] dimensions, ISignature sign, IVariable var, IScope scope)
        {
            List<ArrayDimension> lstDimensionInfos = new List<ArrayDimension>();

            bool bErrorOccured = false;
            foreach (IArrayDimension dimension in dimensions)
            {
                lstDimensionInfos.Add(new ArrayDimension(dimension.LowerBorderInt(out bErrorOccured, scope), dimension.UpperBorderInt(out bErrorOccured, scope)));
            }
            
            List<string> lstSymbols = new List<string>();
            // If there are no dimensions, or the first dimension has no elements, the loop is
            // skipped entirely.
            bool bFinished = (lstDimensionInfos.Count == 0 || lstDimensionInfos[0].Elements <= 0);
            while (!bFinished)
            {
                StringBuilder sbSymbol = new StringBuilder();
                sbSymbol.Append("[");
                for (int i = 0; i < lstDimensionInfos.Count; ++i)
                {
                    sbSymbol.AppendFormat("{0}", lstDimensionInfos[i].CurrentPos);
                    if (i < lstDimensionInfos.Count - 1)
                        sbSymbol.Append(", ");
                }
                sbSymbol.Append("]");

                lstSymbols.Add(sbSymbol.ToString());
                bFinished = true;
                // The rightmost dimension advances first. When it sits at its upper bound, the
                // next dimension to the left steps up and all dimensions to its right reset to
                // their lower bounds. For dimensions [0..1, 0..2], the sequence after [0, 2] is
                // [1, 0], and it ends after [1, 2], when every dimension is at its upper bound.
                for (int i = lstDimensionInfos.Count - 1; i >= 0; --i)
                {
                    if (lstDimensionInfos[i].CurrentPos < lstDimensionInfos[i].UpperBound)
                    {
                        lstDimensionInfos[i].CurrentPos++;
                        for (int j = lstDimensionInfos.Count - 1; j > i; --j)
                        {
                            lstDimensionInfos[j].CurrentPos = lstDimensionInfos[j].LowerBound;
                        }
                        bFinished = false;
                        break;
                    }
                }
            }

            // Peek runs outside the try and needs a non-empty path stack. The member's dotted
            // path, such as "GVL.arr", becomes the key.
            string stKey = _pathStack.Peek().ToString();
            try
            {
                IAddressInfo addrInfo = CreateAddressInfo(sign, var, scope);
                _settings.AddAddressInfo(stKey, addrInfo);
            }
            catch (Exception)
            {
                _error |= ApplicationV3DataModelBuilderError.NoAddressInfoError;
            }
        }

        /// <summary>
        /// Registers an array type under its name expression and resolves its element type the same
        /// way member types are resolved, recursing for arrays of arrays. The address info is
        /// stored on every call, even when the array type already exists. A new ArrayType, created
        /// with size -1, is added only when no type of that name exists and the element type could
        /// be resolved; otherwise the result can be null.
        /// </summary>
        private IDataType GetOrCreateArrayType(IArrayType array, ISignature sign, IVariable var, IScope scope, bool bDerivedType)
        {
            ICompiledType baseType = (ICompiledType)array.Base;
            IArrayDimension[] dimensions = array.Dimensions;
            IDataType createdType = null;
            string arrayTypeExpression = GetNameExpression(scope, array);
            IDataType dataType = FindTypeByName(arrayTypeExpression);

            FillScalarArrayAddressInfos(dimensions, sign, var, scope);

            if (baseType.Class == TypeClass.Userdef)
            {
                createdType = GetOrCreateUserdefType((IUserdefType2)baseType, sign, var, scope, bDerivedType);
            }
            else if (baseType.Class == TypeClass.Array)
            {
                createdType = GetOrCreateArrayType((IArrayType)baseType, sign, var, scope, bDerivedType);
            }
            else if (baseType.Class == TypeClass.Enum)
            {
                createdType = GetOrCreateEnumType((IEnumType2)baseType, scope);
            }
            else if (baseType.Class == TypeClass.Pointer)
            {
                createdType = GetOrCreateScalarType(baseType.BaseType, scope);
            }
            else
            {
                createdType = GetOrCreateScalarType(baseType, scope);
            }

            if (dataType == null && createdType != null)
            {
                dataType = new ArrayType(arrayTypeExpression, -1, createdType, array.Dimensions, scope);
                _dataTypes.Add(dataType);
            }
            return dataType;
        }

        /// <summary>
        /// A linear, case-insensitive search, so "int" and "INT" count as the same type.
        /// </summary>
        private IDataType FindTypeByName(string name)
        {
            return _dataTypes.FirstOrDefault(existingType => existingType.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Splits the dotted path and compares it, case-sensitively and in order, with the visible
        /// path of every application object. For example, "PLC.App" matches an application "App"
        /// whose only visible ancestor is a device "PLC". The first match wins, and Guid.Empty is
        /// returned when none matches.
        /// </summary>
        internal static Guid FindAppGuidInProject(int projectHandle, string stApplicationPath, out string stApplicationName)
        {
            stApplicationName = string.Empty;
            Guid[] allObjectGuids = APEnvironment.ObjectMgr.GetAllObjects(projectHandle);
            string[] stAppPathParts = stApplicationPath.Split('.');
            foreach (Guid objGuid in allObjectGuids)
            {
                IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, objGuid);
                if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
                {                 
                    if(BuildApplicationPath(mos).SequenceEqual(stAppPathParts))
                        return mos.ObjectGuid;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Walks the parent chain up to the root. Only device and application objects that are not
        /// hidden, by type or by any hiding adorner, are kept. The application itself is always the
        /// last element. The list is reversed so that names run from the root down.
        /// </summary>
        private static IEnumerable<string> BuildApplicationPath(IMetaObjectStub mosApp)
        {
            List<IMetaObjectStub> path = new List<IMetaObjectStub>();
            path.Add(mosApp);
            var mos = mosApp;
            while(mos.ParentObjectGuid != Guid.Empty)
            {
                mos = APEnvironment.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);

                if(IsPathRelevantObject(mos)
                    && !typeof(IHiddenObject).IsAssignableFrom(mos.ObjectType)
                    && !APEnvironment.HiddenObjectAdorners.Any(hoa => hoa.ShouldBeHidden(mos)))
                    path.Add(mos);
            }

            path.Reverse();
            return path.Select(mosForName => mosForName.Name);
        }

        private static bool IsPathRelevantObject(IMetaObjectStub mos)
        {
            return typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) || typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType);
        }

        /// <summary>
        /// Example: project path "C:\work\Proj.project", application name "Dev.Sub.App" and guid g
        /// give "C:\work\Proj.Dev.App.g.compileinfo". Only the first and last name parts are used,
        /// so a name without dots, such as "App", becomes "App.App".
        /// </summary>
        internal static string GetCompileContextFileName(Guid guidApplication, string stApplicationName, string stProjectPath)
        {
            string stPath = Path.GetDirectoryName(stProjectPath);
            string stProjectName = Path.GetFileNameWithoutExtension(stProjectPath);
            string stExtension = ".compileinfo";
            string[] parts = stApplicationName.Split('.');
            stApplicationName = parts.First() + "." + parts.Last();

            return stPath + @"\" + stProjectName + "." + stApplicationName + "." + guidApplication + stExtension;
        }

        /// <summary>
        /// Peeks at the first two 32-bit words to choose the reader kind, then restores the saved
        /// position so the reader starts from the same header. Any exception, such as a stream
        /// shorter than eight bytes or one that cannot seek, makes the method return null.
        /// </summary>
        internal static IArchiveReader CreateArchiveReader(Stream stream)
        {
            long iSVPos = stream.Position;
            IArchiveReader areader = null;
            
            BinaryReader br = new BinaryReader(stream);
            try
            {
                UInt32 magic1 = br.ReadUInt32();
                UInt32 magic2 = br.ReadUInt32();
                
                if (magic1 == MAGIC_1 && magic2 == MAGIC_2)
                    areader = APEnvironment.CreateBinaryArchiveReader();
                else
                    areader = APEnvironment.CreateNewBinaryArchiveReader();

                stream.Position = iSVPos;
                areader.Initialize(stream);
            }
            catch
            {
                return null;
            }

            return areader;
        }

        /// <summary>
        /// For the current project, the application is found by path and its live compile context
        /// is used. For another project, the context is loaded from its compile info file instead.
        /// During SecondUpdateBeforeSynchronization the stored ApplicationGuid is used and the
        /// project is not opened. Otherwise the project is opened so the guid can be found, and
        /// null is returned when no application matches.
        /// </summary>
        internal static ICompileContext DeriveCompileContext(Settings settings, int projectHandle, Guid objectGuidContext, ref Guid appGuidContext, out int iProjectHandleForAdditionalBrowseInfo, ProviderValidationType providerValidationType)
        {
            appGuidContext = Guid.Empty;
            string stAppName = string.Empty;
            ICompileContext comcon = null;
            iProjectHandleForAdditionalBrowseInfo = projectHandle;
            if (settings.ApplicationFromCurrentProject)
            {
                appGuidContext = FindAppGuidInProject(projectHandle, settings.ApplicationPath, out stAppName);
                comcon = APEnvironment.LanguageModelMgr.GetCompileContext(appGuidContext);
            }
            else
            {
                // Stays -1 unless another project is actually opened, which tells the browse info
                // provider that no project handle is available.
                iProjectHandleForAdditionalBrowseInfo = -1;
                if (!string.IsNullOrEmpty(settings.OtherProjectPath))
                {
                    if (providerValidationType != ProviderValidationType.SecondUpdateBeforeSynchronization)
                    {
                        IProject proj = Utilities.OpenProjectWithCheck(settings.OtherProjectPath);
                        // When the project cannot be opened, appGuidContext stays Guid.Empty, and
                        // the file name below is built with it.
                        if (proj != null)
                        {
                            iProjectHandleForAdditionalBrowseInfo = proj.Handle;
                            appGuidContext = FindAppGuidInProject(proj.Handle, settings.ApplicationPath, out stAppName);
                            if (appGuidContext == Guid.Empty)
                                return null;
                        }
                    }
                    else
                    {
                        appGuidContext = settings.ApplicationGuid;
                    }
                    string stCIPath = GetCompileContextFileName(appGuidContext, settings.ApplicationPath, settings.OtherProjectPath);
                    // The loaded object is cast directly to ICompileContext, so a file that holds
                    // another type throws here instead of returning null.
                    comcon = (ICompileContext)APEnvironment.LMServiceProvider.LMPouSetPersistenceService.LoadFromFile(stCIPath);
                }
            }

            return comcon;
        }
    }
}
