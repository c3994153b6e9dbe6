using System.ComponentModel;

namespace ProFit.Application.FittingViews.Tinnitus
{
    /// <summary>
    /// The <see cref="DefaultValueAttribute"/> is used to indicate which value should be the default when calling <see cref="TinnitusAccordionViewModel.BindToProperty"/>
    /// </summary>
    public enum TinnitusAccordionSectionType
    {
        /// <summary>
        /// Stimulus is the only section whose default is true.
        /// </summary>
        [DefaultValue(true)]
        Stimulus,

        [DefaultValue(false)]
        FineTuning,

        [DefaultValue(false)]
        CopySettingsTargetMatch,
    }
}
