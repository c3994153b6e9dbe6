/*
 * Defines the two fit type values, Occluded and Open, as get-only static instances that wrap the
 * strings passed to the base constructor.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.FitType
{
    public class FitType : StringEnumerationBase<FitType>
    {
        public FitType()
        {
        }

        public FitType(string setting) : base(setting)
        {
        }

        public static FitType Occluded { get; } = new FitType("Occluded");
        public static FitType Open { get; } = new FitType("Open");
    }
}
