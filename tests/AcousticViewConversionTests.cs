/*
 * Builds the acoustic view conversion service through its factory and checks it on a three-band
 * 2cc response. The response is converted to 2cc gain by taking away the input spectrum, then
 * converted back to a response by adding the input again.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion.Factory;
using Xunit;

namespace ProFit.Tests.RealEarModeling
{
    /// <summary>
    /// The acoustic view conversion service as its factory creates it: 2cc coupler output and 2cc gain.
    /// </summary>
    public class AcousticViewConversionTests
    {
        [Fact]
        public void TwoCcResponseTurnsIntoTwoCcGainAndBack()
        {
            // The factory is given a null context and still creates the service.
            var service = (IAcousticViewConversionService)new AcousticViewConversionServiceFactory().CreateComponent(null);
            var definition = new SpectrumDefinition(new[] { 500, 1000, 2000 });
            var input = new Spectrum(new[] { 65.0, 60.0, 55.0 }, definition);
            var response = new FittingSpectrum(new Spectrum(new[] { 90.0, 95.0, 100.0 }, definition), input, 65,
                CouplerMode.TwoCc, InputStimulusType.Speech, LevelUnit.dBSPL);

            var gain = service.ConvertToTwoCCGain(response, FittingFormulaName.NalNl2);
            var back = service.ConvertToTwoCCResponse(gain, FittingFormulaName.NalNl2);

            Assert.Equal((CouplerMode.TwoCc, LevelUnit.Gain), (gain.CouplerMode, gain.LevelUnit));
            // Each gain is the output minus the input: 90-65=25, 95-60=35, 100-55=45.
            Assert.Equal(new[] { 25.0, 35.0, 45.0 }, gain.GetOutputSpectrum().Levels);
            Assert.Equal((CouplerMode.TwoCc, LevelUnit.dBSPL), (back.CouplerMode, back.LevelUnit));
            // Adding the input back restores the original levels exactly.
            Assert.Equal(new[] { 90.0, 95.0, 100.0 }, back.GetOutputSpectrum().Levels);
        }
    }
}
