namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Nl2
{
    /// <summary>
    /// Extension methods to simulate c class type methods used in Nal custom code
    /// </summary>
    static class CPlusPlusExtensions
    {
        /// <summary>
        /// Method to emulate boolean conversion done in c method calls where we pass a
        /// boolean value
        /// </summary>
        /// <param name="number"></param>
        /// <returns>bool</returns>
        public static bool Boolify(this int number) => number != 0;
    }
}
