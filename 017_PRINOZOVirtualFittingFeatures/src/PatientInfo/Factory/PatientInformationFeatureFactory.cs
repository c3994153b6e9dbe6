/*
 * Builds the patient information feature for a device by choosing one of two parameter accessors
 * by firmware platform and wrapping it in a PatientInformationFeature. Piccolo platforms get the
 * accessor that honours the audiogram-only option. Every other platform gets the identifier-based
 * accessor, which is told whether its channel count marks a legacy MDA layout.
 */
using System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.PatientInfo.Implementation;

namespace PRINOZO.VirtualFitting.Features.PatientInfo.Factory
{
    public class PatientInformationFeatureFactory : FeatureFactory
    {
        /// <summary>
        /// Reports support for every context, so this factory never declines.
        /// </summary>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            return true;
        }

        public override Type ComponentType
        {
            get { return typeof(IPatientInformationFeature); }
        }

        public override object CreateComponent(FeatureFactoryContext context)
        {
            IPatientInformationParameterValueAccessor patientInformationParameterValueAccessor;

            if (context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                patientInformationParameterValueAccessor =
                    new PiccoloPatientInformationParameterAccessor(context.ParameterValueProviderFactory,
                        context.FactoryOptions.PatientInformation.OnlyIncludeAudiogramMembers);
            }
            else
            {
                // Fewer than 24 firmware channels selects the legacy layout: 16 channels gives
                // true, and 24 or more gives false.
                var isLegacyMda = context.ChannelConfiguration.MecoFirmwareChannelCount < 24;
                patientInformationParameterValueAccessor = new SSIPatientInformationParameterAccessor(
                    context.ParameterValueProviderFactory, isLegacyMda);
            }
            var component = new PatientInformationFeature(patientInformationParameterValueAccessor,
                context.FactoryOptions.PatientInformation.OnlyIncludeAudiogramMembers);
            return component;
        }
    }
}
