/*
 * Gives each circuit configuration a fixed integer. The members are plain values, not flags, so
 * each combination, such as PB_DigVC_GMR_Dir_Coil (26), has its own number and is never built by
 * OR-ing PB, DigVC, Dir and Coil.
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    // Should match table Product.CircuitConfiguration
    public enum CircuitConfigurationName
    {
        /// <summary>
        /// Unknown (0) is the value of an unset field, and it is kept apart from None (1).
        /// </summary>
        Unknown = 0,
        None = 1,
        PB_DigVC_GMR = 2,
        PB_DigVC_GMR_Dir = 3,
        PB_DigVC_GMR_Coil = 4,
        PB_DigVC_GMR_Dir_Coil = 5,
        Rocker_GMR_Dir = 6,
        Rocker_Dir = 7,
        Rocker_GMR_Dir_Coil = 8,
        Rocker_Dir_Coil = 9,
        PB_DigVC = 10,
        GMR = 11,
        GMR_Dir = 12,
        DigVC_GMR = 13,
        DigVC_GMR_Dir = 14,
        DigVC_GMR_Coil = 15,
        DigVC_GMR_Dir_Coil = 16,
        GMR_Coil = 17,
        GMR_Dir_Coil = 18,
        PB = 19,
        PB_GMR = 20,
        PB_GMR_Dir = 21,
        PB_GMR_Coil = 22,
        PB_GMR_Dir_Coil = 23,
        PB_DigVC_Dir = 24,
        PB_DigVC_Coil = 25,
        PB_DigVC_Dir_Coil = 26,
        Dir = 27,
        DigVC = 28,
        DigVC_Dir = 29,
        DigVC_Coil = 30,
        DigVC_Dir_Coil = 31,
        Coil = 32,
        Dir_Coil = 33,
        PB_Dir = 34,
        PB_Coil = 35,
        PB_Dir_Coil = 36,
        /// <summary>
        /// The IFM variants take the last numbers, 37 to 39.
        /// </summary>
        Rocker_Dir_IFM = 37,
        Rocker_Dir_Coil_IFM = 38,
        PB_Dir_IFM = 39
    }
}
