using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareControl.SimCreation;
using PRINOZO.FCP.Parameters.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.FirmwareControl
{
    /// <summary>
    /// A firmware control made by the program for a simulated device: the parameter access built
    /// from the device's firmware metadata, and the device components its discovery offers,
    /// resolved against it.
    /// </summary>
    public sealed class FirmwareControlTests : IDisposable
    {
        /// <summary>A configuration of its own: the application cache keeps loaded metadata by configuration.</summary>
        private static readonly FirmwareConfigurationVersion Configuration = new FirmwareConfigurationVersion(10, 3, 9, 1, 0);

        private readonly string _basePath = Path.Combine(Path.GetTempPath(), "ProFitFirmwareControlTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose() => Directory.Delete(_basePath, true);

        /// <summary>A device component that a firmware-services plug-in would offer: it needs the parameter access.</summary>
        public sealed class VolumeReader
        {
            [NeedsDependency]
            private readonly IDigitalParameterAccess _access = null;

            public IDigitalParameterAccess Access => _access;
        }

        /// <summary>Writes the one-parameter metadata (EEPROM_Memory1.Enable) the simulator tests load, as file name under basePath's metadata folder.</summary>
        internal static void WriteSimulatorMetadata(string basePath, FirmwareConfigurationVersion configuration, string fileName)
        {
            var directory = Path.Combine(basePath, "Assets", "FirmwareMetadata");
            Directory.CreateDirectory(directory);
            var metadata = new FirmwareMetadata
            {
                FirmwareConfigurationVersion = configuration,
                MemoryBanks = new List<MemoryBank>
                {
                    new MemoryBank
                    {
                        Name = MemoryIdentifier.Eeprom.Name, SizeInBytes = 64, WordSize = 2,
                        MemoryBlocks = new List<MemoryBlock>
                        {
                            new MemoryBlock
                            {
                                Name = "EEPROM_Memory1", Offset = 4, SizeInWords = 8, BitsPerWord = 16,
                                Parameters = new List<FirmwareParameter>
                                {
                                    new FirmwareParameter
                                    {
                                        Name = "Enable", WordOffset = 1, IntegerBits = 1, ParameterType = ParameterType.Bool, TranslatorName = "IdentityTranslator",
                                        Elements = new List<ParameterElement> { new ParameterElement { Mask = 0x0001, ScaleFactor = 1, Min = 0, Max = 1 } },
                                    },
                                },
                            },
                        },
                    },
                },
            };
            FirmwareMetadataSerializer.CreateForEncryptedGpbSerialization(DiscardCategorizedLogger.Common)
                .SerializeToFile(metadata, Path.Combine(directory, fileName));
        }

        [Fact]
        public void TheSimulatorsFirmwareControlHoldsTheParameterAccessAndResolvesTheDiscoveredComponents()
        {
            WriteSimulatorMetadata(_basePath, Configuration, "10_3_9_1_0.md");
            var reader = new VolumeReader();
            var discovery = new ManualCommandDiscoveryMechanism(new[] { new ManualDeviceComponentFactory(reader) });

            using var control = SimulatorFirmwareControlCreationExtension.CreateFirmwareControlForSimulation(Configuration, new DefaultWritableDataPath(new CommonDataPath(_basePath)), _basePath, commandProvider: discovery);

            var access = control.GetComponent<IDigitalParameterAccess>();
            Assert.NotNull(access);
            Assert.Same(reader, control.GetComponent<VolumeReader>());
            Assert.Same(access, reader.Access);
            Assert.Contains(access.AvailableSimpleParameterNames, name => name.ToString().Contains("Enable"));
        }
    }

    /// <summary>The identity the firmware control task reads from a connected aid's manufacturing parameters.</summary>
    public class InstrumentAddressTests
    {
        // The aid's NFMI device id is hexadecimal text; the firmware control task reads it as the instrument address.
        [Fact]
        public void TheNfmiDeviceIdIsReadAsHexadecimal()
        {
            var id = new ParameterIdentifier("DeviceManufacturing", "NfmiDeviceId");
            var access = Answers.Create<IDigitalParameterAccess>(("Contains", a => id.Equals(a[0])),
                ("ReadValuesAsync", _ => Task.FromResult(new DigitalInstrumentValues { [id] = "1A" })));
            var task = new TaskCreateFirmwareControl(Side.Left);

            typeof(TaskCreateFirmwareControl).GetMethod("SetInstrumentAddress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(task, new object[] { access });

            Assert.Equal(0x1A, task.NFMIInstrumentAddress);
        }
    }
}
