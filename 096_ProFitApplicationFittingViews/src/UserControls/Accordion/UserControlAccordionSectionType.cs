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
        PowerOnDelay
    }
}
