using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.Framework.Communications;

/// <summary>
/// Result of dialog that prompts for Receiver Size and Power on Devices3 application.
/// </summary>
public record ProgramReceiverDialogResult(
    bool IsCanceled,
    ReceiverPowerLevel ReceiverPowerLevel,
    CustomCasedReceiverModel ReceiverModel);
