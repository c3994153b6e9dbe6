using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.DataAccess;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// IsOutputReferredOclEnabled is a nullable bool, so callers must handle null as well as true
    /// and false.
    /// </summary>
    public interface IOclProvider
    {
        /// <summary>
        /// Gets a value indicating whether is ouput referred ocl enabled.
        /// </summary>
        bool? IsOutputReferredOclEnabled { get; }

        /// <summary>
        /// Updates the is ouput referred ocl enable flag to turn on or off.
        /// </summary>
        /// <param name="turnOn">true to turn it on.</param>
        void UpdateOutputReferredOclEnable(bool turnOn);
    }
}
