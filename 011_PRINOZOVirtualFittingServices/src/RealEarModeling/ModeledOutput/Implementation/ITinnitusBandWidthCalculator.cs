/*
 * Per-band contract: one method returns a correction for a band index, the other a tinnitus width
 * from a given band width.
 */
namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{

    public interface ITinnitusBandWidthCalculator
	{
        double GetBandWidthCorrection(int bandIndex);
        double GetWidthOfTinnitusBand(int bandIndex, double widthOfBand);
    }
}
