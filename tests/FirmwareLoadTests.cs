/*
 * Checks how firmware load steps are made from an FWI image, how a reconnect step behaves when the
 * rebooted device never reappears, and one case of ELF section parsing. The FwiImage stub gives
 * the step factory only its operation list, with no conditions or images, so each test decides
 * exactly which operations the factory sees. The reconnect test injects the step's logger by hand
 * and runs the step against a mocked programmer whose discovery finds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Elf;
using PRINOZO.FCP.Programmers;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.FirmwareLoad
{
    public class FwiFileFirmwareLoadStepFactoryTests
    {
        private sealed class FwiImage : IFwiFirmwareImage
        {
            public string FullPath => "firmware.fwi";
            public List<Operation> Operations { get; } = new();
            public IReadOnlyList<Operation> GetAllOperations() => Operations;
            public IReadOnlyList<IFirmwareConditionDefiniton> GetDefinedLoadConditions() => Array.Empty<IFirmwareConditionDefiniton>();
            public IReadOnlyList<Image> GetDefinedImages() => Array.Empty<Image>();
        }

        [Fact]
        public async Task AnImagesOperationsBecomeItsLoadStepsInOrderAndAnActionNoStepCarriesOutIsRefused()
        {
            var image = new FwiImage();
            // The lower-case "reboot" still has to become FirmwareLoadAction.Reboot, so the action
            // names are matched without regard to case.
            foreach (var action in new[] { "DevicePreparation", "reboot", "Reconnect", "Complete" })
                image.Operations.Add(new Operation { Action = action, Description = action });
            var factory = new FwiFileFirmwareLoadStepFactory(DiscardCategorizedLogger.Common);

            var steps = await factory.GetFirmwareLoadStepsAsync(image);

            Assert.Equal(new[] { FirmwareLoadAction.DevicePreparation, FirmwareLoadAction.Reboot, FirmwareLoadAction.Reconnect, FirmwareLoadAction.Complete },
                steps.Select(step => step.Action));
            // The whole call is expected to throw; the factory does not return the four known
            // steps while leaving out the unknown one.
            image.Operations.Add(new Operation { Action = "Backup" });
            await Assert.ThrowsAsync<NotSupportedException>(() => factory.GetFirmwareLoadStepsAsync(image));
        }

        // A reconnect whose rebooted device is never found again fails once its five seconds have passed.
        [Fact]
        public async Task AReconnectToADeviceThatIsNeverFoundTimesOut()
        {
            var image = new FwiImage();
            image.Operations.Add(new Operation { Action = "Reconnect", Description = "Reconnect" });
            // One operation gives exactly one step; Single fails the test otherwise.
            var step = (await new FwiFileFirmwareLoadStepFactory(DiscardCategorizedLogger.Common).GetFirmwareLoadStepsAsync(image)).Single();
            // The step is built without its logger, so the logger is injected here before the step
            // is executed.
            DependencyResolver.Resolve(new object[] { step }, new object[] { DiscardCategorizedLogger.Common });
            // Device discovery returns null on every call, so the step never finds the device
            // again and can only end by timing out.
            var programmer = Answers.Create<IProgrammerConnection>(("get_ProgrammerType", _ => ProgrammerType.HiPro),
                ("DiscoverDeviceAsync", _ => Task.FromResult<IProgrammableDevice>(null)));
            var sharedData = new FirmwareLoadSharedData { MainDeviceAddress = new DeviceAddress(1), RecoveryDeviceAddress = new DeviceAddress(2), ProgrammerConnection = programmer };

            // Run on the thread pool so the test can race the step against its own 30-second
            // guard.
            var reconnect = Task.Run(() => step.ExecuteAsync(sharedData));

            // The 30-second delay only keeps a hanging step from stalling the test run; the step
            // must finish before it.
            Assert.Same(reconnect, await Task.WhenAny(reconnect, Task.Delay(TimeSpan.FromSeconds(30))));
            await Assert.ThrowsAsync<TimeoutException>(() => reconnect);
        }
    }

    /// <summary>The sections of an ELF image.</summary>
    public class ElfSectionTests
    {
        // A zero-initialised data section holds no bytes in the file, however far its size reaches past the file's end.
        [Fact]
        public void AZeroInitialisedSectionLargerThanTheFileHoldsNoFileData()
        {
            // A 40-byte array is the size of a 32-bit ELF section header, and here the array is
            // also the whole file data the section is read from.
            var header = new byte[40];
            // The section type sits at offset 4; NoBits marks a section that takes no space in the
            // file.
            BitConverter.GetBytes((int)SectionHeader.HeaderType.NoBits).CopyTo(header, 4);
            // The section size sits at offset 20; 0x1000 is far past the 40 bytes of the file.
            BitConverter.GetBytes(0x1000).CopyTo(header, 20);

            // Data must be empty instead of reading 0x1000 bytes past the end of the array.
            Assert.Empty(new ElfSection(header, 0, false).Data);
        }
    }
}
