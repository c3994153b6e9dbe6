/*
 * Builds an environments feature from hand-made feature data and puts it, as the only feature,
 * into a service factory context. Reflection discovery then creates the input stimulus provider
 * from that context. The test asks for sinusoid stimuli at four input levels over a two-point
 * spectrum and checks which levels are kept and what each kept stimulus holds.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Discovery;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Data;
using PRINOZO.VirtualFitting.Services.Framework.Discovery;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using ProFit.Tests.Features;
using Xunit;

namespace ProFit.Tests.RealEarModeling
{
    /// <summary>
    /// The input stimulus provider as the service discovery makes it beside an environments feature.
    /// </summary>
    public class InputStimulusProviderTests
    {
        [Fact]
        public void StimuliKeepTheFirstSoftLevelAndEveryLouderOne()
        {
            var wiring = new FeatureWiring();
            var environments = new FeatureData
            {
                AdjustmentDataDictionary = new Dictionary<string, AdjustmentData>
                {
                    ["Environment"] = new AdjustmentData
                    {
                        PositionMapData = FeatureWiring.PositionMapDataFor("MemoryEnvironment", "int", ApplicablePreset.OneParameterPerPreset, null,
                            ("Normal", "0"), ("Telephone", "1")),
                    },
                },
            };
            var featureContext = wiring.CreateContext(new Dictionary<string, FeatureData> { ["Environments"] = environments }, new HearingAidConfiguration());
            // Single throws unless exactly one discovered factory supplies IEnvironmentsFeature,
            // so a missing or duplicated feature fails here.
            var feature = new ReflectionFeatureDiscoveryMechanism().SupportedComponentFactories(featureContext)
                .Single(f => f.ComponentType == typeof(IEnvironmentsFeature)).CreateComponent(featureContext);
            // The feature created above is the only one the service sees, and the service data
            // dictionary is empty.
            var context = new VirtualFittingServiceFactoryContext(new HearingAidConfiguration(), featureContext.FirmwareConfigurationVersion, null,
                wiring.Presets, null, new[] { (IFeature)feature }, new Dictionary<string, ServiceData>(), null, null, Logger.Common(), null,
                ApplicationCache.Common, FactoryOptions.Fitting);
            var service = (IInputStimulusProviderService)new ReflectionVirtualFittingServiceDiscoveryMechanism().SupportedComponentFactories(context)
                .Single(f => f.ComponentType == typeof(IInputStimulusProviderService)).CreateComponent(context);
            // The definition has two points, 500 and 1000. Each stimulus therefore carries two
            // levels.
            var definition = new SpectrumDefinition(new[] { 500, 1000 });

            var stimuli = service.GetInputStimulus(new[] { 50, 55, 65, 80 }, InputStimulusType.Sinusoid, EnvironmentName.Normal,
                FittingFormulaName.Nalr, definition, Bandwidth.HundredHz, false);

            // From 50, 55, 65 and 80, the first soft level 50 and the louder 65 and 80 are kept,
            // while 55 is dropped.
            Assert.Equal(new[] { 50, 65, 80 }, stimuli.Keys.OrderBy(k => k));
            // Both spectrum points of the 65 stimulus hold the requested 65.
            Assert.Equal(new[] { 65.0, 65.0 }, stimuli[65].Levels);
        }
    }
}
