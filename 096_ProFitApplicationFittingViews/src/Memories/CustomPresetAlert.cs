/*
 * Alert states for a custom preset, covering none, login, data-pull and validation problems.
 */
namespace ProFit.Application.FittingViews.Memories;

public enum CustomPresetAlert
{
    Undefined,
    None,
    CorruptedCustomPreset,
    NotLoggedIn,
    DataNotPulled,
    ValidationError,
    ManualRetry,
    SerialNumberValidationError,
}
