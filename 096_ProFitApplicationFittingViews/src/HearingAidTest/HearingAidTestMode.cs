namespace ProFit.Application.FittingViews.HearingAidTest
{
    public enum HearingAidTestMode
    {
        /// <summary>
        /// Use the default test mode defined during initialization
        /// </summary>
        Default,

        /// <summary>
        /// Use the Full-On test mode when testing the HearingAid
        /// </summary>
        FullOnGain,

        /// <summary>
        /// Use the User Gain test mode when testing the HearingAid
        /// </summary>
        UserGain,

        /// <summary>
        /// Use the R.T.G. test mode when testing the HearingAid
        /// </summary>
        ReferenceTestGain,

        /// <summary>
        /// Use both R.T.G. and User Gain test modes when testing the HearingAid
        /// </summary>
        Mixed,

        /// <summary>
        /// Not one of the documented test modes. Default means the mode chosen at initialization,
        /// not this value.
        /// </summary>
        Unknown
    }
}
