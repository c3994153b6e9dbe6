/*
 * Chooses and builds the feedback-cancellation component for a connected device, and reports
 * beforehand whether one can be built. CreateComponent branches on the firmware protocol. Piccolo
 * devices get a LamarrFeedbackCanceller whose parameter type depends on one calibration parameter.
 * SSI devices go through an ordered chain that tests which parameter set the firmware exposes and
 * builds the matching Tesla, Galteto or Roxo canceller. IsComponentSupportedFor accepts Piccolo
 * outright and otherwise gathers every missing-command, parameter or protocol reason into one
 * logged message. Both paths derive each parameter set the same way: from the context's serializer
 * for that parameter class.
 */
using PRINOZO.Common;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using static PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore.CfxAndRCoreFile;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Factory
{
    public class FeedbackCancellationFactory : DeviceComponentFactory
    {
        /// <summary>
        /// Throws ArgumentException for any protocol other than Piccolo or SSI. Every canceller
        /// built here receives a logger bound to the category taken from ComponentType.
        /// </summary>
        public override object CreateComponent(IDeviceContext context)
        {
            ICategorizedLogger logger = context.Log.BindCategory(ComponentType);

            IProtocol protocol = context.FirmwareProtocol;
            // The pattern match also binds the Piccolo view, which is needed to reach the Lpi
            // refresh-contexts command handed to the canceller.
            if (protocol is IPiccoloProtocol piccoloProtocol)
            {
                ILpiRefreshContextsV1Command testToolsRefreshContextsCommand
                    = piccoloProtocol.Services.Programming.Lpi.RefreshContextsV1;

                // Whether this single calibration parameter is present is the only thing that
                // picks the Delano parameter layout over the plain Piccolo one. Both variants get
                // the same refresh-contexts command and the value 5.
                if (context.AvailableParameters.Contains(new ParameterIdentifier("FbcCalibrationResults", "InwardMicFeedbackSignal")))
                {
                    return new LamarrFeedbackCanceller<PiccoloDelanoFeedbackCancellationParameters>(logger,
                            testToolsRefreshContextsCommand, 5);
                }
                else
                {
                    return new LamarrFeedbackCanceller<PiccoloFeedbackCancellationParameters>(logger,
                            testToolsRefreshContextsCommand, 5);
                }
            }
            else if(protocol is SsiProtocol ssiProtocol)
            {
                return CreateSsiCompatibleFeedbackCanceller(ssiProtocol, context, logger);
            }

            throw new ArgumentException("The FirmwareProtocol must either be a PiccoloProtocol or a SsiProtocol");
        }

        /// <summary>
        /// Tests the parameter sets in a fixed order and returns on the first one that Contains
        /// reports as available. Reordering the branches therefore changes which canceller is built
        /// when the firmware exposes more than one set. Each canceller gets its own
        /// FeedbackCancellationModuleProcessor over the SSI memory-bank properties, fitting session
        /// Menu and the value 5.
        /// </summary>
        private static object CreateSsiCompatibleFeedbackCanceller(SsiProtocol ssiProtocol, IDeviceContext context, ICategorizedLogger logger)
        {
            IParameterAvailabilityProvider availabilityProvider = context.AvailableParameters;
            ParameterSerializerFactory serializationMode = context.SerializationMode;

            // Checked before the plain Tesla set, so firmware that matches both gets the
            // high-frequency variant.
            if (availabilityProvider.Contains(serializationMode.ParameterSerializerFor<FeedbackCancellationParametersTeslaWithHighFrequency>().ParameterAssociations(new FeedbackCancellationParametersTeslaWithHighFrequency())))
            {
                return new TeslaFeedbackCancellerWithHighFrequency(
                    logger,
                    new FeedbackCancellationModuleProcessor(logger, ssiProtocol.MemoryBankProperties, Format.CFX),
                    FittingSessionType.Menu, 5);
            }
            else if (availabilityProvider.Contains(serializationMode.ParameterSerializerFor<FeedbackCancellationParametersTesla>().ParameterAssociations(new FeedbackCancellationParametersTesla())))
            {
                return new TeslaFeedbackCanceller(
                    logger,
                    new FeedbackCancellationModuleProcessor(logger, ssiProtocol.MemoryBankProperties, Format.CFX),
                    FittingSessionType.Menu, 5);
            }
            else if (availabilityProvider.Contains(serializationMode.ParameterSerializerFor<FeedbackCancellationParametersTeslaDeprecated>().ParameterAssociations(new FeedbackCancellationParametersTeslaDeprecated())))
            {
                // Firmware that only exposes the deprecated Tesla set is detected and rejected
                // here with its own message, so it never falls through to the Galteto or Roxo
                // checks.
                throw new NotSupportedException(@"Unable to create FeedbackCanceller implementation. FBC does not support Tesla firmware older than 8.1.1.12.0... update your firmware");
            }
            else if (availabilityProvider.Contains(serializationMode.ParameterSerializerFor<FeedbackCancellationParametersGaltetoTD>().ParameterAssociations(new FeedbackCancellationParametersGaltetoTD())))
            {
                return new GaltetoTDFeedbackCanceller(
                    logger,
                    new FeedbackCancellationModuleProcessor(logger, ssiProtocol.MemoryBankProperties, Format.CFX),
                    FittingSessionType.Menu, 5);
            }
            else if (availabilityProvider.Contains(serializationMode.ParameterSerializerFor<FeedbackCancellationParametersGaltetoTDWithoutReceiverLinearity>().ParameterAssociations(new FeedbackCancellationParametersGaltetoTDWithoutReceiverLinearity())))
            {
                return new GaltetoTDFeedbackCancellerWithoutReceiverLinearity(
                    logger,
                    new FeedbackCancellationModuleProcessor(logger, ssiProtocol.MemoryBankProperties, Format.CFX),
                    FittingSessionType.Menu, 5);
            }
            else if (availabilityProvider.Contains(serializationMode.ParameterSerializerFor<FeedbackCancellationParametersGaltetoZ>().ParameterAssociations(new FeedbackCancellationParametersGaltetoZ())))
            {
                return new GaltetoZFeedbackCanceller(
                    logger,
                    new FeedbackCancellationModuleProcessor(logger, ssiProtocol.MemoryBankProperties, Format.CFX),
                    FittingSessionType.Menu, 5);
            }
            else if (availabilityProvider.Contains(serializationMode.ParameterSerializerFor<FeedbackCancellationParametersGaltetoJMA>().ParameterAssociations(new FeedbackCancellationParametersGaltetoJMA())))
            {
                return new GaltetoJMAFeedbackCanceller(
                    logger,
                    new FeedbackCancellationModuleProcessor(logger, ssiProtocol.MemoryBankProperties, Format.CFX),
                    FittingSessionType.Menu, 5);
            }
            else if (availabilityProvider.Contains(serializationMode.ParameterSerializerFor<FeedbackCancellationParametersGaltetoXf>().ParameterAssociations(new FeedbackCancellationParametersGaltetoXf())))
            {
                return new GaltetoXfFeedbackCanceller(
                    logger,
                    new FeedbackCancellationModuleProcessor(logger, ssiProtocol.MemoryBankProperties, Format.CFX),
                    FittingSessionType.Menu, 5);
            }
            else if (availabilityProvider.Contains(serializationMode.ParameterSerializerFor<FeedbackCancellationParametersRoxo>().ParameterAssociations(new FeedbackCancellationParametersRoxo())))
            {
                // Roxo is the only branch whose module processor uses the RCore format instead of
                // CFX.
                return new RoxoFeedbackCanceller(
                    logger,
                    new FeedbackCancellationModuleProcessor(logger, ssiProtocol.MemoryBankProperties, Format.RCore),
                    FittingSessionType.Menu, 5);
            }

            // Reached only when none of the nine parameter sets tested above is available. The
            // deprecated Tesla set has already thrown its own NotSupportedException before this
            // point.
            throw new ArgumentException(@"Unable to create FeedbackCanceller implementation. The FBC factory is using a list of available parameters from the firmware definition to find the correct implementation and it could not find required parameters in the available parameters provided.");
        }

        /// <summary>
        /// Piccolo devices are accepted without any command or parameter checks, which matches
        /// CreateComponent, where Piccolo needs no particular parameter set. For other protocols
        /// all three checks run regardless of earlier failures, so a single log entry lists every
        /// reason. Support means the builder stayed empty.
        /// </summary>
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            if (context.IsPiccolo)
            {
                return true;
            }

            StringBuilder messageBuilder = new StringBuilder();
            // Passes the builder to the inherited helper together with the eight command types.
            // Any text it appends makes the result false below.
            AppendInfoIfMissingCommands(messageBuilder, context.FirmwareProtocol, GetRequiredCommands());

            if (!AreRequiredParametersAvailable(context.AvailableParameters, context.SerializationMode))
            {
                messageBuilder.AppendLine(@"The required parameters for feedback cancellation are missing.");
            }

            // Runs after the parameter check, so a context with neither protocol still gets its
            // parameter and command messages logged.
            if (!(context.FirmwareProtocol is SsiProtocol))
            {
                messageBuilder.AppendLine(@"Feedback cancellation requires either an SSI protocol or a Piccolo protocol.");
            }

            bool supported = true;
            // Logged at Info level under the same category that CreateComponent uses.
            if (messageBuilder.Length > 0)
            {
                supported = false;
                context.Log.BindCategory(ComponentType).Info(messageBuilder.ToString());
            }

            return supported;
        }

        /// <summary>
        /// Returns true as soon as any single set is available, built in the same
        /// serializer-derived form the factory uses. The deprecated Tesla set counts here, so a
        /// device exposing only that set passes this check, yet
        /// CreateSsiCompatibleFeedbackCanceller throws NotSupportedException for it.
        /// </summary>
        private static bool AreRequiredParametersAvailable(
            IParameterAvailabilityProvider availabilityProvider, ParameterSerializerFactory serializationMode)
        {
            // Unlike the factory chain, this list has no entry for
            // FeedbackCancellationParametersGaltetoTD.
            List<IEnumerable<ParameterIdentifier>> requiredParameters = new List<IEnumerable<ParameterIdentifier>>
            {
                serializationMode.ParameterSerializerFor<FeedbackCancellationParametersTeslaWithHighFrequency>().ParameterAssociations(new FeedbackCancellationParametersTeslaWithHighFrequency()),
                serializationMode.ParameterSerializerFor<FeedbackCancellationParametersTesla>().ParameterAssociations(new FeedbackCancellationParametersTesla()),
                serializationMode.ParameterSerializerFor<FeedbackCancellationParametersTeslaDeprecated>().ParameterAssociations(new FeedbackCancellationParametersTeslaDeprecated()),
                serializationMode.ParameterSerializerFor<FeedbackCancellationParametersGaltetoTDWithoutReceiverLinearity>().ParameterAssociations(new FeedbackCancellationParametersGaltetoTDWithoutReceiverLinearity()),
                serializationMode.ParameterSerializerFor<FeedbackCancellationParametersGaltetoZ>().ParameterAssociations(new FeedbackCancellationParametersGaltetoZ()),
                serializationMode.ParameterSerializerFor<FeedbackCancellationParametersGaltetoJMA>().ParameterAssociations(new FeedbackCancellationParametersGaltetoJMA()),
                serializationMode.ParameterSerializerFor<FeedbackCancellationParametersGaltetoXf>().ParameterAssociations(new FeedbackCancellationParametersGaltetoXf()),
                serializationMode.ParameterSerializerFor<FeedbackCancellationParametersRoxo>().ParameterAssociations(new FeedbackCancellationParametersRoxo())
            };

            foreach (IEnumerable<ParameterIdentifier> feedbackCancellationParameterIdentifiers in requiredParameters)
            {
                if (availabilityProvider.Contains(feedbackCancellationParameterIdentifiers))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Also used as the log category in both CreateComponent and IsComponentSupportedFor.
        /// </summary>
        public override Type ComponentType
        {
            get
            {
                return typeof(IFeedbackCanceller);
            }
        }

        /// <summary>
        /// Consulted only for non-Piccolo contexts, through IsComponentSupportedFor. Adding a type
        /// here makes devices that lack it report unsupported, although CreateComponent itself
        /// never checks commands.
        /// </summary>
        private static Type[] GetRequiredCommands()
        {
            return new[]
            {
                typeof(ICallSubprogramCommand),
                typeof(IMutedStatusToggle),
                typeof(IDspRunningStatusToggle),
                typeof(IRefreshStatusCommand),
                typeof(IBusyStatus),
                typeof(ISetFittingSessionStatusCommand),
                typeof(ILegacyRefreshMemoryCommand),
                typeof(IFirmwareConfigurationCommand)
            };
        }
    }
}
