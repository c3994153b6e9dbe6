using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using Xunit;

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
            foreach (var action in new[] { "DevicePreparation", "reboot", "Reconnect", "Complete" })
                image.Operations.Add(new Operation { Action = action, Description = action });
            var factory = new FwiFileFirmwareLoadStepFactory(DiscardCategorizedLogger.Common);

            var steps = await factory.GetFirmwareLoadStepsAsync(image);

            Assert.Equal(new[] { FirmwareLoadAction.DevicePreparation, FirmwareLoadAction.Reboot, FirmwareLoadAction.Reconnect, FirmwareLoadAction.Complete },
                steps.Select(step => step.Action));
            image.Operations.Add(new Operation { Action = "Backup" });
            await Assert.ThrowsAsync<NotSupportedException>(() => factory.GetFirmwareLoadStepsAsync(image));
        }
    }
}
