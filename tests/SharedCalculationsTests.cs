/*
 * Checks two numeric helpers on tiny inputs. One test runs an adaptive filter on a one-bin
 * spectrum and compares which coefficient taps leave zero when taps are selected and when they are
 * not. The other checks that linear interpolation onto new points holds the end values outside the
 * old range.
 */
using PRINOZO.Common.EAModel.SharedCalculations;
using Xunit;

namespace ProFit.Tests.SharedCalculations
{
    public class WolaAdaptiveFilterTests
    {
        /// <summary>
        /// Number of spectrum bins; the filter constructor is given twice this value.
        /// </summary>
        private const uint Bins = 16;

        /// <summary>Runs two adapting blocks of one input tone and a desired echo of it; the second block sees the
        /// first block's spectrum in the tap-1 history.</summary>
        private static WolaFunComplexMatrix Adapt(uint[] whichTapsToUpdate)
        {
            var filter = new WolaAf(32, 32, 8, 2 * Bins, 0, 2, 8, 16000, 0.5f, 1.0f, 1.0f);
            filter.WhichTapsToUpdate = whichTapsToUpdate;
            var input = new WolaFunComplex(Bins);
            // Only bin 3 carries signal, so the assertions look at bin 3 of each tap.
            input.ComplexSetRealValue(1.0, 3);
            var desired = new WolaFunComplex(Bins);
            desired.ComplexSetRealValue(0.5, 3);
            for (var block = 0; block < 2; block++)
            {
                var error = new WolaFunComplex(Bins);
                filter.ProcessBlockFreq(input, desired, true, ref error);
            }

            return filter.GetCoefficients;
        }

        [Fact]
        public void OnlyTheSelectedTapsAdaptAndAllTapsAdaptWhenNoneAreSelected()
        {
            // A null selection is expected to adapt every tap, so taps 0 and 1 both move off zero
            // at bin 3.
            var all = Adapt(null);
            Assert.NotEqual(0.0, all.complexMatrix[0].ComplexGetRealValue(3));
            Assert.NotEqual(0.0, all.complexMatrix[1].ComplexGetRealValue(3));

            // With only tap 1 selected, tap 0 must stay exactly zero while tap 1 still adapts.
            var secondTapOnly = Adapt(new uint[] { 1 });
            Assert.Equal(0.0, secondTapOnly.complexMatrix[0].ComplexGetRealValue(3));
            Assert.NotEqual(0.0, secondTapOnly.complexMatrix[1].ComplexGetRealValue(3));
        }
    }

    public class VecfunTests
    {
        [Fact]
        public void LinearInterpolationHoldsTheEndValuesOutsideTheOldRange()
        {
            var result = new Vecfun(3);

            // Old points (1,10), (2,20), (3,30). The point 0.5 lies below the range and holds 10,
            // 2.5 lies halfway between 20 and 30 to give 25, and 4 lies above the range and holds
            // 30.
            result.FloatLinearInterpolate(new Vecfun(3u, new[] { 1f, 2f, 3f }), new Vecfun(3u, new[] { 10f, 20f, 30f }), 3, new Vecfun(3u, new[] { 0.5f, 2.5f, 4f }), 3);

            Assert.Equal(new[] { 10f, 25f, 30f }, result.array);
        }
    }
}
