/*
 * Exercises the provider plug-in the way the IDE host calls it, and prints each answer. The
 * factory is found by reflection and asked whether it offers itself. One Provider instance from it
 * then browses applications in the current project and in a project file, validates many kinds of
 * settings and names them. BrowseCurrentProject runs before the last two lines of Run, and its
 * FillObject call writes address infos into example.Settings, which the first of those lines
 * names. OtherSettings builds settings that point at the other project, Check runs one validation,
 * and Print with Describe turns a browse model into indented text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.TargetSettings;

namespace Example
{
    /// <summary>
    /// The host's use of the provider to offer it, browse an application and validate settings,
    /// printing what comes back.
    /// </summary>
    public static class Browse
    {
        /// <summary>
        /// FindFactory compares this against each type's TypeGuidAttribute; exactly one type in the
        /// provider's assembly must carry it.
        /// </summary>
        public static readonly Guid FactoryTypeGuid = new Guid("{9B1C2B1F-7008-4742-A8F2-4D4AD276201D}");

        /// <summary>
        /// The factory is looked up once and shared by Offer and the Create call below; every step
        /// after that uses the one Provider created here.
        /// </summary>
        public static void Run(ExampleProject example)
        {
            IProviderFactory factory = FindFactory();
            Offer(example, factory);
            HideSetting();
            // The cast throws InvalidCastException if the factory creates another provider type;
            // the steps below need concrete Provider members such as Tasks and GetDynamicName.
            var provider = (Provider)factory.Create();
            BrowseCurrentProject(example, provider);
            BrowseOtherProject(example, provider);
            Validate(example, provider);
            // The first name is for the data source's own settings, filled by
            // BrowseCurrentProject; the second is for fresh settings pointing at
            // "Remote.RemoteApp" in the saved project file.
            Console.WriteLine("Name: " + provider.GetDynamicName(example.Settings));
            Console.WriteLine("Name: " + provider.GetDynamicName(OtherSettings(provider, example)));
        }

        // As the IDE does: the provider factory is the plug-in's class with that type guid.
        public static IProviderFactory FindFactory()
        {
            // Single throws unless exactly one type both implements IProviderFactory and has the
            // guid; a type without the attribute yields a null Guid, which never equals
            // FactoryTypeGuid.
            Type type = typeof(Provider).Assembly.GetTypes().Single(t => typeof(IProviderFactory).IsAssignableFrom(t)
                && t.GetCustomAttribute<TypeGuidAttribute>()?.Guid == FactoryTypeGuid);
            // Activator.CreateInstance needs a public parameterless constructor on the found type.
            return (IProviderFactory)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Prints what the factory shows before any provider exists: name, ordinal and libraries,
        /// the name under an OEM override, support below each application, and which settings it
        /// accepts.
        /// </summary>
        static void Offer(ExampleProject example, IProviderFactory factory)
        {
            Console.WriteLine("Factory: " + factory.Name + ", ordinal " + factory.Ordinal + ", libraries " + string.Join(", ", factory.AssociatedLibraryNamespaces));
            // The override is removed right after the name is read, so later reads of factory.Name
            // see the name without it.
            ExampleProject.Engine.OEMCustomization.SetValue("DataSourcesProviderApplicationV3", "ProviderName", "OEM AppV3");
            Console.WriteLine("Name with OEM customization: " + factory.Name);
            ExampleProject.Engine.OEMCustomization.RemoveValue("DataSourcesProviderApplicationV3", "ProviderName");
            Console.WriteLine("Supported below " + ExampleProject.Device2Name + "." + ExampleProject.App2Name + ": " + factory.IsSupported(example.ProjectHandle, example.App2Guid));
            // App1 lies below PLC1, whose device identification has HideSetting set to 1 by
            // ExampleProject.BuildProject; App2 lies below PLC2, whose identification has no such
            // value.
            Console.WriteLine("Supported below " + ExampleProject.App1Path + " (target settings hide it): " + factory.IsSupported(example.ProjectHandle, example.App1Guid));
            string onNull;
            // Only ArgumentNullException is caught, and then its type name is printed instead of a
            // bool; any other exception leaves Offer.
            try { onNull = factory.AcceptsProviderSettings(null).ToString(); }
            catch (ArgumentNullException e) { onNull = e.GetType().Name; }
            // factory.Create() here builds an extra provider only to print its type name; Run
            // creates the one it uses separately.
            Console.WriteLine("Accepts its settings: " + factory.AcceptsProviderSettings(example.Settings)
                + ", other settings: " + factory.AcceptsProviderSettings(new ForeignSettings()) + ", null: " + onNull + "; creates " + factory.Create().GetType().Name);
        }

        /// <summary>
        /// The setting definition comes from the plug-in's TargetSettingsProvider. The as-cast
        /// gives null for another type, and the ?. chain then prints empty text instead of
        /// throwing. The value shown is PLC1's, read with false as the default.
        /// </summary>
        static void HideSetting()
        {
            var setting = ExampleProject.TargetSettingsProvider.GetSetting(ExampleProject.HideSetting) as PELTELOR.ElreVia.Core.TargetSettings.TargetSetting;
            Console.WriteLine("Target setting " + setting?.Path + ": default " + setting?.DefaultValue + ", add-on " + setting?.AddOn?.PackageName + " " + setting?.AddOn?.MinimumVersion
                + "; " + ExampleProject.Device1Name + " sets " + ExampleProject.TargetSettingsManager.Settings.GetTargetSettingsById(ExampleProject.Device1Ident).GetBoolValue(ExampleProject.HideSetting, false));
        }

        /// <summary>
        /// Browses App1 with fresh settings and prints the model. It then copies the model into the
        /// example's data source and prints what the provider reports from App1's additional browse
        /// infos. Finally it browses again with an extra false argument to show how eState is typed
        /// then.
        /// </summary>
        static void BrowseCurrentProject(ExampleProject example, Provider provider)
        {
            var settings = (Settings)provider.CreateSettings();
            settings.ApplicationPath = ExampleProject.App1Path;
            IDataModelInformation model = provider.Browse(settings, null, example.ProjectHandle, example.DataSourceGuid);
            Console.WriteLine("Browse " + provider.GetDynamicName(settings) + ":");
            Print(model, settings);
            // FillObject writes into example.DataSource, so example.Settings, which reads the data
            // source's provider settings, now reports the address infos counted below.
            model.FillObject(example.DataSource);
            Console.WriteLine("Address infos copied to the data source: " + example.Settings.AddressInfoCount
                + "; GVL.Speed: " + example.Settings.GetAddressInfo("GVL.Speed"));
            // AlarmConfig is the AlarmConfigInfo that ExampleProject registered for App1 with
            // AdditionalBrowseInfoProvider; ?. prints empty text when it has no transition info.
            var alarm = example.AlarmConfig.StateTransitionInfo;
            Console.WriteLine("Alarm config transition: active " + alarm?.ExprActive + ", historic " + alarm?.ExprHistoric
                + "; tasks " + string.Join(", ", provider.Tasks) + "; text lists " + string.Join(", ", provider.TextListsInfo)
                + "; images " + string.Join(", ", provider.ReferencedImages) + "; browse infos " + string.Join(", ", provider.AdditionalBrowseInfo));
            // This browse passes false as a further argument, which the label calls "without
            // enumeration support". First throws if no structured top-level variable has a member
            // named eState; in App1 that member is GVL.eState.
            model = provider.Browse(settings, null, example.ProjectHandle, example.DataSourceGuid, false);
            Console.WriteLine("Without enumeration support: eState : "
                + model.ToplevelVariables.Select(v => v.Type).OfType<IStructuredType2>().SelectMany(t => t.Members).First(m => m.Name == "eState").Type.Name);
        }

        /// <summary>
        /// Only null is replaced by example.OtherProjectPath; an empty string passes through, which
        /// Validate uses for its "without a path" case. application defaults to "Remote.RemoteApp".
        /// </summary>
        static Settings OtherSettings(Provider provider, ExampleProject example, string path = null, string application = ExampleProject.OtherApplicationPath)
        {
            var settings = (Settings)provider.CreateSettings();
            settings.ApplicationFromCurrentProject = false;
            settings.OtherProjectPath = path ?? example.OtherProjectPath;
            settings.ApplicationPath = application;
            return settings;
        }

        /// <summary>
        /// Browses the saved and closed project file, then two failing cases: a project file that
        /// does not exist and an application name absent from the project. It prints the variable
        /// counts and the recorded error or validation message.
        /// </summary>
        static void BrowseOtherProject(ExampleProject example, Provider provider)
        {
            Settings settings = OtherSettings(provider, example);
            string compileInfo = PELTELOR.ElreVia.Core.LanguageModel.LanguageModelManager.CompileInfoFileName(example.OtherAppGuid, ExampleProject.OtherApplicationPath, example.OtherProjectPath);
            // The substring keeps the text after the last backslash, so "a\b\c" gives "c"; with no
            // backslash, LastIndexOf returns -1 and the whole name is kept.
            Console.WriteLine("Browse " + provider.GetDynamicName(settings) + " (project file closed, compile info "
                + compileInfo.Substring(compileInfo.LastIndexOf('\\') + 1) + " written: " + File.Exists(compileInfo) + "):");
            Print(provider.Browse(settings, null, example.ProjectHandle, example.DataSourceGuid), settings);
            // Looking the path up after the browse shows the handle and attributes under which the
            // file is now open.
            var project = ExampleProject.Engine.Projects.Find(example.OtherProjectPath);
            Console.WriteLine("  (opened from its file as project " + project.Handle + ", " + string.Join(", ", project.Attributes) + ")");

            settings = OtherSettings(provider, example, Path.Combine(example.Directory, "Missing.project"));
            int count = provider.Browse(settings, null, example.ProjectHandle, example.DataSourceGuid).ToplevelVariables.Count();
            // The text comes from the last error recorded by the host's RecordingMessageService.
            RecordedErrorText("Missing project file: " + count + " variables", ExampleProject.MessageService.Errors.Last());
            settings = OtherSettings(provider, example, null, ExampleProject.OtherDeviceName + ".NoSuchApp");
            count = provider.Browse(settings, null, example.ProjectHandle, example.DataSourceGuid).ToplevelVariables.Count();
            // Single requires exactly one validation error here; tabs in the message become spaces
            // so the output stays on one line.
            provider.Validate(settings, example.ProjectHandle, example.DataSourceGuid, ProviderValidationType.Normal, out IEnumerable<IProviderSettingError> errors);
            Console.WriteLine("Application not in that project: " + count + " variables; " + errors.Single().Message.Replace("\t", " "));
        }

        /// <summary>
        /// Runs Check over settings built to reach one validation path each. The cases cover the
        /// current and the other project, a missing path, file or application, and a mismatched
        /// application guid. They also cover dynamic address derivation with and without a
        /// variable, an application path without compile info, and App2's properties without
        /// address.
        /// </summary>
        static void Validate(ExampleProject example, Provider provider)
        {
            var current = (Settings)provider.CreateSettings();
            current.ApplicationPath = ExampleProject.App1Path;
            Check(provider, example, "current project", current, ProviderValidationType.Normal);
            Check(provider, example, "current project, address proposal", current, ProviderValidationType.AddressProposal);
            Check(provider, example, "other project without a path", OtherSettings(provider, example, ""), ProviderValidationType.Normal);

            Settings other = OtherSettings(provider, example);
            other.ApplicationGuid = example.OtherAppGuid;
            Check(provider, example, "other project, address proposal", other, ProviderValidationType.AddressProposal);
            // A new random guid cannot equal OtherAppGuid, so this case differs from the one above
            // only in the stored application guid.
            other.ApplicationGuid = Guid.NewGuid();
            Check(provider, example, "other project, address proposal, another guid", other, ProviderValidationType.AddressProposal);
            Check(provider, example, "other project, address proposal, missing file",
                OtherSettings(provider, example, Path.Combine(example.Directory, "Missing.project")), ProviderValidationType.AddressProposal);
            // The error count is taken first, so an error is printed only if this Check added one;
            // otherwise Errors.Last would show an older error.
            int errors = ExampleProject.MessageService.Errors.Count;
            Check(provider, example, "other project, address proposal, missing application",
                OtherSettings(provider, example, null, ExampleProject.OtherDeviceName + ".NoSuchApp"), ProviderValidationType.AddressProposal);
            if (ExampleProject.MessageService.Errors.Count > errors)
                RecordedErrorText("    message", ExampleProject.MessageService.Errors.Last());

            // These settings have no application path; only the address derivation is set to
            // Dynamic, first without DynSettingVarName and then with "GVL.stConnection".
            var dynamic = (Settings)provider.CreateSettings();
            ((CommunicationObject)dynamic.Communication).AddressDerivationType = PlcCommAddressDerivation.Dynamic;
            Check(provider, example, "mouse action prompt, dynamic address without variable", dynamic, ProviderValidationType.MouseActionPrompt);
            ((CommunicationObject)dynamic.Communication).DynSettingVarName = "GVL.stConnection";
            Check(provider, example, "mouse action prompt, dynamic address with variable", dynamic, ProviderValidationType.MouseActionPrompt);

            var notCompiled = (Settings)provider.CreateSettings();
            // "PLC1.NotCompiled" names no object that ExampleProject builds.
            notCompiled.ApplicationPath = ExampleProject.Device1Name + ".NotCompiled";
            Check(provider, example, "application without compile info", notCompiled, ProviderValidationType.Normal);
            other = OtherSettings(provider, example);
            other.ApplicationGuid = example.OtherAppGuid;
            Check(provider, example, "other project, second update before synchronization, changed ids", other, ProviderValidationType.SecondUpdateBeforeSynchronization);
            var noAddress = (Settings)provider.CreateSettings();
            noAddress.ApplicationPath = ExampleProject.Device2Name + "." + ExampleProject.App2Name;
            // App2's GVL_App2 holds the properties Level and Levels, compiled with no data
            // location.
            Check(provider, example, "property without address (" + noAddress.ApplicationPath + ")", noAddress, ProviderValidationType.Normal);
        }

        /// <summary>
        /// Prints the result, then each error on its own indented line; an empty error list prints
        /// only the bool.
        /// </summary>
        static void Check(Provider provider, ExampleProject example, string label, Settings settings, ProviderValidationType type)
        {
            bool ok = provider.Validate(settings, example.ProjectHandle, example.DataSourceGuid, type, out IEnumerable<IProviderSettingError> errors);
            Console.WriteLine("Validate " + label + ": " + ok + string.Concat(errors.Select(e => "\n    error: " + e.Message.Replace("\t", " "))));
        }

        static void RecordedErrorText(string label, PELTELOR.ElreVia.Core.Messages.RecordedError error)
            => Console.WriteLine(label + "; message " + error.Key + ": " + error.Message);

        // Prints each top-level variable with its type, its members and their address infos.
        public static void Print(IDataModelInformation model, IAddressInfoProviderSettings settings)
        {
            // Members are printed only when the variable's type is an IStructuredType2; for any
            // other type the empty sequence skips the inner loop.
            foreach (IVariable top in model.ToplevelVariables)
            {
                Console.WriteLine("  " + top.Name + " : " + top.Type.Name + " (" + top.Type.Size + " bytes)");
                // Address infos are looked up by "top.member", such as "GVL.Speed"; a null result
                // prints "none".
                foreach (IVariable member in (top.Type as IStructuredType2)?.Members ?? Enumerable.Empty<IVariable>())
                    Console.WriteLine("    " + member.Name + " : " + Describe(member.Type) + (member.ImplicitlyAdded ? ", implicit" : "")
                        + "\n      address " + (settings.GetAddressInfo(top.Name + "." + member.Name)?.ToString() ?? "none"));
            }
            Console.WriteLine("  data types: " + string.Join(", ", model.DataTypes.Select(t => t.Name)));
        }

        /// <summary>
        /// Pattern cases are tried top to bottom, so a type that implements several of these
        /// interfaces is described by the first case that matches; any other type gets only its
        /// name and size.
        /// </summary>
        static string Describe(IDataType type)
        {
            switch (type)
            {
                case IEnumerationType e:
                    return e.Name + " (enumeration of " + e.BaseTypeName + ", " + e.Size + " bytes: " + string.Join(", ", e.Enumerations.Select(v => v.Name + " = " + v.Value)) + ")";
                case IArrayType a:
                    return a.Name + " (" + a.Size + " bytes, " + a.MemberCount + " elements of " + a.Base.Name + ")";
                case IStructuredType2 s:
                    // A base name is appended only when it is non-empty, as for a type derived the
                    // way ST_Motor is.
                    return s.Name + " (" + s.Size + " bytes" + (string.IsNullOrEmpty(s.BaseTypeName) ? "" : ", base " + s.BaseTypeName)
                        + ": " + string.Join(", ", s.Members.Select(m => m.Name + " : " + m.Type.Name)) + ")";
                default:
                    return type.Name + " (" + type.Size + " bytes)";
            }
        }

        // Settings of another provider, which this factory does not accept.
        class ForeignSettings : IProviderSettings
        {
            /// <summary>
            /// Returns false for every feature; the class serves only as an IProviderSettings that
            /// this provider did not create.
            /// </summary>
            public bool SupportsFeature(EFeatures feature) => false;
        }
    }
}
