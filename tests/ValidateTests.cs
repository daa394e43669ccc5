/*
 * Calls Provider.Validate for settings that point into the current project or into another project
 * file, under several validation types. Errors are compared by message. The Validate helper turns
 * the returned errors into an array of messages. Current and Other build minimal Settings for the
 * two kinds of source. Under AddressProposal, a failure for another project adds an error to
 * MessageService instead of returning one, so that test compares only the entries added during the
 * test. Under SecondUpdateBeforeSynchronization the download ids are checked. After a browse of
 * the other project the same settings become valid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using PELTELOR.ElreVia.DataSourcesObject.Provider;
using PELTELOR.ElreVia.DataSourcesProviderApplicationV3;
using PELTELOR.ElreVia.TargetSettings;
using Xunit;
using static Example.ExampleProject;

namespace Tests
{
    public class ValidateTests
    {
        [Fact]
        public void ValidatesTheSettings()
        {
            Start();
            var example = Create();
            var provider = (Provider)Browse.FindFactory().Create();

            Assert.True(Validate(provider, example, Current(App1Path), ProviderValidationType.Normal, out string[] errors));
            Assert.Empty(errors);
            // An empty path is kept, since only null falls back to the example's file, and the
            // error says no path is set.
            Assert.False(Validate(provider, example, Other(example, ""), ProviderValidationType.Normal, out errors));
            Assert.Equal(new[] { Strings.OtherApplicationNotPathSetError }, errors);
        }

        [Fact]
        public void Validate_AddressProposalChecksTheApplicationOfTheOtherProject()
        {
            Start();
            var example = Create();
            var provider = new Provider();
            // Only errors recorded after this count belong to this test.
            int recorded = MessageService.Errors.Count;
            Settings settings = Other(example);
            settings.ApplicationGuid = example.OtherAppGuid;

            Assert.True(Validate(provider, example, settings, ProviderValidationType.AddressProposal, out string[] errors));
            settings.ApplicationGuid = Guid.NewGuid();
            // A wrong application guid alone fails without recording any message.
            Assert.False(Validate(provider, example, settings, ProviderValidationType.AddressProposal, out errors));
            Assert.Equal(recorded, MessageService.Errors.Count);
            // An unknown application records ApplicationNotFoundError naming the path. A missing
            // project file then records ProjectFileNotFoundError. The returned list stays empty
            // throughout.
            settings.ApplicationPath = OtherDeviceName + ".NoSuchApp";
            Assert.False(Validate(provider, example, settings, ProviderValidationType.AddressProposal, out errors));
            settings.OtherProjectPath = Path.Combine(example.Directory, "Missing.project");
            Assert.False(Validate(provider, example, settings, ProviderValidationType.AddressProposal, out errors));
            Assert.Empty(errors);
            Assert.Equal(new[] { "ApplicationNotFoundError", "ProjectFileNotFoundError" }, MessageService.Errors.Skip(recorded).Select(e => e.Key));
            Assert.Contains(OtherDeviceName + ".NoSuchApp", MessageService.Errors[recorded].Message);
            // In the current project nothing is checked.
            Assert.True(Validate(provider, example, Current("No.Such.App"), ProviderValidationType.AddressProposal, out errors));
        }

        /// <summary>
        /// Rows: a dynamic address with no variable fails with ErrorMissingDynVariableAddress.
        /// Naming a variable, or using a fixed address, passes.
        /// </summary>
        [Theory]
        [InlineData(PlcCommAddressDerivation.Dynamic, "", false)]
        [InlineData(PlcCommAddressDerivation.Dynamic, "GVL.stConnection", true)]
        [InlineData(PlcCommAddressDerivation.Address, "", true)]
        public void Validate_MouseActionPromptNeedsTheVariableOfADynamicAddress(PlcCommAddressDerivation derivation, string variable, bool valid)
        {
            Start();
            var example = Create();
            Settings settings = Current("No.Such.App");
            var communication = (CommunicationObject)settings.Communication;
            communication.AddressDerivationType = derivation;
            communication.DynSettingVarName = variable;

            Assert.Equal(valid, Validate(new Provider(), example, settings, ProviderValidationType.MouseActionPrompt, out string[] errors));
            Assert.Equal(valid ? new string[0] : new[] { Strings.ErrorMissingDynVariableAddress }, errors);
        }

        [Fact]
        public void Validate_ReportsTheErrorFlagsOfTheBuilder()
        {
            Start();
            var example = Create();
            var provider = new Provider();

            // An application that is not compiled reports NoCompileInfoError. App2 on the second
            // device reports NoAddressInfoError.
            Assert.False(Validate(provider, example, Current(Device1Name + ".NotCompiled"), ProviderValidationType.Normal, out string[] errors));
            Assert.Equal(new[] { Strings.NoCompileInfoError }, errors);
            Assert.False(Validate(provider, example, Current(Device2Name + "." + App2Name), ProviderValidationType.Normal, out errors));
            Assert.Equal(new[] { Strings.NoAddressInfoError }, errors);

            // Changed download ids before synchronization: named for another project, silent for the current one.
            Settings other = Other(example);
            other.ApplicationGuid = example.OtherAppGuid;
            // For another project the changed ids fail with the message WrongCodeOrDataGuid; for
            // the current project they fail with no message.
            Assert.False(Validate(provider, example, other, ProviderValidationType.SecondUpdateBeforeSynchronization, out errors));
            Assert.Equal(new[] { "WrongCodeOrDataGuid" }, errors);
            Assert.False(Validate(provider, example, Current(App1Path), ProviderValidationType.SecondUpdateBeforeSynchronization, out errors));
            Assert.Empty(errors);
            // The browse reads the other project's variables. Afterwards the same settings pass
            // the check that failed before.
            Assert.NotEmpty(provider.Browse(other, null, example.ProjectHandle, example.DataSourceGuid).ToplevelVariables);
            Assert.True(Validate(provider, example, other, ProviderValidationType.SecondUpdateBeforeSynchronization, out errors));
        }

        static bool Validate(Provider provider, ExampleProject example, Settings settings, ProviderValidationType type, out string[] errors)
        {
            bool valid = provider.Validate(settings, example.ProjectHandle, example.DataSourceGuid, type, out IEnumerable<IProviderSettingError> found);
            // ToArray reads every found error once, so errors is complete when Validate returns.
            errors = found.Select(e => e.Message).ToArray();
            return valid;
        }

        static Settings Current(string applicationPath) => new Settings { ApplicationPath = applicationPath };

        /// <summary>
        /// A null path takes the example's other project file; any other path, even "", is used as
        /// given.
        /// </summary>
        static Settings Other(ExampleProject example, string path = null)
            => new Settings { ApplicationFromCurrentProject = false, OtherProjectPath = path ?? example.OtherProjectPath, ApplicationPath = OtherApplicationPath };
    }
}
