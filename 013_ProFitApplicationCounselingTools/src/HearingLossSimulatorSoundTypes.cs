namespace ProFit.Application.CounselingTools
{
    /// <summary>
    /// A list of the possible sound types the counseling tool sounds can be.
    /// </summary>
    public class HearingLossSimulatorSoundTypes
    {
        /// <summary>
        /// An adult male speaking.
        /// </summary>
        public const string AdultMale = "AdultMale";

        /// <summary>
        /// An adult female speaking.
        /// </summary>
        public const string AdultFemale = "AdultFemale";

        /// <summary>
        /// The ringing of a cell phone.
        /// </summary>
        public const string CellPhone = "CellPhone";

        /// <summary>
        /// A child speaking.
        /// </summary>
        public const string Child = "Child";

        /// <summary>
        /// A lawnmower running.
        /// </summary>
        public const string Lawnmower = "Lawnmower";

        /// <summary>
        /// A taxi moving on pavement.
        /// </summary>
        public const string TaxiCab = "TaxiCab";

        /// <summary>
        /// A tree moving in the wind.
        /// </summary>
        public const string Tree = "Tree";

        /// <summary>
        /// Running water.
        /// </summary>
        public const string Water = "Water";
    }
}
