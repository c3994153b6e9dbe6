/*
 * Builds the indicator access component for Piccolo devices from the firmware's logical parameter
 * metadata. Every context whose name begins with "Indicator", except the bare "Indicator" context,
 * becomes one demo indicator group keyed by that name. Each group pairs a tone and a voice demo
 * indicator that share the start-indicator command, the user-interface status-changed event, the
 * refresh-contexts command and the six-second playing wait. Only the voice indicator also receives
 * a phrase presentation type and the logger. The finished dictionary is handed to
 * CommonIndicatorAccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Voice;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Factory
{
    [UsedImplicitly]
    public class IndicatorAccessFactoryPiccolo : DeviceComponentFactory
    {
        private readonly TimeSpan _maxTimeToWaitWhilePlaying = TimeSpan.FromSeconds(6);

        public override bool IsComponentSupportedFor(IDeviceContext context) => context.IsPiccolo;

        public override Type ComponentType => typeof(IIndicatorAccess);

        public override object CreateComponent(IDeviceContext context)
        {
            // Falls back to the common logger when the context has none, so a logger is bound even
            // without one from the context.
            var logger = (context.Log ?? Logger.Common()).BindCategory(ComponentType);

            var piccoloProtocol = context.Piccolo.Protocol;
            var services = piccoloProtocol.Services;
            var ensSubscriptionManager = piccoloProtocol.SubscriptionManager;

            // Metadata is looked up for the device's logical parameter interface version, so the
            // set of indicator contexts follows that version.
            var indicatorContextMetadata = context.Piccolo.MetadataProvider.GetFirmwareMetadata(context.Piccolo.LogicalParameterInterfaceVersion);

            var indicatorContexts = indicatorContextMetadata.Contexts.Where(c => IsIndicatorContext(c)).Select(c => c.Name).ToList();

            // Ordinal keys match the case-sensitive name tests below; Add throws if the metadata
            // lists the same context name twice.
            var demoIndicatorGroups = new Dictionary<string, IDemoIndicatorGroup>(indicatorContexts.Count, StringComparer.Ordinal);
            foreach (var indicatorContext in indicatorContexts)
            {
                // Prefix tests cover numbered variants, e.g. "IndicatorLowBattery2" maps to
                // LowBattery, while mute and power-on need an exact name, so "IndicatorMuteAll"
                // falls through to no presentation type.
                if (indicatorContext.StartsWith("IndicatorMemoryChangeTo", StringComparison.Ordinal))
                {
                    demoIndicatorGroups.Add(indicatorContext, CreateDemoIndicatorGroup(services, ensSubscriptionManager, indicatorContext, 
                        _maxTimeToWaitWhilePlaying, PhrasePresentationType.MemoryChange, logger));
                }
                else if (indicatorContext.StartsWith("IndicatorLowBattery", StringComparison.Ordinal))
                {
                    demoIndicatorGroups.Add(indicatorContext, CreateDemoIndicatorGroup(services, ensSubscriptionManager, indicatorContext, 
                        _maxTimeToWaitWhilePlaying, PhrasePresentationType.LowBattery, logger));
                }
                else if (indicatorContext.Equals("IndicatorMute", StringComparison.Ordinal))
                {
                    demoIndicatorGroups.Add(indicatorContext, CreateDemoIndicatorGroup(services, ensSubscriptionManager, indicatorContext, 
                        _maxTimeToWaitWhilePlaying, PhrasePresentationType.StandBy, logger));
                }
                else if (indicatorContext.Equals("IndicatorPowerOn", StringComparison.Ordinal))
                {
                    demoIndicatorGroups.Add(indicatorContext, CreateDemoIndicatorGroup(services, ensSubscriptionManager, indicatorContext, 
                        _maxTimeToWaitWhilePlaying, PhrasePresentationType.PowerOn, logger));
                }
                else
                {
                    // Any other indicator gets a null presentation type, which is passed on to the
                    // voice indicator unchanged.
                    demoIndicatorGroups.Add(indicatorContext, CreateDemoIndicatorGroup(services, ensSubscriptionManager, indicatorContext, _maxTimeToWaitWhilePlaying, null, logger));
                }
            }

            return new CommonIndicatorAccess(demoIndicatorGroups);
        }

        /// <summary>
        /// Both indicators in a group receive the same command objects and status event, so they
        /// are bound to one shared set of Piccolo services.
        /// </summary>
        private static IDemoIndicatorGroup CreateDemoIndicatorGroup(IPiccoloProtocolServices services, IEnsSubscriptionManager ensSubscriptionManager, string indicatorContext,
            TimeSpan maxTimeToWaitWhilePlaying, PhrasePresentationType? presentationType = null, ICategorizedLogger logger = null)
        {
            var startIndicatorCommand = services.Programming.Device.Audio.StartIndicatorV1;
            var refreshContextsCommand = services.Programming.Lpi.RefreshContextsV1;

            var indicatorToneDemoIndicator =
                new CommonToneDemoIndicatorPiccolo(indicatorContext, maxTimeToWaitWhilePlaying,
                    startIndicatorCommand, ensSubscriptionManager.UserInterface.StatusChanged, refreshContextsCommand);
            var voiceDemoIndicator =
                new CommonVoiceDemoIndicatorPiccolo(indicatorContext, presentationType, maxTimeToWaitWhilePlaying,
                    startIndicatorCommand, ensSubscriptionManager.UserInterface.StatusChanged, refreshContextsCommand, logger);

            return new CommonDemoIndicatorGroup(indicatorToneDemoIndicator, voiceDemoIndicator);
        }

        private bool IsIndicatorContext(ILogicalParameterContext context)
        {
            // Case-sensitive prefix test; e.g. "IndicatorPowerOn" qualifies, while "Indicator"
            // itself and "indicatorPowerOn" do not.
            return context.Name.StartsWith("Indicator", StringComparison.Ordinal) && !context.Name.Equals("Indicator", StringComparison.Ordinal);
        }
    }
}
