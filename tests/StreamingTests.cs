using System.Collections.Generic;
using System.Linq;
using PRINOZO.App.HearingAid.PC;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Tests.SessionSerialization;
using Xunit;

namespace ProFit.Tests.Streaming
{
    public class StreamingTests
    {
        // Fitting: fine tuning a gain of a preset clears that preset's streaming equalizer (3 dB in the factory settings), which
        // the streaming preset's helper does once the dependency resolver has handed it the preset's MECO controls.
        [Fact]
        public void FineTuningAGainResetsThePresetsStreamingEqualizer()
        {
            using var product = new PiccoloAidProduct();
            var aid = product.CreateAid(product.CreateFactory(new PCVirtualFittingServiceDiscoveryMechanism()));
            IReadOnlyList<double> Equalizer() =>
                ((IEnumerable<double>)aid.SerializationOrchestrator.Serialize(true)[ParameterIdentifier.Parse("Memory1.StreamingEqualizerGain")]).ToList();
            Assert.All(Equalizer(), gain => Assert.Equal(3, gain));

            var gainSoft = aid.GetComponent<IMecoFeature>().FeaturePresets[0].GainSoft[14];
            gainSoft.Position = gainSoft.PositionMap.OrderedPositions.First(position => position > gainSoft.Position);

            Assert.All(Equalizer(), gain => Assert.Equal(0, gain));
        }
    }
}
