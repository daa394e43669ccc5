/*
 * Prepares the host side that the example runs against. Start runs once per process under a lock:
 * it sets the language model manager's plug-in version and the compiler version, then starts the
 * system instances found in the provider's assembly. Create makes a fresh directory and builds two
 * projects. First comes the other project, compiled, saved to Other.project and closed. Then comes
 * the primary project with PLC1/App1 and PLC2/App2 compiled into the language model, plus a data
 * source below App2 that reads App1. Host services are resolved from the component registry on
 * every property read, and Scalar, Str, WStr and Var build the compiled layouts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DataSourcesObject;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using Registry = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace Example
{
    /// <summary>
    /// The host's part: starts the plug-in as the IDE does and builds the example projects in the
    /// host stand-in. Start() runs once per process; Create() builds a new pair of projects each call.
    /// </summary>
    public class ExampleProject
    {
        /// <summary>
        /// Passed to SetPlugInVersion in Start.
        /// </summary>
        public static readonly Guid LanguageModelMgrPlugIn = new Guid("{F0B1693D-58CA-4ef3-A79F-D3CB923FF030}");
        /// <summary>
        /// The target setting path that BuildProject writes for Device1Ident and that Browse reads
        /// back as a bool.
        /// </summary>
        public const string HideSetting = @"datasources\hideapplicationV3driver";
        public const string Device1Name = "PLC1", App1Name = "App1", Device2Name = "PLC2", App2Name = "App2";
        public const string OtherDeviceName = "Remote", OtherAppName = "RemoteApp", DataSourceName = "AppV3Source";
        /// <summary>
        /// Constant concatenation: App1Path is "PLC1.App1" and OtherApplicationPath is
        /// "Remote.RemoteApp", each a device name and an application name joined by a dot.
        /// </summary>
        public const string App1Path = Device1Name + "." + App1Name, OtherApplicationPath = OtherDeviceName + "." + OtherAppName;
        // Device 1's identification has target settings that hide the provider; device 2's don't.
        public static readonly DeviceIdent Device1Ident = new DeviceIdent(4096, "0000 0001", "3.5.18.0");
        /// <summary>
        /// The Remote device in the other project reuses Device2Ident as well.
        /// </summary>
        public static readonly DeviceIdent Device2Ident = new DeviceIdent(4096, "0000 0002", "3.5.18.0");
        /// <summary>
        /// The key under which BuildProject registers a Gateway in Online.Gateways; Device1's
        /// communication settings name the same key.
        /// </summary>
        public static readonly Guid Gateway1 = new Guid("{1D0E2C3B-4A59-4687-9B8C-0A1B2C3D4E5F}");

        /// <summary>
        /// s_lock serialises Start so that concurrent callers run the setup at most once; s_started
        /// is read and written only inside the lock.
        /// </summary>
        static readonly object s_lock = new object();
        static bool s_started;

        // The stand-in's shared host services.
        public static HostEngine Engine => (HostEngine)Registry.Singleton.Shared<IEngine9>();
        public static ObjectManager Objects => (ObjectManager)Registry.Singleton.Shared<IObjectManager>();
        public static LanguageModelManager LanguageModel => (LanguageModelManager)Registry.Singleton.Shared<ILanguageModelManager15>();
        public static TargetSettingsManager TargetSettingsManager => (TargetSettingsManager)Registry.Singleton.Shared<ITargetSettingsManager>();
        public static HostTargetSettingsProvider TargetSettingsProvider => (HostTargetSettingsProvider)Registry.Singleton.Shared<ITargetSettingsProvider>();
        public static RecordingMessageStorage MessageStorage => (RecordingMessageStorage)Registry.Singleton.Shared<IMessageStorage>();
        /// <summary>
        /// Returned as the interface; Generation compares the keys of compiler messages against it.
        /// </summary>
        public static IMessageCategory CompilerCategory => Registry.Singleton.Shared<IMessageCategory>();
        public static RecordingMessageService MessageService => (RecordingMessageService)Registry.Singleton.Shared<IMessageServiceWithKeys>();
        public static OnlineManager Online => (OnlineManager)Registry.Singleton.Shared<IOnlineManager>();
        public static ObjectGuidHidingAdorner HidingAdorner => (ObjectGuidHidingAdorner)Registry.Singleton.Shared<IHiddenObjectAdorner>();
        public static CompilerVersionManager CompilerVersion => (CompilerVersionManager)Registry.Singleton.Shared<ICompilerVersionManager6>();
        /// <summary>
        /// Null until Start has run.
        /// </summary>
        public static IList<ISystemInstanceRequiresInitialization> SystemInstances { get; private set; }

        /// <summary>
        /// The host start, once per process: the language model manager's version, then the plug-in's
        /// system instances (EventWatcher, TargetSettingsProvider) created and initialized as the IDE does.
        /// </summary>
        public static void Start()
        {
            lock (s_lock)
            {
                if (s_started)
                    return;
                // Both versions are set before the system instances start, so any instance that
                // reads them during initialization sees 3.5.18.0.
                ComponentManager.Singleton.SetPlugInVersion(LanguageModelMgrPlugIn, new Version(3, 5, 18, 0));
                CompilerVersion.CompilerVersion = new Version(3, 5, 18, 0);
                SystemInstances = ComponentManager.Singleton.StartSystemInstances(typeof(Provider).Assembly);
                // Set only after every step has returned, so if one step throws, the next call to
                // Start runs the whole setup again.
                s_started = true;
            }
        }

        // The primary project with PLC1 (App1, compiled) and PLC2 (App2 with the data source reading App1).
        public IProject Project { get; private set; }
        /// <summary>
        /// Valid only after Create, because Project is null until BuildProject sets it.
        /// </summary>
        public int ProjectHandle => Project.Handle;
        /// <summary>
        /// Filled with the guids that AddObject returns during the builds; they are Guid.Empty
        /// until then.
        /// </summary>
        public Guid Device1Guid, PlcLogic1Guid, App1Guid, Device2Guid, PlcLogic2Guid, App2Guid, DataSourcesGuid, DataSourceGuid;
        public PlcDevice Device1 { get; private set; }
        public PlcDevice Device2 { get; private set; }
        public DataSource DataSource { get; private set; }
        /// <summary>
        /// Casts the data source's provider settings to Settings on every read; Browse and
        /// Generation read and change the data source's settings through this property.
        /// </summary>
        public Settings Settings => (Settings)DataSource.ProviderSettings;
        public CompileContext App1Context { get; private set; }
        public CompileContext App2Context { get; private set; }
        public AlarmConfigInfo AlarmConfig { get; private set; }

        // The other project, saved to a file with its compile info and closed again.
        public string Directory { get; private set; }
        public string OtherProjectPath { get; private set; }
        public Guid OtherDeviceGuid, OtherAppGuid;
        public CompileContext OtherAppContext { get; private set; }

        /// <summary>
        /// Builds the other project (saved to a file in directory, a new temporary one by default) and
        /// then the primary project, compiling the applications into the stand-in.
        /// </summary>
        public static ExampleProject Create(string directory = null)
        {
            // The default directory is the temp folder plus "ElreViaExample" plus a new guid
            // written as 32 hex digits ("N" format), so each call gets its own folder.
            // CreateDirectory does nothing if the folder already exists.
            var p = new ExampleProject();
            p.Directory = directory ?? Path.Combine(Path.GetTempPath(), "ElreViaExample", Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(p.Directory);
            // The other project is built first; BuildProject then makes its own project primary,
            // and it stays primary after Create returns.
            p.BuildOtherProject();
            p.BuildProject();
            return p;
        }

        /// <summary>
        /// Builds Remote, then Plc Logic, then RemoteApp in a project tied to OtherProjectPath, and
        /// compiles a GVL_Remote layout for RemoteApp. It then saves the project and closes it, so
        /// a later browse has to open it from the file.
        /// </summary>
        void BuildOtherProject()
        {
            OtherProjectPath = Path.Combine(Directory, "Other.project");
            Project other = Engine.Projects.CreateProject(OtherProjectPath);
            Engine.Projects.PrimaryProject = other;
            var device = new PlcDevice { DeviceIdentification = Device2Ident };
            device.CommunicationSettings.Address = "0301.2002";
            device.CommunicationSettings.ScanInformation = new ScanInformation { DeviceName = "Remote-Node", TargetID = "0000 0002", TargetType = "4096", TargetVersion = "3.5.18.0" };
            // Guid.Empty as the parent places the device at the project's top level; each later
            // AddObject takes the guid returned before it as its parent.
            OtherDeviceGuid = Objects.AddObject(other.Handle, Guid.Empty, OtherDeviceName, device, new DeviceProperty(Device2Ident));
            Guid logic = Objects.AddObject(other.Handle, OtherDeviceGuid, "Plc Logic", new PlcLogic());
            OtherAppGuid = Objects.AddObject(other.Handle, logic, OtherAppName, new PlcApplication());

            // PointerSize is 4 here, against 8 for App1.
            var c = OtherAppContext = new CompileContext { ApplicationGuid = OtherAppGuid, PointerSize = 4 };
            var gvl = c.Add(new CompiledSignature("GVL_Remote", Operator.GlobalVariableList, 40));
            // nLevel is a 4-byte DINT at 0x200, so sName follows at 0x204 with 11 bytes for
            // Str(10); wsLabel starts at 0x210 with 26 bytes for WStr(12).
            gvl.Add(Var("nLevel", Scalar(TypeClass.DINT), 0x200));
            gvl.Add(Var("sName", Str(10), 0x204));
            gvl.Add(Var("wsLabel", WStr(12), 0x210));
            // Compiled before the save and close; Browse later checks whether the compile info
            // file for this application exists.
            LanguageModel.Compile(other.Handle, OtherAppGuid, c);
            Engine.Projects.SaveProject(other);
            other.Close();
        }

        /// <summary>
        /// Builds the primary project in memory with no path. PLC1 gets a hiding target setting and
        /// a gateway that caches its address, and PLC2 gets App2; the data source is added only
        /// after both applications are compiled.
        /// </summary>
        void BuildProject()
        {
            Project project = Engine.Projects.CreateProject();
            Project = project;
            Engine.Projects.PrimaryProject = project;
            int h = project.Handle;

            Device1 = new PlcDevice { DeviceIdentification = Device1Ident };
            Device1.CommunicationSettings.Address = "0301.1001";
            // Gateway1 links PLC1 to the gateway registered below, whose cached device has the
            // same address "0301.1001" and node name "PLC1-Node".
            Device1.CommunicationSettings.Gateway = Gateway1;
            Device1.CommunicationSettings.Name = "PLC1-Node";
            Device1.CommunicationSettings.ScanInformation = new ScanInformation
            {
                DeviceName = "PLC1-Node", TargetID = "0000 0001", TargetVersion = "3.5.18.0", TargetType = "4096", TargetName = "Demo PLC"
            };
            Device1Guid = Objects.AddObject(h, Guid.Empty, Device1Name, Device1, new DeviceProperty(Device1Ident));
            PlcLogic1Guid = Objects.AddObject(h, Device1Guid, "Plc Logic", new PlcLogic());
            App1Guid = Objects.AddObject(h, PlcLogic1Guid, App1Name, new PlcApplication());

            Device2 = new PlcDevice { DeviceIdentification = Device2Ident };
            Device2.CommunicationSettings.Address = "0301.1002";
            Device2Guid = Objects.AddObject(h, Guid.Empty, Device2Name, Device2, new DeviceProperty(Device2Ident));
            PlcLogic2Guid = Objects.AddObject(h, Device2Guid, "Plc Logic", new PlcLogic());
            App2Guid = Objects.AddObject(h, PlcLogic2Guid, App2Name, new PlcApplication());

            // This is the value that Browse prints for PLC1, and it comes before the IsSupported
            // check on App1 that Browse labels as hidden.
            TargetSettingsManager.Settings.SetValue(Device1Ident, HideSetting, 1);
            var gateway = new Gateway();
            gateway.CachedDevices.Add(new TargetDescription { Address = "0301.1001", Name = "PLC1-Node", Ident = { Version = 0x03051200 } });
            Online.Gateways[Gateway1] = gateway;

            // The context is kept in App1Context because Generation later changes its ids and
            // compiles it again.
            App1Context = BuildApp1Context();
            AlarmConfig = new AlarmConfigInfo { Name = "AlarmConfig" };
            // App1's browse infos are registered before App1 is compiled; Browse later prints the
            // alarm config, tasks, text lists, images and browse infos that the provider reports.
            AdditionalBrowseInfoProvider.SetBrowseInfo(App1Guid, new AdditionalBrowseInfoSet
            {
                AlarmConfigInfos = new IAlarmConfigInfo[] { AlarmConfig },
                AdditionalBrowseInfos = new IAdditionalBrowseInfo[] { new BrowseInfoItem { Name = "AlarmClasses" } },
                AlarmConfigTextListInfos = new IAlarmConfigTextListInfo[] { new BrowseInfoItem { Name = "AlarmTexts" } },
                ImagePoolInfos = new IImagePoolInfo[] { new BrowseInfoItem { Name = "AlarmImages" } },
                TaskDescriptions = new ITaskDescription[] { new BrowseInfoItem { Name = "MainTask" } },
            });
            LanguageModel.Compile(h, App1Guid, App1Context);
            App2Context = new CompileContext { ApplicationGuid = App2Guid, PointerSize = 4 };
            // Properties (a scalar and an array) whose memory the compiler gave no location: the builder finds no address for them.
            App2Context.Add(new CompiledSignature("GVL_App2", Operator.GlobalVariableList, 6)).Add(Var("iLocal", Scalar(TypeClass.INT), 0))
                .Add(new CompiledVariable("Level", Scalar(TypeClass.DINT)).SetAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
                .Add(new CompiledVariable("Levels", new CompiledArrayType(Scalar(TypeClass.DINT), new CompiledArrayDimension(0, 3))).SetAttribute(CompileAttributes.ATTRIBUTE_PROPERTY));
            // App2 is compiled before the data source exists; Generation compiles App2 again once
            // the data source is below it.
            LanguageModel.Compile(h, App2Guid, App2Context);

            // The data source is inserted after the build, as a user would: it reads App1 of this project.
            DataSourcesGuid = Objects.AddObject(h, App2Guid, "Data Sources", new DataSourcesFolder());
            // A ProviderFactory is constructed directly rather than found by its guid; the
            // CreateSettings of its provider gives the data source's settings.
            var settings = (Settings)new ProviderFactory().Create().CreateSettings();
            settings.ApplicationPath = App1Path;
            // Both path and guid are set here, unlike the settings that Browse creates, which set
            // only the path.
            settings.ApplicationGuid = App1Guid;
            DataSource = new DataSource { ProviderSettings = settings };
            // The data source sits in the Data Sources folder under App2, so it lives in a
            // different application from the one it reads.
            DataSourceGuid = Objects.AddObject(h, DataSourcesGuid, DataSourceName, DataSource);
        }

        /// <summary>App1: GVLs with scalars, a string, an array, a derived structure, an enumeration,
        /// a pointer and a property; a task; AlarmGlobals; and lists that the browse leaves out.</summary>
        CompileContext BuildApp1Context()
        {
            // PointerSize 8 matches the 8-byte pointer pValue below.
            var c = new CompileContext { ApplicationGuid = App1Guid, PointerSize = 8 };
            var stBase = c.Add(new CompiledSignature("ST_Base", Operator.Struct, 4));
            // Structure members use area 0 with offsets inside the structure; global variables
            // take Var's default area 1.
            stBase.Add(Var("id", Scalar(TypeClass.UDINT), 0, 0));
            // ST_Motor derives from ST_Base through BaseSignatureId, and its own members start at
            // offset 4, after the base's 4-byte id.
            var stMotor = c.Add(new CompiledSignature("ST_Motor", Operator.Struct, 12) { BaseSignatureId = stBase.Id });
            stMotor.Add(Var("speed", Scalar(TypeClass.REAL), 4, 0)).Add(Var("running", Scalar(TypeClass.BOOL), 8, 0));
            var eState = c.Add(new CompiledSignature("E_State", Operator.Enum, 2));
            string[] states = { "Idle", "Running", "Failed" };
            // Enumerators get the initial value i * 10: Idle = 0, Running = 10, Failed = 20.
            for (int i = 0; i < states.Length; i++)
                eState.Add(new CompiledVariable(states[i], Scalar(TypeClass.INT)) { Initial = new LiteralValue((long)i * 10) });

            // The offsets follow the type sizes: iCounter at 0 (2 bytes), bEnable at 2,
            // rTemperature at 4 (4 bytes), sMessage at 8 as STRING(20) of 21 bytes, aValues at 30
            // as ten INTs of 20 bytes, stMotor at 52 (12 bytes) and eState at 64.
            var gvl = c.Add(new CompiledSignature("GVL", Operator.GlobalVariableList, 72));
            gvl.Add(Var("iCounter", Scalar(TypeClass.INT), 0));
            gvl.Add(Var("bEnable", Scalar(TypeClass.BOOL), 2));
            gvl.Add(Var("rTemperature", Scalar(TypeClass.REAL), 4));
            gvl.Add(Var("sMessage", Str(20), 8));
            gvl.Add(Var("aValues", new CompiledArrayType(Scalar(TypeClass.INT), new CompiledArrayDimension(0, 9)), 30));
            gvl.Add(Var("stMotor", new CompiledUserdefType("ST_Motor", stMotor.Id), 52));
            gvl.Add(Var("eState", new CompiledEnumType("E_State", eState.Id, Scalar(TypeClass.INT)), 64));
            gvl.Add(Var("pValue", CompiledType.Pointer(Scalar(TypeClass.DINT), 8), 66));
            // Speed is a property with no data location, carrying the monitoring attribute "call";
            // its accessors below carry locations in area 2 at 0x100 and 0x140.
            gvl.Add(new CompiledVariable("Speed", Scalar(TypeClass.REAL)).SetAttribute(CompileAttributes.ATTRIBUTE_PROPERTY).SetAttribute(CompileAttributes.ATTRIBUTE_MONITORING, "call"));
            gvl.SubSignatureList.Add(new CompiledSignature("__GETSpeed", Operator.Function) { FPDataLocation = new CompiledDataLocation(2, 0x100) });
            gvl.SubSignatureList.Add(new CompiledSignature("__SETSpeed", Operator.Function) { FPDataLocation = new CompiledDataLocation(2, 0x140) });
            // xHidden is placed explicitly at offset 70 and flagged HiddenVariable; __internal,
            // next to it, has a name starting with "__".
            gvl.Add(new CompiledVariable("xHidden", Scalar(TypeClass.BOOL), new CompiledDataLocation(1, 70)) { Flags = VarFlag.HiddenVariable });
            gvl.Add(Var("__internal", Scalar(TypeClass.BOOL), 71));

            c.Add(new CompiledSignature("MainTask", Operator.Task, 4)).Add(Var("cycleCount", Scalar(TypeClass.UDINT), 80));
            // AlarmGlobals carries the AlarmManager library path. Two of its variables have a
            // "symbol" attribute, "read" and "READ", which differ only in case, and nInternal has
            // none.
            var alarms = c.Add(new CompiledSignature("AlarmGlobals", Operator.GlobalVariableList, 8) { LibraryPath = "AlarmManager, 3.5.18.0" });
            alarms.Add(Var("bAlarmActive", Scalar(TypeClass.BOOL), 96).SetAttribute("symbol", "read"));
            alarms.Add(Var("nAlarmCount", Scalar(TypeClass.INT), 98).SetAttribute("symbol", "READ"));
            alarms.Add(Var("nInternal", Scalar(TypeClass.DINT), 100));

            // Left out by the browse: hidden, "__", "hide", a library list, only base-type base vars.
            c.Add(new CompiledSignature("GVL_Hidden", Operator.GlobalVariableList, 2) { HidingFlags = GUIHidingFlags.Hidden }).Add(Var("iHidden", Scalar(TypeClass.INT), 110));
            c.Add(new CompiledSignature("__GVL_Internal", Operator.GlobalVariableList, 2)).Add(Var("iInternal", Scalar(TypeClass.INT), 112));
            var hide = c.Add(new CompiledSignature("GVL_Hide", Operator.GlobalVariableList, 2));
            hide.Attributes.Add("hide");
            hide.Add(Var("iHide", Scalar(TypeClass.INT), 114));
            c.Add(new CompiledSignature("GVL_Lib", Operator.GlobalVariableList, 2) { LibraryPath = "Util, 3.5.0.0" }).Add(Var("iLib", Scalar(TypeClass.INT), 116));
            var baseOnly = c.Add(new CompiledSignature("GVL_BaseVars", Operator.GlobalVariableList, 4));
            // iBase is this list's only variable and is flagged BaseVar.
            baseOnly.Add(new CompiledVariable("iBase", Scalar(TypeClass.INT), new CompiledDataLocation(1, 118)) { Flags = VarFlag.BaseVar });
            return c;
        }

        // Small makers of compiled types and variables, as the host's compiler would produce them.
        public static CompiledType Scalar(TypeClass c)
        {
            // Sizes are 1 byte for BOOL, BYTE, SINT and USINT, 2 for INT, UINT and WORD, and 8 for
            // LINT, ULINT, LWORD, LREAL and LTIME. Every other class, such as DINT, UDINT or REAL,
            // gets 4. The type name is the class name, such as "DINT".
            int size = c == TypeClass.BOOL || c == TypeClass.BYTE || c == TypeClass.SINT || c == TypeClass.USINT ? 1
                : c == TypeClass.INT || c == TypeClass.UINT || c == TypeClass.WORD ? 2
                : c == TypeClass.LINT || c == TypeClass.ULINT || c == TypeClass.LWORD || c == TypeClass.LREAL || c == TypeClass.LTIME ? 8 : 4;
            return new CompiledType(c, c.ToString(), size);
        }

        /// <summary>
        /// Str(20) gives "STRING(20)" of 21 bytes; WStr(12) below gives "WSTRING(12)" of 2 * 12 + 2
        /// = 26 bytes.
        /// </summary>
        public static CompiledType Str(int length) => new CompiledType(TypeClass.STRING, "STRING(" + length + ")", length + 1);
        public static CompiledType WStr(int length) => new CompiledType(TypeClass.WSTRING, "WSTRING(" + length + ")", 2 * length + 2);

        /// <summary>
        /// area defaults to 1, and structure members pass 0.
        /// </summary>
        public static CompiledVariable Var(string name, IType type, int offset, int area = 1)
            => new CompiledVariable(name, type, new CompiledDataLocation(area, offset));
    }
}
