/*
 * Builds the preset movement service with firmware-specific settings, so it is offered only when
 * the Meco feature is supported. IsPiccolo platforms get parameter identifiers qualified by group
 * names and the Piccolo identifier converter. All other platforms get single-name identifiers and
 * the Ssi converter. A map of identifiers to true is passed into the copy-mobile-preset converter,
 * which is built only when a Meco feature is found among the context features; otherwise null is
 * passed to the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.PresetMovement.Implementation;

namespace PRINOZO.VirtualFitting.Services.PresetMovement.Factory
{
    public class PresetMovementServiceFactory : VirtualFittingServiceFactory
    {
        /// <summary>
        /// Shared by the generated list and the target-time map in both branches so the two stay
        /// consistent.
        /// </summary>
        private const string MemoryEnableParameterName = "MemoryEnable";

        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return context.IsFeatureSupported<IMecoFeature>();
        }

        public override Type ComponentType => typeof(IPresetMovementService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context) 
        {
            var generatedParameterIdentifiers = new List<ParameterIdentifier>();
            // Both branches below assign these, so the defaults are never used as they are.
            var parameterIdentifierConverter = default(IPresetMovementParameterIdentifierConverter);
            var achievingTargetPresetTimeParameterIdentifiers = default(IDictionary<ParameterIdentifier, object>);

            if (context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                generatedParameterIdentifiers = new List<ParameterIdentifier>
                {
                    new ParameterIdentifier("UserInterface", MemoryEnableParameterName),
                    new ParameterIdentifier("Memory1", "AdaptiveTuningAutoEnable")
                };

                // Every identifier in this map is paired with the value true; the map reaches the
                // service only through the copy converter.
                achievingTargetPresetTimeParameterIdentifiers = new Dictionary<ParameterIdentifier, object>
                {
                    { new ParameterIdentifier("UserInterface", MemoryEnableParameterName), true },
                    { new ParameterIdentifier("BleConfiguration", "WirelessMemoryEnable"), true }
                };

                parameterIdentifierConverter = new PresetMovementParameterIdentifierConverterPiccolo();
            }
            else
            {
                // Only the platform-specific parts differ between branches; the service is built
                // the same way afterwards.
                generatedParameterIdentifiers = new List<ParameterIdentifier>
                {
                    new ParameterIdentifier(MemoryEnableParameterName)
                };

                achievingTargetPresetTimeParameterIdentifiers = new Dictionary<ParameterIdentifier, object>
                {
                    { new ParameterIdentifier(MemoryEnableParameterName), true },
                    { new ParameterIdentifier("MemoryInWirelessBitmaskEnable"), true }
                };

                parameterIdentifierConverter = new PresetMovementParameterIdentifierConverterSsi();
            }

            // Takes the first Meco feature if there are several; IsComponentSupportedFor already
            // requires one, yet a null result is still handled by passing no converter.
            var mecoFeature = context.Features.OfType<IMecoFeature>().FirstOrDefault();          
            var copyMobilePresetParametersConverter = mecoFeature == null
                ? null
                : new CopyMobilePresetParametersConverter(
                    mecoFeature, 
                    achievingTargetPresetTimeParameterIdentifiers,
                    context.FirmwareConfigurationVersion);

            return new PresetMovementService(
                generatedParameterIdentifiers,
                parameterIdentifierConverter,
                copyMobilePresetParametersConverter);
        }
    }
}
