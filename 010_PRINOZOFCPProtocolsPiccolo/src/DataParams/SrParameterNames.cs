namespace PRINOZO.FCP.Protocols.Piccolo.DataParams
{
    /// <summary>
    /// Names of the logical parameters that the Sr commands and events provide.
    /// </summary>
    public static class SrParameterNames
    {
        public const string GetCapabilities = "Sr.GetCapabilities";

        public const string SmartReminders = "Sr.SmartReminders";

        public const string SrControlsChanged = "Sr.SrControlsChanged";

        public const string SrStatusChanged = "Sr.SrStatusChanged";
    }
}
