using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.DataSourcesObject;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.TargetSettings;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
	public class Codegeneration : IProviderCodegeneration2, IProviderCodegenerationAdditionalInitializeDecl, IProviderCodegenerationOnlineChangeAfterConcurrent
	{
		/// <summary>
		/// Builder that creates every expression and statement node, supplied by the caller of
		/// Initialize.
		/// </summary>
		private ILanguageModelBuilder6 _lmb;
		private IDataSourceObject _ds;
		private Settings _settings;
		/// <summary>
		/// Helper bound in Initialize to the data source's project handle and object GUID; supplies
		/// the Var, Compo, Adr and Dup shortcuts.
		/// </summary>
		private ILanguageModelBuilderHelper _lmbh;

		#region IProviderCodegeneration Participants

        /// <summary>
        /// Stores the arguments for all later calls. The settings must be this provider's Settings
        /// type, since a different type leaves _settings null and every generator that reads it
        /// would then throw.
        /// </summary>
        public void Initialize(IProviderSettings settings, IDataSourceObject containingDatasource, ILanguageModelBuilder6 lmb)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}
			if (containingDatasource == null)
			{
				throw new ArgumentNullException("containingDatasource");
			}
			if (lmb == null)
			{
				throw new ArgumentNullException("lmb");
			}
            _ds = containingDatasource;
            _lmb = lmb;
            _settings = settings as Settings;
            _lmbh = APEnvironment.CreateLanguageModelBuilderHelper();
            // The helper needs the builder and the data source's project and object identity
            // before any Var or Compo call is made.
            _lmbh.Initialize(lmb, containingDatasource.MetaObject.ProjectHandle, containingDatasource.MetaObject.ObjectGuid);
		}

		/// <summary>
		/// Yields the qualified name namespace.DriverCfgType, built by QualIdent.
		/// </summary>
		public IExpression GetSettingsTypeName()
		{
            return QualIdent(LMC.DriverCfgType);
		}

		public IExpression GetDriverTypeName()
		{
            return QualIdent(LMC.DriverType);
		}

		public IStructureInitialization CreateSettingsInstanceInitialization()
		{
            IEnumerable<IAssignmentExpression> assignments;
            if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 14, 0))
            {
                assignments = new[]
                {
                    CreateSymbolicInfoAssignment(),
                    CreateCommunicationComponentAssignment(),
                    CreateDeviceInfoAssignment(),
                    CreateDatasourceIndexAssignment(),
                    CreateCredentialsInfoAssignment(),
                    CreateConnectionSetupAssignment(),
                };
            }
            else
            {
                assignments = new[]
                {
                    CreateSymbolicInfoAssignment(),
                    CreateCommunicationComponentAssignment(),
                    CreateDeviceInfoAssignment(),
                    CreateDatasourceIndexAssignment(),
                    CreateCredentialsInfoAssignment(),
                };
            }

            return _lmb.CreateStructureInitialisationEx(null, assignments);
        }

        /// <summary>
        /// Returns an empty list unless the data source takes its address from a symbolic link
        /// variable and a non-empty variable name is set.
        /// </summary>
        public IEnumerable<IStatement> CreateAdditionalPragmaStatements()
        {
            List<IStatement> pragmas = new List<IStatement>();
            if (_settings._Communication.AddressDerivationType == PlcCommAddressDerivation.SymbolicLinkName)
            {
                string varName = _settings._Communication.DynSettingVarName != null ? _settings._Communication.DynSettingVarName : string.Empty;
                if (varName != string.Empty)
                {
                    string message = string.Format(Strings.ErrorCodes_VariableTypeNotCorrect, _ds.MetaObject.Name);
                    string pragmaString = string.Format("assert(hastype(variable: {0}, {1}.{2}), '{3}')", varName, LMC.DriverLibNamespace, LMC.DriverConnectionSetupType, message.Replace("'", "$'"));
                    pragmas.Add(_lmb.CreatePragmaStatement2(null, pragmaString));
                }
            }

            return pragmas;
        }

        /// <summary>
        /// Uses the same condition as CreateAdditionalPragmaStatements: with a symbolic link name
        /// the component gets the address of that variable, in every other case it is initialised
        /// with 0.
        /// </summary>
        private IAssignmentExpression CreateConnectionSetupAssignment()
        {
            if (_settings._Communication.AddressDerivationType == PlcCommAddressDerivation.SymbolicLinkName)
            {
                string varName = _settings._Communication.DynSettingVarName != null ? _settings._Communication.DynSettingVarName : string.Empty;
                if (varName != string.Empty)
                {
                    // The variable name is parsed as an expression, so a qualified path such as a
                    // program or global variable reference can be given.
                    return _lmb.CreateAssignmentExpression(null, _lmb.CreateVariableExpression(null, LMC.DriverCfgConnectionSetupComponent), _lmb.CreateOperatorExpression(null, Operator.Adr, _lmb.ParseExpression(varName, false)));
                }
            }
            return _lmb.CreateAssignmentExpression(null, _lmb.CreateVariableExpression(null, LMC.DriverCfgConnectionSetupComponent), Lit(0));
        }

        private IAssignmentExpression CreateDatasourceIndexAssignment()
        {
            // The data source's Index is written as a literal, which makes it a fixed value in the
            // generated configuration.
            return _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgDatasourceIndexComponent), _lmb.CreateLiteralExpression(null, _ds.Index));
        }

        /// <summary>
        /// The runtime flag is TRUE only for Asked provision. Only Fixed provision adds a nested
        /// user/password structure; any other provision emits just the flag.
        /// </summary>
        private IAssignmentExpression CreateCredentialsInfoAssignment()
        {
            IProviderCredentialsUserPassword credentials = _settings._Communication.Credentials;
            List<IAssignmentExpression> credentialAssignments = new List<IAssignmentExpression>();

            credentialAssignments.Add(_lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCredentialsAtRuntimeSubComponent), _lmb.CreateLiteralExpression(null, credentials.CredentialsProvision == CredentialsUserPasswordProvision.Asked)));

            if (credentials.CredentialsProvision == CredentialsUserPasswordProvision.Fixed)
            {
                IAssignmentExpression password = _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCredentialsPasswordSubComponent), _lmb.CreateLiteralExpression(null, credentials.Password));
                IAssignmentExpression user = _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCredentialsUserSubComponent), _lmb.CreateLiteralExpression(null, credentials.Username));

                IStructureInitialization credentialInit = _lmb.CreateStructureInitialisationEx(null, new IAssignmentExpression[] { password, user });
                credentialAssignments.Add(_lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCredentialsSubComponent), credentialInit));
            }
            return _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCredentialsComponent), _lmb.CreateStructureInitialisationEx(null, credentialAssignments));
        }

        /// <summary>
        /// Points the symbols component at the root array of the provider symbols program and takes
        /// the root count from that same program.
        /// </summary>
        private IAssignmentExpression CreateSymbolicInfoAssignment()
        {
            IAssignmentExpression rootNodes = _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgSymbolsPtrSubComponent), _lmbh.Adr(_lmbh.Compo(LMC.ProviderSymbolsPrg, LMC.ProviderSymbolsRootArrComponent)));

            // The size of the provider symbols array is not known at the time of code generation
            // -> the value has to be assigned at initialization
            IAssignmentExpression rootNodeCount = _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgSymbolsNrSubComponent), _lmbh.Compo(LMC.ProviderSymbolsPrg, LMC.ProviderSymbolsRootNrComponent));
            IStructureInitialization symInit = _lmb.CreateStructureInitialisationEx(null, new IAssignmentExpression[] { rootNodes, rootNodeCount });
            return _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgSymbolsComponent), symInit);
        }

        /// <summary>
        /// Encodes PointerSize as two flags: 2 sets the 16-bit flag, 8 sets the 64-bit flag, and 4
        /// leaves both FALSE.
        /// </summary>
        private IAssignmentExpression CreateDeviceInfoAssignment()
        {
            List<IAssignmentExpression> deviceAssignments = new List<IAssignmentExpression>();
            deviceAssignments.Add(_lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgDeviceInfo16BitPtrSubComponent), _lmb.CreateLiteralExpression(null, _settings.PointerSize == 2)));
            deviceAssignments.Add(_lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgDeviceInfo64BitPtrSubComponent), _lmb.CreateLiteralExpression(null, _settings.PointerSize == 8)));

            IStructureInitialization devInfoInit = _lmb.CreateStructureInitialisationEx(null, deviceAssignments);
            return _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgDeviceInfoComponent), devInfoInit);
        }

        /// <summary>
        /// The dynamic-address flag mirrors NetworkScanActive, and the network scan sub-structure
        /// is added only when that flag is TRUE.
        /// </summary>
        private IAssignmentExpression CreateCommunicationComponentAssignment()
        {
            CommunicationObject communicationSettings = _settings._Communication;

            List<IAssignmentExpression> communicationInfoAssignments = new List<IAssignmentExpression>();
            communicationInfoAssignments.Add(_lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommUseDynamicAddrSubComponent), _lmb.CreateLiteralExpression(null, NetworkScanActive)));
            if (NetworkScanActive)
            {
                communicationInfoAssignments.Add(CreateNetworkScanAssignment());
            }
            communicationInfoAssignments.Add(CreateAppIdentAssignment());
            communicationInfoAssignments.Add(_lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommCommBuffersizeSubComponent), Lit(communicationSettings.CommunicationBufferSize)));

            // A fixed PLC address literal is written only for NoPlcAddress and
            // DownloadNetworkPath; other derivation types leave the component out of the
            // initializer.
            if (communicationSettings.AddressDerivationType == PlcCommAddressDerivation.NoPlcAddress || communicationSettings.AddressDerivationType == PlcCommAddressDerivation.DownloadNetworkPath)
            {
                communicationInfoAssignments.Add(_lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommPlcAddrSubComponent), _lmb.CreateLiteralExpression(null, communicationSettings.TargetAddress)));
            }

            IStructureInitialization communicationInit = _lmb.CreateStructureInitialisationEx(null, communicationInfoAssignments);
            return _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommComponent), communicationInit);
        }

        private IAssignmentExpression CreateAppIdentAssignment()
        {
            // Takes the text after the last dot of the application path, for example
            // "Device.Plc.App1" gives "App1"; a path without dots is used whole.
            string[] pathParts = _settings.ApplicationPath.Split('.');
            string appName = pathParts[pathParts.Length - 1];

            IStructureInitialization appInit = _lmb.CreateStructureInitialisationEx(null,
                new IAssignmentExpression[]
                {
                    _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommAppIdentAppNameSubComponent), _lmb.CreateLiteralExpression(null, appName)),
                    _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommAppIdentCodeGuidSubComponent), CreateGuidInitialization(_settings.DownloadIds.CodeGuid)),
                    _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommAppIdentDataGuidSubComponent), CreateGuidInitialization(_settings.DownloadIds.DataGuid)),
                });
            return _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommAppIdentSubComponent), appInit);
        }

        /// <summary>
        /// Splits a Guid into data1, data2, data3 and an eight-byte data4 array. ToByteArray stores
        /// the first three fields little-endian and BitConverter reads them back in machine order,
        /// so on a little-endian host 00112233-4455-6677-8899-aabbccddeeff yields data1 0x00112233,
        /// data2 0x4455, data3 0x6677 and data4 0x88 … 0xff.
        /// </summary>
        private IStructureInitialization CreateGuidInitialization(Guid value)
        {
            var bytes = value.ToByteArray();
            var data1 = BitConverter.ToUInt32(bytes, 0);
            var data2 = BitConverter.ToUInt16(bytes, 4);
            var data3 = BitConverter.ToUInt16(bytes, 6);

            var expressions = new List<IAssignmentExpression>();
            expressions.Add(_lmb.CreateAssignmentExpression(null, _lmbh.Var("data1"), _lmb.CreateLiteralExpression(null, data1)));
            expressions.Add(_lmb.CreateAssignmentExpression(null, _lmbh.Var("data2"), _lmb.CreateLiteralExpression(null, data2)));
            expressions.Add(_lmb.CreateAssignmentExpression(null, _lmbh.Var("data3"), _lmb.CreateLiteralExpression(null, data3)));

            var data4Literals = new List<IExpression>();
            // Bytes 8 to 15 of the array are data4, copied in array order with no byte swapping.
            for (int i = 0; i < 8; i++)
            {
                data4Literals.Add(_lmb.CreateLiteralExpression(null, bytes[8 + i]));
            }            
            expressions.Add(_lmb.CreateAssignmentExpression(null, _lmbh.Var("data4"), _lmb.CreateArrayInitialisation(null, data4Literals)));

            return _lmb.CreateStructureInitialisation(null, expressions);
        }

        /// <summary>
        /// All six fields come from the communication settings. The node name is a WSTRING literal,
        /// and the search flags are cast to uint so the enum is written as a number.
        /// </summary>
        private IAssignmentExpression CreateNetworkScanAssignment()
        {
            IStructureInitialization scanInit = _lmb.CreateStructureInitialisationEx(null,
                new IAssignmentExpression[]
            {
                _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommNetworkScanDeviceIdComponent), Lit(_settings._Communication.TargetIdAsNumber)),
                _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommNetworkScanDeviceTypeComponent), Lit(_settings._Communication.NetworkScanTargetType)),
                _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommNetworkScanDeviceVersionComponent), Lit(_settings._Communication.TargetVersionAsNumber)),
                _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommNetworkScanNodeNameComponent), Lit(_settings._Communication.NetworkScanNodeName, bWstring: true)),
                _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommNetworkScanParentRelationsComponent), Lit(_settings._Communication.NetworkScanChildOf)),
                _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommNetworkScanSearchFlagsComponent), Lit((uint)_settings._Communication.NetworkScanFlags))
            });
            return _lmb.CreateAssignmentExpression(null, _lmbh.Var(LMC.DriverCfgCommNetworkScanSubComponent), scanInit);
        }

        /// <summary>
        /// Integer literal shortcut; smaller integral and uint arguments widen to long.
        /// </summary>
        private ILiteralExpression Lit(long lit)
        {
            return _lmb.CreateLiteralExpression(null, lit);
        }

        /// <summary>
        /// String literal shortcut; bWstring selects WSTRING instead of STRING as the literal's
        /// type.
        /// </summary>
        private ILiteralExpression Lit(string st, bool bWstring = false)
        {
            return _lmb.CreateLiteralExpression(null, st, bWstring ? TypeClass.T_WSTRING : TypeClass.T_STRING);
        }


        /// <summary>
        /// TRUE for NetworkScan and NetworkScanAndWait; gates both the dynamic-address flag and the
        /// network scan sub-structure.
        /// </summary>
        private bool NetworkScanActive
        {
            get
            {
                return _settings._Communication.AddressDerivationType == PlcCommAddressDerivation.NetworkScan ||
                    _settings._Communication.AddressDerivationType == PlcCommAddressDerivation.NetworkScanAndWait;
            }
        }

        /// <summary>
        /// Read-only holder for one variable declaration: name expression, type name and optional
        /// initial value, all fixed by the constructor.
        /// </summary>
        private class VarDecl : IProviderVariableDeclartion
        {

            readonly IVariableExpression _var;
            readonly string _type;
            readonly IExpression _initial;

            internal VarDecl(IVariableExpression var, string type, IExpression initial)
            {
                _var = var;
                _type = type;
                _initial = initial;
            }

            #region ILmVarDecl Members

            public IVariableExpression VariableName
            {
                get { return _var; }
            }

            public string Type
            {
                get { return _type; }
            }

            public IExpression InitialValue
            {
                get { return _initial; }
            }

            #endregion
        }

        /// <summary>
        /// Declares exactly one variable, named as in IniConfigVar and typed as the driver
        /// configuration type, with a null initial value.
        /// </summary>
        public IEnumerable<IProviderVariableDeclartion> Variables
        {
            get
            {
                yield return new VarDecl(IniConfigVar, LMC.DriverLibNamespace + "." + LMC.DriverCfgType, null);
            }
        }

        public void GenerateAdditionalLanguageModel(ILanguageModel lm)
        {
        }

        #endregion

        /// <summary>
        /// Names the configuration variable after the data source, for example a data source named
        /// "DS1" gives "DS1ProviderVar0". Each read creates a new expression node.
        /// </summary>
        private IVariableExpression IniConfigVar
        {
            get
            {
                return _lmb.CreateVariableExpression(null, String.Format("{0}ProviderVar0", _ds.MetaObject.Name));
            }
        }

        #region IProviderCodegenerationOnlineChange Participants

        /// <summary>
        /// Builds namespace.name as a component access on the driver library namespace; used for
        /// both published type names.
        /// </summary>
        private ICompoAccessExpression QualIdent(string varName)
        {
            return _lmb.CreateCompoAccessExpression(null, _lmb.CreateVariableExpression(null, LMC.DriverLibNamespace), _lmb.CreateVariableExpression(null, varName));
        }

        #endregion

        /// <summary>
        /// Re-assigns the symbols pointer and count on the given settings instance, the same two
        /// values CreateSymbolicInfoAssignment sets at initialization. Dup is applied to
        /// settingsInstance and to symbols before each use in a statement.
        /// </summary>
        public IEnumerable<IStatement> CreateAfterConcurrentStatements(IExpression settingsInstance)
        {
            var symbols = _lmbh.Compo(_lmbh.Dup(settingsInstance), LMC.DriverCfgSymbolsComponent);
            // Reassigns the root array address on the symbols component of the instance.
            yield return _lmb.CreateAssignmentStatement(
                null,
                _lmbh.Compo(_lmbh.Dup(symbols), LMC.DriverCfgSymbolsPtrSubComponent),
                _lmbh.Adr(_lmbh.Compo(LMC.ProviderSymbolsPrg, LMC.ProviderSymbolsRootArrComponent)));
            // Copies the root count from the provider symbols program into the count field of the
            // same symbols component.
            yield return _lmb.CreateAssignmentStatement(
                null,
                _lmbh.Compo(_lmbh.Dup(symbols), LMC.DriverCfgSymbolsNrSubComponent),
                _lmbh.Compo(LMC.ProviderSymbolsPrg, LMC.ProviderSymbolsRootNrComponent));
        }
	}
}
