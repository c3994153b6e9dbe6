/*
 * Checks two parts of the detected-devices toast. ReadabilityRules.IsBinauralCompatible must
 * reject a CROS transmitter paired with an aid that cannot receive it, whichever argument comes
 * first. A ZenvaTec programmer in local mode must show the wireless no-aids text. The view model
 * is created without its constructor, and only its programmer information is set by reflection.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.GlobalViews.Toast.ViewModels;
using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.Toast
{
    /// <summary>
    /// The toast pairs detected aids by their binaural compatibility (DetectedAidViewModel asks
    /// ReadabilityRules), whichever of the two it holds first.
    /// </summary>
    public class ToastTests
    {
        [Fact]
        public void ACrosTransmitterDoesNotPairWithAnAidThatCannotReceiveItInEitherOrder()
        {
            // Both sides share one firmware version, so only the CROS type and the connectivity
            // differ between them.
            var version = new FirmwareConfigurationVersion(10, 3, 7, 1, 0);
            var transmitter = new HearingAidConfiguration { CrosDeviceType = CrosDeviceType.Transmitter, ProductProfile = "Profile", ConnectivityCapabilities = ConnectivityCapabilities.EarToEarAudioStreaming, CircuitConfiguration = CircuitConfiguration.NoFeatures };
            var aid = new HearingAidConfiguration { CrosDeviceType = CrosDeviceType.None, ProductProfile = "Profile", CircuitConfiguration = CircuitConfiguration.NoFeatures };

            // Both aids carry the same ProductProfile text, yet the expected result is
            // IncompatibleProductProfile in either argument order.
            Assert.Equal(BinauralCompatibilityResult.IncompatibleProductProfile, ReadabilityRules.IsBinauralCompatible(transmitter, version, aid, version));
            Assert.Equal(BinauralCompatibilityResult.IncompatibleProductProfile, ReadabilityRules.IsBinauralCompatible(aid, version, transmitter, version));
        }

        /// <summary>
        /// A ZenvaTec programmer in its local mode that finds no aids shows the wireless toast's no-aids text, not the
        /// pairing error of its BluetoothWiFi mode.
        /// </summary>
        [Fact]
        public void ALocalZenvaTecProgrammerThatFindsNoAidsShowsTheNoAidsText()
        {
            var configuration = new ZenvaTecRuntimeConfiguration(Answers.Create<ICommonDataPath>(), ZenvaTecMode.Local);
            var information = new ZenvaTecProgrammerInformation(Answers.Create<IProgrammer>(), configuration);
            // Skipping the constructor leaves every field empty except the one set next, so
            // NoAidsDetectedText must work from ProgrammerInformation alone.
            var toast = (ZenvaTecDetectedDevicesViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ZenvaTecDetectedDevicesViewModel));
            // The backing field is private to DetectedDevicesViewModelBase, and reflection on the
            // derived type would not return it, so GetField is called on the base type.
            typeof(DetectedDevicesViewModelBase).GetField("<ProgrammerInformation>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(toast, information);

            Assert.Equal(UITranslator.GetString(ProFitStringKeys.NoAidsDetectedMessageWireless), toast.NoAidsDetectedText);
        }
    }
}
