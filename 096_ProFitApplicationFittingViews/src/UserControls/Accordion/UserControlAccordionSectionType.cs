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

        // 042 Commands/Directors: names the commands and directors use
        EquipmentSelfTest = 7,
        NotShown = 8,
    }
}
