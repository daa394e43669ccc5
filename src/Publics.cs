/*
 * Gives the data-source provider static access to platform services such as the engine, object
 * manager, online manager, messages, language model, input assistance and target settings.
 * APEnvironment forwards every request to one lazily built DependencyBag, whose constructor has
 * the component model inject a provider into each attributed property. Properties backed by shared
 * providers return the provider's Value, while the Create methods call Create on a non-shared
 * provider each time they are called. The active profile is injected directly rather than through
 * a provider.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
	/// <summary>
	/// Helper class to simplify the access to PlcLogic objects.
	/// </summary>
	static class APEnvironment
	{
		/// <summary>
		/// Lazy with its default thread-safety mode, so the bag and its injection run once on first
		/// use even under concurrent access; nothing is injected until an APEnvironment member is
		/// first read.
		/// </summary>
		static Lazy<DependencyBag> s_bag = new Lazy<DependencyBag>(() => { return new DependencyBag(); });

		/// <summary>
		/// Gets the engine object to access several engine services
		/// </summary>
		public static IEngine9 Engine { get { return s_bag.Value.EngineProvider.Value; } }

		/// <summary>
		/// Gets the object manager service
		/// </summary>
		public static IObjectManager ObjectMgr { get { return s_bag.Value.ObjectMgrProvider.Value; } }

		/// <summary>
		/// Gets the message storage
		/// </summary>
		public static IMessageStorage MessageStorage { get { return s_bag.Value.MessageStorageProvider.Value; } }

		/// <summary>
		/// Gets the global compiler message category
		/// </summary>
		public static IMessageCategory CompilerMessageCategory { get { return s_bag.Value.CompilerMessageCategoryProvider.Value; } }

		/// <summary>
		/// Create an IProviderCredentialsUserPassword instance.
		/// </summary>
		public static IProviderCredentialsUserPassword CreateProviderCredentialsUserPassword()
		{
			// CommunicationObject's constructor calls this once for each object it builds.
			return s_bag.Value.ProviderCredentialsUserPasswordProvider.Create();
		}

		/// <summary>
		/// Create an IProviderCredentialsControl instance.
		/// </summary>
		public static IProviderCredentialsControl CreateProviderCredentialsControlUserPassword()
		{
			return s_bag.Value.ProviderCredentialsControlUserPasswordProvider.Create();
		}

		/// <summary>
		/// Gets the language model manager
		/// </summary>
		public static ILanguageModelManager15 LanguageModelMgr { get { return s_bag.Value.LanguageModelMgrProvider.Value; } }

		/// <summary>
		/// Gets the online manager
		/// </summary>
		public static IOnlineManager OnlineMgr { get { return s_bag.Value.OnlineMgrProvider.Value; } }

		/// <summary>
		/// Gets the message service
		/// </summary>
		public static IMessageServiceWithKeys MessageService { get { return s_bag.Value.MessageServiceProvider.Value; } }

		/// <summary>
		/// Gets the list of IHiddenObjectAdorner instances
		/// </summary>
		public static IEnumerable<IHiddenObjectAdorner> HiddenObjectAdorners { get { return s_bag.Value.HiddenObjectAdornersProvider.Value; } }

		/// <summary>
		/// Creates a IBinaryArchiveReader instance
		/// </summary>
		public static IArchiveReader CreateBinaryArchiveReader()
		{
			// Returns the same interface type as CreateNewBinaryArchiveReader but draws on a
			// separately injected provider property.
			return s_bag.Value.BinaryArchiveReaderProvider.Create();
		}

		/// <summary>
		/// Creates an instance of IBinaryArchiveReader instance
		/// (new serialization method that does not write the length
		/// of the serialized elements).
		/// </summary>
		public static IArchiveReader CreateNewBinaryArchiveReader()
		{
			return s_bag.Value.NewBinaryArchiveReaderProvider.Create();
		}

		/// <summary>
		/// Creates an instance of ILanguageModelBuilderHelper instance
		/// </summary>
		public static ILanguageModelBuilderHelper CreateLanguageModelBuilderHelper()
		{
			return s_bag.Value.LanguageModelBuilderHelperProvider.Create();
		}

		/// <summary>
		///		Gets the object manager utilities service
		/// </summary>
		public static IObjectManagerUtilities3 ObjectMgrUtilities { get { return s_bag.Value.ObjectMgrUtilitiesProvider.Value; } }

		/// <summary>
		///		Try to create a ELREVIA based additional browse info provider
		/// </summary>
		public static IELREVIAApplicationAdditionalBrowseInfoProvider TryCreateELREVIABasedAdditionalBrowseInfoProvider()
		{
			// Its provider is injected with Optional = true, the only single-instance injection in
			// the bag so marked.
			return s_bag.Value.ELREVIABasedAdditionalBrowseInfoProviderProvider.Create();
		}

		/// <summary>
		/// Gets the dpi adapter system service, which is used to adapt values depending on the current screen resolution.
		/// </summary>
		public static IDpiAdapter DpiAdapter { get { return s_bag.Value.DpiAdapterProvider.Value; } }

		/// <summary>
		/// Creates a IInputAssistantService instance
		/// </summary>
		public static IInputAssistantService CreateInputAssistantService()
		{
			return s_bag.Value.InputAssistantServiceProvider.Create();
		}

		/// <summary>
		/// Creates the variables input assistance category
		/// </summary>
		public static IVariablesInputAssistantCategory CreateVariablesInputAssistantCategory()
		{
			return s_bag.Value.VariablesInputAssistantCategoryProvider.Create();
		}

		/// <summary>
		/// Gets the compiler version manager
		/// </summary>
		public static ICompilerVersionManager6 CompilerVersionMgr { get { return s_bag.Value.CompilerVersionMgrProvider.Value; } }

		/// <summary>
		/// These members follow the same pattern: Create methods use non-shared providers,
		/// properties read the Value of shared ones.
		/// </summary>
		public static ISingleLineIECTextEditor12 CreateSingleLineIECTextEditor() { return s_bag.Value.SingleLineIECTextEditorProvider.Create(); }
		public static IIntelliSenseBuilder CreateIntelliSenseBuilder() { return s_bag.Value.IntelliSenseBuilderProvider.Create(); }
		public static ILMServiceProvider2 LMServiceProvider { get { return s_bag.Value.LMServiceProviderProvider.Value; } }

		public static IAdditionalBrowseInfoSet CreateAdditionalBrowseInfoSet() { return s_bag.Value.AdditionalBrowseInfoSetProvider.Create(); }
		public static ITargetSettingsProvider TargetSettingsProvider { get { return s_bag.Value.TargetSettingsProviderProvider.Value; } }
		public static ITargetSettingsManager TargetSettingsMgr { get { return s_bag.Value.TargetSettingsMgrProvider.Value; } }
		/// <summary>
		/// Read from the injected active-profile information, not from a provider.
		/// </summary>
		public static Profile Profile { get { return s_bag.Value.ProfileInformation.Profile; } }
	}

	/// <summary>
	/// Container of injected providers; APEnvironment creates one instance through s_bag and reads
	/// every service from it.
	/// </summary>
	class DependencyBag : IDependencyInjectable
	{
        public DependencyBag()
        {
            // Passing GetType() selects the type whose attributed properties are filled; the
            // private setters leave injection as the only way these properties are set.
            ComponentModel.Singleton.InjectDependencies(this, GetType());
        }

		/// <summary>
		/// IDependencyInjectable callback; no work is needed once injection is complete.
		/// </summary>
		public void InjectionComplete() { }


		/// <summary>
		/// Shared = true goes with ISharedSingleInstanceProvider, whose Value APEnvironment
		/// returns; entries without it use ISingleInstanceProvider and are reached through Create.
		/// </summary>
		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IEngine9> EngineProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IOnlineManager> OnlineMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IMessageServiceWithKeys> MessageServiceProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IMessageStorage> MessageStorageProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IMessageCategory> CompilerMessageCategoryProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IObjectManager> ObjectMgrProvider { get; private set; }

		/// <summary>
		/// Non-shared provider; Create is called on it for each
		/// CreateProviderCredentialsUserPassword request.
		/// </summary>
		[InjectSingleInstance]
		public ISingleInstanceProvider<IProviderCredentialsUserPassword> ProviderCredentialsUserPasswordProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IProviderCredentialsControl> ProviderCredentialsControlUserPasswordProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ILanguageModelManager15> LanguageModelMgrProvider { get; private set; }

		/// <summary>
		/// The only multiple-instance injection here, marked Shared and Optional, exposed to
		/// callers as an enumerable of adorners.
		/// </summary>
		[InjectMultipleInstances(Shared = true, Optional = true)]
		public ISharedMultipleInstancesProvider<IHiddenObjectAdorner> HiddenObjectAdornersProvider { get; private set; }

		/// <summary>
		/// This and the next property both provide IArchiveReader and are kept apart by property,
		/// one per archive-reader factory method.
		/// </summary>
		[InjectSingleInstance]
		public ISingleInstanceProvider<IArchiveReader> BinaryArchiveReaderProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IArchiveReader> NewBinaryArchiveReaderProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ILanguageModelBuilderHelper> LanguageModelBuilderHelperProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IObjectManagerUtilities3> ObjectMgrUtilitiesProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IDpiAdapter> DpiAdapterProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IInputAssistantService> InputAssistantServiceProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IVariablesInputAssistantCategory> VariablesInputAssistantCategoryProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ICompilerVersionManager6> CompilerVersionMgrProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ISingleLineIECTextEditor12> SingleLineIECTextEditorProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IIntelliSenseBuilder> IntelliSenseBuilderProvider { get; private set; }

		/// <summary>
		/// Optional single-instance provider backing
		/// TryCreateELREVIABasedAdditionalBrowseInfoProvider.
		/// </summary>
		[InjectSingleInstance(Optional = true)]
		public ISingleInstanceProvider<IELREVIAApplicationAdditionalBrowseInfoProvider> ELREVIABasedAdditionalBrowseInfoProviderProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ILMServiceProvider2> LMServiceProviderProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IAdditionalBrowseInfoSet> AdditionalBrowseInfoSetProvider { get; private set; }

		[InjectSingleInstance(Shared=true)]
		public ISharedSingleInstanceProvider<ITargetSettingsProvider> TargetSettingsProviderProvider { get; private set; }

		[InjectSingleInstance(Shared=true)]
		public ISharedSingleInstanceProvider<ITargetSettingsManager> TargetSettingsMgrProvider { get; private set; }

		/// <summary>
		/// Injected by its own attribute and read through Profile, unlike the provider properties
		/// above.
		/// </summary>
		[InjectActiveProfile]
		public IProfileInformation ProfileInformation { get; private set; }
	}
}
