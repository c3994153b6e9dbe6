/*
 * Keeps a response graph's vertical range as a window YGridSpan units tall, running from YAxisMin
 * to YAxisMax and bounded by YAxisFloor and YAxisCeiling, which subclasses may override.
 * CalculateAutoCenter is abstract; overrides are expected to fill the protected fields, using the
 * rounding helpers and EnsureValidYAxisMax or EnsureValidYAxisMin to keep the window inside the
 * bounds. NegotiateAutoCenter then aligns two instances so both ears show the same window.
 */
namespace ProFit.Application.FittingLogicCore
{
    public abstract class AutoCenterBase
    {
        public const int MAXIMUM_Y_AXIS = 150;
        public const int MINIMUM_Y_AXIS = 0;
        public const int Y_GRID_SPAN = 100;

        /// <summary>
        /// With the default minimum of 0, the starting window is 0 to 100, which is one default
        /// grid span.
        /// </summary>
        protected int m_YAxisMax = 100;
        protected int m_YAxisMin;

        public abstract void CalculateAutoCenter(IFittingInstrument fittingInstrument, PRINOZO.VirtualFitting.ComponentFramework.Data.ITarget target, IModelSpectrums displayCurves);
        protected static int RoundToNearest10(int valueToRound)
        {
            // Adds 5 before dropping the remainder, so 47 gives 50, 45 gives 50 and 44 gives 40.
            return valueToRound + 5 - ((valueToRound + 5) % 10);
        }

        protected static int RoundDownToNearest10(int valueToRound)
        {
            // Drops the remainder, so 47 gives 40.
            return valueToRound - (valueToRound % 10);
        }

        protected static int RoundUpToNearest10(int valueToRound)
        {
            // Always moves up, even from an exact multiple: 47 gives 50, and 40 also gives 50.
            return valueToRound + 10 - (valueToRound % 10);
        }

        protected int EnsureValidYAxisMax(int calculatedYAxisMax)
        {
            var validYAxisMax = calculatedYAxisMax;

            // With the defaults, 170 is capped at 150. A value of 80 becomes 100, because 80 minus
            // 100 falls below the floor of 0. A value of 120 stays as it is.
            if (calculatedYAxisMax > this.YAxisCeiling)
            {
                validYAxisMax = this.YAxisCeiling;
            }
            else if ((calculatedYAxisMax - this.YGridSpan) < this.YAxisFloor)
            {
                validYAxisMax = this.YAxisFloor + this.YGridSpan;
            }
            return validYAxisMax;
        }

        protected int EnsureValidYAxisMin(int calculatedYAxisMin)
        {
            // Clamps the window's top rather than its bottom, so both bounds obey one rule. For
            // example, 60 tests 160, which is capped to 150, giving a minimum of 50.
            var validYAxisMax = this.EnsureValidYAxisMax(calculatedYAxisMin + this.YGridSpan);
            var validYAxisMin = validYAxisMax - this.YGridSpan;
            return validYAxisMin;
        }

        public virtual int YAxisCeiling => MAXIMUM_Y_AXIS;

        public virtual int YAxisFloor => MINIMUM_Y_AXIS;

        public virtual int YGridSpan => Y_GRID_SPAN;

        public int YAxisMin => this.m_YAxisMin;

        public int YAxisMax => this.m_YAxisMax;

        public virtual void CalculateAutoCenter(PRINOZO.Common.ComponentFramework.Data.Spectrum softTargetCurve, PRINOZO.Common.ComponentFramework.Data.Spectrum loudTargetCurve, IModelSpectrums displayCurves)
        {
        }

        public virtual void ApplyRules(AutoCenterResponseVisibilityCriteria responseVisibilityCriteria)
        {
        }

        public virtual void NegotiateAutoCenter(AutoCenterResponseVisibilityCriteria responseVisibilityCriteria, AutoCenterBase otherSideAutoCenter)
        {
        }

        public virtual void NegotiateAutoCenter(AutoCenterBase otherSideAutoCenter)
        {
            // When the maxima are already equal, both windows are left untouched.
            if (this.m_YAxisMax != otherSideAutoCenter.m_YAxisMax)
            {
                // Averages with integer division and then rounds. For example, 100 and 130 give
                // 115, which rounds to 120, so both sides get 20 to 120. Both minima use this
                // instance's YGridSpan.
                var separateEarsAutoCenterMax = RoundToNearest10((this.m_YAxisMax + otherSideAutoCenter.m_YAxisMax) / 2);
                var binauralLinkedAutoCenterMin = separateEarsAutoCenterMax - this.YGridSpan;

                this.m_YAxisMax = separateEarsAutoCenterMax;
                this.m_YAxisMin = binauralLinkedAutoCenterMin;
                otherSideAutoCenter.m_YAxisMax = separateEarsAutoCenterMax;
                otherSideAutoCenter.m_YAxisMin = binauralLinkedAutoCenterMin;
            }
        }
    }
}
