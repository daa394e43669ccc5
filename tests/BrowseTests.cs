/*
 * Runs the application data-source provider against example projects and checks the data model it
 * builds and the address information it records in its settings. Each test first calls Start and
 * Create to get a fresh example project; the builder tests then compile App1 from hand-made
 * signatures through BrowseApp1, browse it and inspect the model. Browse fills the Settings it is
 * given (address infos, download ids, pointer size), so the tests read results both from the
 * returned model and from those settings. MessageService is read without being reset, so its error
 * list may already hold entries when a test starts.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using Xunit;
using static Example.ExampleProject;
using IVariable = PELTELOR.ElreVia.DataSourcesObject.Provider.IVariable;
using IArrayType = PELTELOR.ElreVia.DataSourcesObject.Provider.IArrayType;

namespace Tests
{
    public class BrowseTests
    {
        [Fact]
        public void BrowsesTheApplicationOfTheCurrentProject()
        {
            // Start must run before Create; each test builds its own example project, so no model
            // or settings carry over between tests.
            Start();
            var example = Create();
            // The provider is reached through the factory here, and created directly in the other
            // tests.
            var provider = (Provider)Browse.FindFactory().Create();
            var settings = (Settings)provider.CreateSettings();
            settings.ApplicationPath = App1Path;

            // The current project's handle and data-source guid are passed even though
            // ApplicationPath alone selects the application.
            IDataModelInformation model = provider.Browse(settings, null, example.ProjectHandle, example.DataSourceGuid);

            Assert.Equal(new[] { "GVL", "MainTask", "AlarmGlobals" }, model.ToplevelVariables.Select(v => v.Name));
            Assert.Equal(new[] { "iCounter", "bEnable", "rTemperature", "sMessage", "aValues", "stMotor", "eState", "pValue", "Speed" },
                Members(model, "GVL").Select(m => m.Name));
            // The lookup uses the lowercase "gvl" for the list named "GVL", so the test expects
            // the address-info key to match without regard to case.
            var counter = Assert.IsAssignableFrom<IAbsoluteAddressInfo>(settings.GetAddressInfo("gvl.iCounter"));
            // The address info of iCounter is expected at area 1, offset 0, with a size of 2
            // bytes.
            Assert.Equal((1, 0, 2), (counter.Area, counter.Offset, counter.Size));
            Assert.Equal((example.App1Context.CodeId, example.App1Context.DataId), (settings.DownloadIds.CodeGuid, settings.DownloadIds.DataGuid));
            Assert.Equal(8, settings.PointerSize);

            // FillObject moves the browse result into the data-source object; Assert.Same on the
            // next lines checks that the object's settings hold the very same address-info
            // instances, not copies.
            model.FillObject(example.DataSource);
            Assert.Equal(settings.AddressInfoCount, example.Settings.AddressInfoCount);
            Assert.Same(settings.GetAddressInfo("GVL.Speed"), example.Settings.GetAddressInfo("GVL.Speed"));
            // The alarm configuration is expected to get an AppV3TrasnsitionInfo after FillObject.
            Assert.IsType<AppV3TrasnsitionInfo>(example.AlarmConfig.StateTransitionInfo);
            // The provider is also expected to expose exactly one task, text list, referenced
            // image list and additional browse entry, each identified here by its ToString text.
            Assert.Equal("MainTask", provider.Tasks.Single().ToString());
            Assert.Equal("AlarmTexts", provider.TextListsInfo.Single().ToString());
            Assert.Equal("AlarmImages", provider.ReferencedImages.Single().ToString());
            Assert.Equal("AlarmClasses", provider.AdditionalBrowseInfo.Single().ToString());
        }

        [Fact]
        public void BrowsesTheApplicationOfASavedProject()
        {
            Start();
            var example = Create();
            var provider = new Provider();
            var settings = (Settings)provider.CreateSettings();
            // Turning ApplicationFromCurrentProject off makes Browse open OtherProjectPath;
            // ApplicationPath is then resolved inside that project.
            settings.ApplicationFromCurrentProject = false;
            settings.OtherProjectPath = example.OtherProjectPath;
            settings.ApplicationPath = OtherApplicationPath;
            // The other project starts closed, so the browse has to open it itself; afterwards it
            // is open with only the ReadOnly attribute.
            Assert.False(Engine.Projects.Find(example.OtherProjectPath).IsOpen);

            IDataModelInformation model = provider.Browse(settings, null, example.ProjectHandle, example.DataSourceGuid);

            Assert.Equal(new[] { "nLevel", "sName", "wsLabel" }, Members(model, "GVL_Remote").Select(m => m.Name));
            Assert.Equal(example.OtherAppContext.CodeId, settings.DownloadIds.CodeGuid);
            Assert.NotNull(settings.GetAddressInfo("GVL_Remote.sName"));
            Project project = Engine.Projects.Find(example.OtherProjectPath);
            Assert.True(project.IsOpen);
            Assert.Equal(new[] { ProjectAttributes.ReadOnly }, project.Attributes);

            // The error count is taken first because MessageService is not reset; Skip(errors)
            // then looks only at the errors this browse adds.
            int errors = MessageService.Errors.Count;
            settings.OtherProjectPath = Path.Combine(example.Directory, "Missing.project");
            // A project file that does not exist gives an empty model instead of an exception,
            // with exactly one new error keyed "ProjectFileNotFoundError".
            Assert.Empty(provider.Browse(settings, null, example.ProjectHandle, example.DataSourceGuid).ToplevelVariables);
            Assert.Equal("ProjectFileNotFoundError", MessageService.Errors.Skip(errors).Single().Key);

            settings.OtherProjectPath = example.OtherProjectPath;
            // The project is found, but the application path names no compiled application, so the
            // builder reports NoCompileContext and the model stays empty.
            settings.ApplicationPath = OtherDeviceName + ".NoSuchApp";
            var builder = (ApplicationV3DataModelBuilder)provider.Browse(settings, null, example.ProjectHandle, example.DataSourceGuid);
            Assert.Empty(builder.ToplevelVariables);
            Assert.Equal(ApplicationV3DataModelBuilderError.NoCompileContext, builder.Error);
        }

        // Another project's application below a device of a hidden type and a device hidden by an adorner, found by its visible path.
        [Fact]
        public void OtherProject_HiddenDevicesAreLeftOutOfTheApplicationPath()
        {
            Start();
            var example = Create();
            string path = Path.Combine(example.Directory, "Hidden.project");
            // The tree built below is Line (PlcDevice), Coupler (HiddenPlcDevice), Shadow
            // (PlcDevice hidden through the adorner by its guid), Plc Logic (PlcLogic) and Pump
            // (PlcApplication).
            Project other = Engine.Projects.CreateProject(path);
            // The new project is primary only while it is built and compiled; the example project
            // is made primary again before browsing.
            Engine.Projects.PrimaryProject = other;
            Guid line = Objects.AddObject(other.Handle, Guid.Empty, "Line", new PlcDevice());
            Guid shadow = Objects.AddObject(other.Handle, Objects.AddObject(other.Handle, line, "Coupler", new HiddenPlcDevice()), "Shadow", new PlcDevice());
            HidingAdorner.HiddenObjects.Add(shadow);
            Guid pump = Objects.AddObject(other.Handle, Objects.AddObject(other.Handle, shadow, "Plc Logic", new PlcLogic()), "Pump", new PlcApplication());
            // A pointer size of 4 is used here, unlike the 8 that BrowseApp1 compiles with.
            var context = new CompileContext { ApplicationGuid = pump, PointerSize = 4 };
            context.Add(new CompiledSignature("GVL_Pump", Operator.GlobalVariableList, 4)).Add(Var("nFlow", Scalar(TypeClass.DINT), 0));
            LanguageModel.Compile(other.Handle, pump, context);
            // Saving and closing the project forces Browse to load it from the file, as with any
            // other saved project.
            Engine.Projects.SaveProject(other);
            other.Close();
            Engine.Projects.PrimaryProject = example.Project;
            // "Line.Pump" names only the visible objects: Coupler, Shadow and the Plc Logic node
            // are all skipped, so this path must still find Pump.
            var settings = new Settings { ApplicationFromCurrentProject = false, OtherProjectPath = path, ApplicationPath = "Line.Pump" };

            IDataModelInformation model = new Provider().Browse(settings, null, example.ProjectHandle, example.DataSourceGuid);

            Assert.Equal(new[] { "nFlow" }, Members(model, "GVL_Pump").Select(m => m.Name));
            // The download ids have to come from the context compiled for Pump, which shows the
            // right application was found.
            Assert.Equal(context.CodeId, settings.DownloadIds.CodeGuid);
        }

        [Fact]
        public void Builder_NamesAndSizesStringsArraysAndPointers()
        {
            (Settings settings, IDataModelInformation model) = BrowseApp1(c =>
            {
                var pair = c.Add(new CompiledSignature("ST_Pair", Operator.Struct, 4));
                pair.Add(Var("a", Scalar(TypeClass.INT), 0, 0)).Add(Var("b", Scalar(TypeClass.INT), 2, 0));
                var gvl = c.Add(new CompiledSignature("GVL", Operator.GlobalVariableList, 100));
                // A STRING(20) takes 21 bytes and a WSTRING(12) takes (12 + 1) * 2 = 26 bytes, as
                // the asserts below expect.
                gvl.Add(Var("s", Str(20), 0));
                gvl.Add(Var("ws", WStr(12), 22));
                // [1..3, 0..4] has 3 * 5 = 15 elements of 2-byte INT, so 30 bytes.
                gvl.Add(Var("aGrid", new CompiledArrayType(Scalar(TypeClass.INT), new CompiledArrayDimension(1, 3), new CompiledArrayDimension(0, 4)), 48));
                // Two ST_Pair elements of 4 bytes each give 8 bytes.
                gvl.Add(Var("aPairs", new CompiledArrayType(new CompiledUserdefType("ST_Pair", pair.Id), new CompiledArrayDimension(0, 1)), 80));
                // An outer array of 2 elements holding inner arrays of 3 INTs gives 2 * 3 * 2 = 12
                // bytes.
                gvl.Add(Var("aNested", new CompiledArrayType(new CompiledArrayType(Scalar(TypeClass.INT), new CompiledArrayDimension(0, 2)), new CompiledArrayDimension(0, 1)), 88));
                // Two 8-byte pointers give 16 bytes.
                gvl.Add(Var("aPointers", new CompiledArrayType(CompiledType.Pointer(Scalar(TypeClass.LREAL), 8), new CompiledArrayDimension(0, 1)), 100));
                // An array of methods is expected to be left out entirely; it is the one name
                // missing from the expected member list.
                gvl.Add(Var("aMethods", new CompiledArrayType(new CompiledType(TypeClass.Method, "M", 0), new CompiledArrayDimension(0, 1)), 108));
                // The pointer member is expected to appear with the type name LREAL and a size of
                // 8.
                gvl.Add(Var("pReal", CompiledType.Pointer(Scalar(TypeClass.LREAL), 8), 112));
            });
            IVariable[] members = Members(model, "GVL");

            Assert.Equal(new[] { "s", "ws", "aGrid", "aPairs", "aNested", "aPointers", "pReal" }, members.Select(m => m.Name));
            Assert.Equal(("STRING(20)", 21), NameAndSize(members[0].Type));
            Assert.Equal(("WSTRING(12)", 26), NameAndSize(members[1].Type));
            var grid = (IArrayType)members[2].Type;
            Assert.Equal(("ARRAY [1..3, 0..4] OF INT", 30, 15), (grid.Name, grid.Size, grid.MemberCount));
            Assert.Equal(new[] { 3, 5 }, grid.Dimensions.Select(d => d.Elements));
            var pairs = (IArrayType)members[3].Type;
            Assert.Equal(("ARRAY [0..1] OF ST_Pair", 8), (pairs.Name, pairs.Size));
            // The struct element type keeps its own members, so a and b are reachable through the
            // array's Base.
            Assert.Equal(new[] { "a", "b" }, ((IStructuredType2)pairs.Base).Members.Select(m => m.Name));
            Assert.Equal(("ARRAY [0..1] OF ARRAY [0..2] OF INT", 12), NameAndSize(members[4].Type));
            Assert.Equal(("ARRAY [0..1] OF POINTER TO LREAL", 16), NameAndSize(members[5].Type));
            Assert.Equal(("LREAL", 8), NameAndSize(members[6].Type));
            Assert.Equal(8, ((IAbsoluteAddressInfo)settings.GetAddressInfo("GVL.pReal")).Size);
            Assert.Equal(30, ((IAbsoluteAddressInfo)settings.GetAddressInfo("GVL.aGrid")).Size);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Builder_EnumerationsAreEnumerationTypesOnlyWhenAsked(bool withEnums)
        {
            (Settings _, IDataModelInformation model) = BrowseApp1(c =>
            {
                var e = c.Add(new CompiledSignature("E_Mode", Operator.Enum, 2));
                // Off is 0, Big is the unsigned literal 40000, and Unset has no initial value,
                // which the test expects to read as 0.
                e.Add(new CompiledVariable("Off", Scalar(TypeClass.INT)) { Initial = new LiteralValue(0L) });
                e.Add(new CompiledVariable("Big", Scalar(TypeClass.INT)) { Initial = new LiteralValue(40000UL) });
                e.Add(new CompiledVariable("Unset", Scalar(TypeClass.INT)));
                var gvl = c.Add(new CompiledSignature("GVL", Operator.GlobalVariableList, 6));
                gvl.Add(Var("eMode", new CompiledEnumType("E_Mode", e.Id, Scalar(TypeClass.INT)), 0));
                gvl.Add(Var("aModes", new CompiledArrayType(new CompiledEnumType("E_Mode", e.Id, Scalar(TypeClass.INT)), new CompiledArrayDimension(0, 1)), 2));
            }, withEnums);
            IVariable[] members = Members(model, "GVL");

            if (withEnums)
            {
                var mode = Assert.IsAssignableFrom<IEnumerationType>(members[0].Type);
                Assert.Equal(("E_Mode", 2, "INT", 3), (mode.Name, mode.Size, mode.BaseTypeName, mode.ValueCount));
                Assert.Equal(new[] { "Off=0", "Big=40000", "Unset=0" }, mode.Enumerations.Select(v => v.Name + "=" + v.Value));
                // The array's element type must be the same enumeration instance as the scalar
                // member's type, not a second copy of it.
                Assert.Same(mode, ((IArrayType)members[1].Type).Base);
            }
            else
            {
                // Without enumeration types the enum member falls back to its base type, INT of 2
                // bytes, and the model holds no enumeration type at all.
                Assert.Equal(("INT", 2), NameAndSize(members[0].Type));
                Assert.DoesNotContain(model.DataTypes, t => t is IEnumerationType);
            }
            // Either way the array's name keeps E_Mode, and its size is 2 elements * 2 bytes = 4.
            Assert.Equal(("ARRAY [0..1] OF E_Mode", 4), NameAndSize(members[1].Type));
        }

        [Fact]
        public void Builder_DerivedStructuresKeepTheirBaseAndLeaveOutInterfaces()
        {
            (Settings settings, IDataModelInformation model) = BrowseApp1(c =>
            {
                // I_Drive is an interface, so the drive member of ST_Axis is expected to be left
                // out.
                var itf = c.Add(new CompiledSignature("I_Drive", Operator.FunctionBlock) { Flags = SignatureFlag.Interface });
                var stBase = c.Add(new CompiledSignature("ST_Base", Operator.Struct, 4));
                stBase.Add(Var("id", Scalar(TypeClass.UDINT), 0, 0));
                // ST_Axis names ST_Base as its base signature, so its members are expected to list
                // the inherited id ahead of its own pos.
                var stAxis = c.Add(new CompiledSignature("ST_Axis", Operator.Struct, 16) { BaseSignatureId = stBase.Id });
                stAxis.Add(Var("pos", Scalar(TypeClass.LREAL), 8, 0)).Add(Var("drive", new CompiledUserdefType("I_Drive", itf.Id), 4, 0));
                var gvl = c.Add(new CompiledSignature("GVL", Operator.GlobalVariableList, 16));
                gvl.Add(Var("stAxis", new CompiledUserdefType("ST_Axis", stAxis.Id), 0));
            });
            var axis = (IStructuredType2)Members(model, "GVL").Single().Type;

            Assert.Equal(("ST_Axis", 16, "ST_Base"), (axis.Name, axis.Size, axis.BaseTypeName));
            Assert.Equal(new[] { "id", "pos" }, axis.Members.Select(m => m.Name));
            Assert.Equal(new[] { "id" }, ((IStructuredType2)axis.BaseType).Members.Select(m => m.Name));
            Assert.Contains(model.DataTypes, t => t.Name == "ST_Base");
            // Struct members are also addressed by type name: ST_Axis.pos is expected at offset 8.
            Assert.Equal(8, ((IAbsoluteAddressInfo)settings.GetAddressInfo("ST_Axis.pos")).Offset);
        }

        [Fact]
        public void Builder_PropertiesAddressTheirAccessorsOrTheirMemory()
        {
            (Settings settings, IDataModelInformation model) = BrowseApp1(c =>
            {
                var gvl = c.Add(new CompiledSignature("GVL", Operator.GlobalVariableList, 16));
                // The monitoring attribute is given as "CALL" and as "call"; both are expected to
                // make the member a property addressed through its accessors.
                gvl.Add(Property("Speed", "CALL"));
                gvl.Add(Property("Level", "call"));
                gvl.Add(Var("Stored", Scalar(TypeClass.DINT), 8).SetAttribute(CompileAttributes.ATTRIBUTE_PROPERTY));
                // A property-class variable with no property attribute is expected to be left out
                // of the model.
                gvl.Add(new CompiledVariable("Accessor", new CompiledType(TypeClass.Property, "REAL", 4)));
                // The accessors are sub-signatures that the builder is expected to match by name:
                // __GETSpeed and __SETSpeed for Speed, and only __GETLevel for Level.
                gvl.SubSignatureList.Add(new CompiledSignature("__GETSpeed", Operator.Function) { FPDataLocation = new CompiledDataLocation(2, 0x100) });
                gvl.SubSignatureList.Add(new CompiledSignature("__SETSpeed", Operator.Function) { FPDataLocation = new CompiledDataLocation(3, 0x140) });
                gvl.SubSignatureList.Add(new CompiledSignature("__GETLevel", Operator.Function) { FPDataLocation = new CompiledDataLocation(2, 0x180) });
            });

            Assert.Equal(new[] { "Speed", "Level", "Stored" }, Members(model, "GVL").Select(m => m.Name));
            var speed = (IPropertyAddressInfo)settings.GetAddressInfo("GVL.Speed");
            // Speed has its getter in area 2 and its setter in area 3; the expected AreaProperty
            // is 3, AreaInstance is -1 and Size is 4, the size of REAL.
            Assert.Equal((3, 0x100, 0x140, -1, 4), (speed.AreaProperty, speed.OffsetGet, speed.OffsetSet, speed.AreaInstance, speed.Size));
            var level = (IPropertyAddressInfo)settings.GetAddressInfo("GVL.Level");
            // Level has no setter, so OffsetSet is expected to be -1.
            Assert.Equal((2, 0x180, -1), (level.AreaProperty, level.OffsetGet, level.OffsetSet));
            // Stored carries the property attribute but no monitoring attribute and has a memory
            // location, so it is expected to get a plain AbsoluteAddressInfo at area 1, offset 8,
            // size 4.
            var stored = Assert.IsType<AbsoluteAddressInfo>(settings.GetAddressInfo("GVL.Stored"));
            Assert.Equal((1, 8, 4), (stored.Area, stored.Offset, stored.Size));
        }

        [Fact]
        public void Builder_AddsSymbolReadMembersOfAlarmGlobalsImplicitly()
        {
            (Settings settings, IDataModelInformation model) = BrowseApp1(c =>
            {
                // AlarmGlobals has a library path, which would normally keep a list out of the
                // model, yet here it is expected as the only top-level variable.
                var alarms = c.Add(new CompiledSignature("AlarmGlobals", Operator.GlobalVariableList, 8) { LibraryPath = "AlarmManager" });
                alarms.Add(Var("bActive", Scalar(TypeClass.BOOL), 0).SetAttribute("symbol", "read"));
                // Only members whose symbol attribute is read are expected, and "Read" must count
                // as read too; readwrite, a member with no attribute, and one with no data
                // location are all left out.
                alarms.Add(Var("nCount", Scalar(TypeClass.INT), 2).SetAttribute("symbol", "Read"));
                alarms.Add(Var("nWritten", Scalar(TypeClass.INT), 4).SetAttribute("symbol", "readwrite"));
                alarms.Add(Var("nPlain", Scalar(TypeClass.INT), 6));
                alarms.Add(new CompiledVariable("nNoLocation", Scalar(TypeClass.INT)).SetAttribute("symbol", "read"));
            });
            IVariable alarmGlobals = model.ToplevelVariables.Single();

            Assert.Equal("AlarmGlobals", alarmGlobals.Name);
            Assert.Equal(new[] { "bActive", "nCount" }, Members(model, "AlarmGlobals").Select(m => m.Name));
            Assert.All(Members(model, "AlarmGlobals"), m => Assert.True(m.ImplicitlyAdded));
            Assert.Equal(2, ((IAbsoluteAddressInfo)settings.GetAddressInfo("AlarmGlobals.nCount")).Offset);
            // Members left out of the model also get no address info.
            Assert.Null(settings.GetAddressInfo("AlarmGlobals.nPlain"));
        }

        [Fact]
        public void Builder_LeavesOutHiddenInternalLibraryAndBaseTypeOnlyLists()
        {
            (Settings _, IDataModelInformation model) = BrowseApp1(c =>
            {
                // Each list created here is a global variable list with a size of 2 bytes.
                CompiledSignature List(string name) => c.Add(new CompiledSignature(name, Operator.GlobalVariableList, 2));
                List("GVL_Hidden").HidingFlags = GUIHidingFlags.Hidden;
                List("__GVL_Internal");
                List("GVL_Hide").Attributes.Add("hide");
                List("GVL_Conditional").Attributes.Add("conditionalshow");
                List("GVL_Library").LibraryPath = "Util, 1.0.0.0";
                List("IOCONFIG_TASKS");
                List("IOCONFIG_GLOBALS_MAPPING");
                // PRG_Main is a program, which is expected to be left out like the hidden,
                // internal, hide, conditionalshow, library and IOCONFIG_TASKS lists.
                c.Add(new CompiledSignature("PRG_Main", Operator.Program, 2));
                // Only the signatures added so far get an x here; GVL_Empty is added afterwards,
                // stays without members and is expected to be left out.
                foreach (CompiledSignature s in c.Signatures)
                    s.Add(Var("x", Scalar(TypeClass.INT), 0));
                List("GVL_Empty");
                // A list whose only member is a base variable is expected to be left out as well.
                List("GVL_BaseVars").Add(new CompiledVariable("b", Scalar(TypeClass.INT), new CompiledDataLocation(1, 2)) { Flags = VarFlag.BaseVar });
                // The POU type is switched to Task after the list is made, and MainTask is then
                // the last signature added, so Signatures.Last() below refers to it.
                List("MainTask").POUType = Operator.Task;
                // Of these members only x is expected to survive: the hidden variable, the name
                // containing a double underscore and the method are all left out.
                c.Signatures.Last().Add(Var("x", Scalar(TypeClass.INT), 4))
                    .Add(new CompiledVariable("xHidden", Scalar(TypeClass.BOOL), new CompiledDataLocation(1, 6)) { Flags = VarFlag.HiddenVariable })
                    .Add(Var("x__y", Scalar(TypeClass.BOOL), 7))
                    .Add(new CompiledVariable("Run", new CompiledType(TypeClass.Method, "Run", 0)));
            });

            // IOCONFIG_GLOBALS_MAPPING is the only IOCONFIG list expected to be kept, and it
            // precedes MainTask.
            Assert.Equal(new[] { "IOCONFIG_GLOBALS_MAPPING", "MainTask" }, model.ToplevelVariables.Select(v => v.Name));
            Assert.Equal(new[] { "x" }, Members(model, "MainTask").Select(m => m.Name));
        }

        // Compiles App1 of a new example project from the given signatures and browses it.
        static (Settings, IDataModelInformation) BrowseApp1(Action<CompileContext> fill, bool withEnums = true)
        {
            Start();
            var example = Create();
            // Compiling with a pointer size of 8 makes the pointer sizes in the builder tests come
            // out as 8 bytes.
            var context = new CompileContext { ApplicationGuid = example.App1Guid, PointerSize = 8 };
            fill(context);
            LanguageModel.Compile(example.ProjectHandle, example.App1Guid, context);
            var provider = new Provider();
            var settings = (Settings)provider.CreateSettings();
            settings.ApplicationPath = App1Path;
            IDataModelInformation model = provider.Browse(settings, null, example.ProjectHandle, example.DataSourceGuid, withEnums);
            // Every builder test relies on a browse that succeeds: a null member list or any
            // builder error fails the test right here, before the test's own asserts run.
            Assert.NotNull(model.ToplevelVariables);
            Assert.Equal(ApplicationV3DataModelBuilderError.No_Error, ((ApplicationV3DataModelBuilder)model).Error);
            return (settings, model);
        }

        static CompiledVariable Property(string name, string monitoring)
            => new CompiledVariable(name, Scalar(TypeClass.REAL)).SetAttribute(CompileAttributes.ATTRIBUTE_PROPERTY).SetAttribute(CompileAttributes.ATTRIBUTE_MONITORING, monitoring);

        static IVariable[] Members(IDataModelInformation model, string toplevel)
            => ((IStructuredType2)model.ToplevelVariables.Single(v => v.Name == toplevel).Type).Members.ToArray();

        static (string, int) NameAndSize(IDataType type) => (type.Name, type.Size);
    }
}
