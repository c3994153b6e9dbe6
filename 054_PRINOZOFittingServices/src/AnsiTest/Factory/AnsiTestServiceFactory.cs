/*
 * Creates the ANSI test service for a virtual hearing aid whose creation data carries ANSI test
 * factory options. IsComponentSupportedFor checks that chain of references for null.
 * CreateComponent chooses parameter identifiers depending on whether the firmware platform is
 * Piccolo, then passes them to AnsiTestService with the hearing aid and the forced-volume option.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Fitting.Services.AnsiTest.Implementation;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System;

namespace PRINOZO.Fitting.Services.AnsiTest.Factory
{
    public class AnsiTestServiceFactory : FittingServiceFactory
    {
        /// <summary>
        /// Single-name identifiers built from these constants apply only to non-Piccolo platforms.
        /// </summary>
        public const string AutomaticTelephoneResponseMemoryIndex = "UI_ATRMemoryIndex";

        public const string WidebandOCLPlusEnable = "WidebandOCLPlusEnable";

        public override Type ComponentType { get; } = typeof(IAnsiTestService);

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // Checked explicitly because the null-conditional chain below starts from a member of
            // VirtualHearingAid itself.
            if (context.VirtualHearingAid == null)
            {
                return false;
            }
            return context.VirtualHearingAid.VirtualHearingAidCreationData?.ServiceFactoryContext?.FactoryOptions?.AnsiTest != null;
        }

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            bool isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            // Piccolo uses a two-part identifier with a group and a name. Other platforms use the
            // single-name constant.
            ParameterIdentifier ATR_MEMORY_INDEX_PARAMETER_IDENTIFIER = isPiccolo ? new ParameterIdentifier("UserInterface", "AtrMemoryIndex") :
                                                                        new ParameterIdentifier(AutomaticTelephoneResponseMemoryIndex);
            // Piccolo gets no wideband identifier at all, so AnsiTestService receives null for it.
            var WIDEBAND_OCL_PLUS_ENABLE_PARAMETER_IDENTIFIER = isPiccolo ? (ParameterIdentifier?)null : new ParameterIdentifier(WidebandOCLPlusEnable);
            
            // Dereferenced without null checks, relying on IsComponentSupportedFor having returned
            // true for this context.
            IFactoryOptions factoryOptions = context.VirtualHearingAid.VirtualHearingAidCreationData.ServiceFactoryContext.FactoryOptions;
            return new AnsiTestService(context.VirtualHearingAid, ATR_MEMORY_INDEX_PARAMETER_IDENTIFIER, 
                WIDEBAND_OCL_PLUS_ENABLE_PARAMETER_IDENTIFIER, factoryOptions.AnsiTest.ForceVolumeForFullOnGainMode);
        }
    }
}
