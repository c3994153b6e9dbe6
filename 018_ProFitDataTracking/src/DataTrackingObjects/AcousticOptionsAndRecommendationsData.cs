namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// an object for tracking the values of acoustic options in the various PACs as well as
    /// acoustics that where recommended by ProFIT
    /// </summary>
    public class AcousticOptionsAndRecommendationsData
    {
        /// <summary>
        /// Each acoustic option is tracked on its own, so one property can be flagged as
        /// recommended while the others are not.
        /// </summary>
        public SingleAcousticOptionDataTrackingUnit ReceiverType { get; set; }
        public SingleAcousticOptionDataTrackingUnit ReceiverMatrix { get; set; }
        public SingleAcousticOptionDataTrackingUnit Connector { get; set; }
        public SingleAcousticOptionDataTrackingUnit TubeSize { get; set; }
        public SingleAcousticOptionDataTrackingUnit EarpieceType { get; set; }
        public SingleAcousticOptionDataTrackingUnit Earbud { get; set; }
        public SingleAcousticOptionDataTrackingUnit Vent { get; set; }

    }

    /// <summary>
    /// an object for tracking the value of one acoustic option in the acoustics PACs
    /// </summary>
    public class SingleAcousticOptionDataTrackingUnit
    {
        public string AcousticOption;
        public bool IsRecommended;

        /// <summary>
        /// Produces the logged text; a recommended option gets a " - recommended" suffix, so "Dome"
        /// becomes "Dome - recommended".
        /// </summary>
        public override string ToString()
        {
            if (IsRecommended)
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - recommended", AcousticOption);
            }
            return AcousticOption;
        }
    }
}
