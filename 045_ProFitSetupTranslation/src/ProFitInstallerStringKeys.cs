namespace ProFitStringEnums;

/// <summary>
/// Keys of the installer's strings; a member's name is its key in the translation file (see
/// StringsForInstaller). Holds the keys that the uninstaller asks for.
/// </summary>
public enum ProFitInstallerStringKeys
{
    InstallLoadManifestTitle,
    InstallShieldCaptionMaintenance,
    InstallShieldCaptionMaintenanceButtonRemovePatch,
    InstallShieldCaptionMaintenanceButtonRepair,
    InstallShieldCaptionMaintenanceButtonUninstall,
    Keyid_Installer_BCancelText,
    Keyid_Installer_Case11,
    Keyid_Installer_NotAdminUninstall,
    Keyid_Installer_ProfitCurrentlyRunning,
    Keyid_Installer_RemovePatch,
    Keyid_Installer_RepairProFit,
    Keyid_Installer_SelectPatchToRemove,
    Keyid_Installer_SetupUtility,
    Keyid_Installer_UninstallProFit,
    WindowCancel
}
