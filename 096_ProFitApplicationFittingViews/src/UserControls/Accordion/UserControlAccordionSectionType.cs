namespace ProFit.Application.FittingViews.UserControls.Accordion
{
    public enum UserControlAccordionSectionType
    {
        /// <summary>
        /// Sections of the user control accordion.
        /// </summary>
        UserControlSettings,
        VCReserveGainStepSize,
        TinnitusReserveOutputStepSize,
        AdditionalConfigurationOptions,
        BooleanAdjustments,
        ContextualUIAdjustments,
        PowerOnDelay,

        // 042 Commands/Directors: the section the power-on-delay view opens on, and the one a later visit opens on again
        EquipmentSelfTest = PowerOnDelay,
        NotShown = UserControlSettings,
    }
}
