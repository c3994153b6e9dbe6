/*
 * Builds the application's WPF top-level menu bar from command objects and offers lookups over it
 * afterwards. InitializeTopLevelMenu stores the host Menu and adds six submenus; each submenu
 * comes from CreateMenu, tagged with its UIActionCategory, and each entry comes from
 * CreateMenuItem, which makes its IButtonCommand the DataContext and binds command, visibility,
 * caption, tooltip and check state to it. The MenuItemId kept in each entry's Tag is what
 * GetCommand searches for, and the category tag is what GetMenu matches.
 * CreateNoahRegistrationMenuItems appends to the Tools submenu, so it depends on
 * InitializeTopLevelMenu having run first on the shared singleton.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Menu;

/// <summary>
/// Handles functionality for the top level menu
/// </summary>
public class MenuManager
{
    #region properties and constructors

    /// <summary>
    /// This is implemented this way because there is a desire to use it
    /// before Main window is instantiated.
    /// </summary>
    public static MenuManager Instance => _instance ??= new MenuManager();
    /// <summary>
    /// Backing field for the lazily created singleton; it stays null until Instance is first read,
    /// and every later read returns the same object, so TopLevelMenu is shared by all callers.
    /// </summary>
    private static MenuManager _instance;

    /// <summary>
    /// The top level Menu control
    /// </summary>
    public System.Windows.Controls.Menu TopLevelMenu { get; private set; }

    #endregion

    #region methods

    /// <summary>
    /// Initializes the menu source
    /// </summary>
    public void InitializeTopLevelMenu(System.Windows.Controls.Menu topLevelMenu)
    {
        // Kept so that GetMenu, GetCommand and CreateNoahRegistrationMenuItems can search it
        // later; Items is not cleared, so a second call would add a second set of six submenus
        // after the first.
        TopLevelMenu = topLevelMenu;

        // The order of these Add calls is the left-to-right order of the submenus in the menu bar.
        TopLevelMenu.Items.Add(CreateFileMenu());
        TopLevelMenu.Items.Add(CreateEditMenu());
        TopLevelMenu.Items.Add(CreatePreferencesMenu());
        TopLevelMenu.Items.Add(CreateToolsMenu());
        TopLevelMenu.Items.Add(CreateDisplayMenu());
        TopLevelMenu.Items.Add(CreateHelpMenu());
    }

    #endregion

    #region private methods

    #region FILE
    /// <summary>
    /// Each entry pairs a MenuItemId (used for click tracking and GetCommand) with an automation id
    /// and a freshly created command that supplies the caption, availability and action through
    /// bindings.
    /// </summary>
    private MenuItem CreateFileMenu()
    {
        // Save and SaveAs share one command type and differ only in the SessionSaveReason passed
        // in; the separators only group entries visually.
        return CreateMenu
        (
            UIActionCategory.View_FILE_Menu,
            "File",
            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FileG),
            new Control[]
            {
                CreateMenuItem(MenuItemId.File_New, "New", new Commands.Menu.NewSessionCommand(UIActionCategory.View_FILE_Menu)),
                CreateMenuItem(MenuItemId.File_Open, "Open", new Commands.Menu.OpenSessionCommand(UIActionCategory.View_FILE_Menu)),
                CreateMenuItem(MenuItemId.File_Save, "Save", new Commands.Menu.SaveSessionCommand(UIActionCategory.View_FILE_Menu, ProFit.Application.MVC.Controllers.SessionSaveReason.ExplicitSave)),
                CreateMenuItem(MenuItemId.File_SaveAs, "SaveAs", new Commands.Menu.SaveSessionCommand(UIActionCategory.View_FILE_Menu, ProFit.Application.MVC.Controllers.SessionSaveReason.ExplicitSaveAs)),
                new Separator(),
                CreateMenuItem(MenuItemId.File_Print, "Print", new Commands.Menu.OpenPrintCommand(UIActionCategory.View_FILE_Menu)),
                new Separator(),
                CreateMenuItem(MenuItemId.File_Close, "Close", new Commands.Menu.CloseApplicationCommand())
            }
        );
    }
    #endregion

    #region EDIT
    /// <summary>
    /// The two copy entries use the same command type, and the Side argument is the only difference
    /// between them: Right for CopyLTR and Left for CopyRTL.
    /// </summary>
    private MenuItem CreateEditMenu()
    {
        return CreateMenu
        (
            UIActionCategory.View_EDIT_Menu,
            "Edit",
            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Edit),
            new Control[]
            {
                CreateMenuItem(MenuItemId.Edit_Undo, "Undo", new Commands.Menu.UndoCommand(UIActionCategory.View_EDIT_Menu)),
                CreateMenuItem(MenuItemId.Edit_Redo, "Redo", new Commands.Menu.RedoCommand(UIActionCategory.View_EDIT_Menu)),
                new Separator(),
                CreateMenuItem(MenuItemId.Edit_CopyLTOR, "CopyLTR", new Commands.Menu.CopySideToSideCommand(UIActionCategory.View_EDIT_Menu, PRINOZO.Common.ComponentFramework.Data.Side.Right)),
                CreateMenuItem(MenuItemId.Edit_CopyRTOL, "CopyRTL",new Commands.Menu.CopySideToSideCommand(UIActionCategory.View_EDIT_Menu, PRINOZO.Common.ComponentFramework.Data.Side.Left))
            }
        );
    }
    #endregion

    #region PREFERENCES
    /// <summary>
    /// Every entry opens the same preferences command type, and the UserPreferenceTab argument
    /// selects which tab it opens.
    /// </summary>
    private MenuItem CreatePreferencesMenu()
    {
        return CreateMenu
        (
            UIActionCategory.View_PREFERENCES_Menu,
            "Preferences",
            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PreferencesG),
            new Control[]
            {
                CreateMenuItem(MenuItemId.Preferences_General, "General", new Commands.Menu.OpenPreferencesCommand(UIActionCategory.View_PREFERENCES_Menu, Dialogs.UserPreferences.Wpf.UserPreferenceTab.General)),
                CreateMenuItem(MenuItemId.Preferences_Target, "Target", new Commands.Menu.OpenPreferencesCommand(UIActionCategory.View_PREFERENCES_Menu, Dialogs.UserPreferences.Wpf.UserPreferenceTab.Target)),
                CreateMenuItem(MenuItemId.Preferences_AutoRealEar, "AutoRealEar",new Commands.Menu.OpenPreferencesCommand(UIActionCategory.View_PREFERENCES_Menu, Dialogs.UserPreferences.Wpf.UserPreferenceTab.AutoRealEar)),
                CreateMenuItem(MenuItemId.Preferences_Shipping, "Shipping", new Commands.Menu.OpenPreferencesCommand(UIActionCategory.View_PREFERENCES_Menu, Dialogs.UserPreferences.Wpf.UserPreferenceTab.Shipping)),
                CreateMenuItem(MenuItemId.Preferences_AudioFileMgmt, "AudioFileManagement", new Commands.Menu.OpenPreferencesCommand(UIActionCategory.View_PREFERENCES_Menu, Dialogs.UserPreferences.Wpf.UserPreferenceTab.AudioFileManagement)),
                CreateMenuItem(MenuItemId.Preferences_Reports, "Reports", new Commands.Menu.OpenPreferencesCommand(UIActionCategory.View_PREFERENCES_Menu, Dialogs.UserPreferences.Wpf.UserPreferenceTab.Reports)),
                CreateMenuItem(MenuItemId.Preferences_DeviceGuideTips, "DeviceGuideTips", new Commands.Menu.OpenPreferencesCommand(UIActionCategory.View_PREFERENCES_Menu, Dialogs.UserPreferences.Wpf.UserPreferenceTab.DeviceGuideTips)),
                CreateMenuItem(MenuItemId.Preferences_Connect, "Connect", new Commands.Menu.OpenPreferencesCommand(UIActionCategory.View_PREFERENCES_Menu, Dialogs.UserPreferences.Wpf.UserPreferenceTab.Connect)),
                CreateMenuItem(MenuItemId.Preferences_Configuration, "Configuration", new Commands.Menu.OpenPreferencesCommand(UIActionCategory.View_PREFERENCES_Menu, Dialogs.UserPreferences.Wpf.UserPreferenceTab.Configuration))
            }
        );
    }
    #endregion

    #region TOOLS
    /// <summary>
    /// No separators here, so these thirteen entries appear as one uninterrupted list until
    /// CreateNoahRegistrationMenuItems appends its own separator and submenus.
    /// </summary>
    private MenuItem CreateToolsMenu()
    {
        return CreateMenu
        (
            UIActionCategory.View_TOOLS_Menu,
            "Tools",
            ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ToolsG),
            new Control[]
            {
                CreateMenuItem(MenuItemId.Tools_ResetToFactory, "SetToShipSettings", new Commands.Menu.LaunchResetToFactoryCommand(UIActionCategory.View_TOOLS_Menu)),
                CreateMenuItem(MenuItemId.Tools_ShipMode, "ShipMode", new Commands.Menu.SetToShipModeCommand(UIActionCategory.View_TOOLS_Menu)),
                CreateMenuItem(MenuItemId.Tools_Communications, "Communications", new Commands.Menu.OpenProgrammersCommand(UIActionCategory.View_TOOLS_Menu)),
                CreateMenuItem(MenuItemId.Tools_MediaPlayer, "MediaPlayer", new Commands.Menu.OpenMediaPlayerCommand(UIActionCategory.View_TOOLS_Menu)),
                CreateMenuItem(MenuItemId.Tools_SerialNumberOverride, "SerialNumberOverride", new Commands.Menu.OpenSerialNumberOverrideCommand(UIActionCategory.View_TOOLS_Menu)),
                CreateMenuItem(MenuItemId.Tools_ShowTranslations, "ShowTranslations", new Commands.Menu.ShowTranslationsCommand(UIActionCategory.View_TOOLS_Menu)),
                CreateMenuItem(MenuItemId.Tools_DeviceAccessSettings, "DeviceAccessSettings", new Commands.Menu.OpenDeviceAccessSettingsCommand(UIActionCategory.View_TOOLS_Menu)),
                CreateMenuItem(MenuItemId.Tools_ScifMode, "ScifMode", new Commands.Menu.Tools.OpenScifModeCommand(UIActionCategory.View_TOOLS_Menu)),
                CreateMenuItem(MenuItemId.Tools_BluetoothCommunication, "BluetoothCommunication", new Commands.Menu.Tools.OpenBluetoothCommunicationCommand(UIActionCategory.View_TOOLS_Menu)),
                CreateMenuItem(MenuItemId.Tools_ClearRealEarMeasurement, "ClearRealEarMeasurement", new Commands.Tools.ClearREMTargetMatchCommand(UIActionCategory.View_TOOLS_Menu)),
                CreateMenuItem(MenuItemId.Tools_ClearTalnomexBasedAcousticModeling, "ClearTalnomexBasedAcousticModeling", new Commands.Menu.Tools.ClearTalnomexBasedAcousticModelingCommand(UIActionCategory.View_TOOLS_Menu)),
                CreateMenuItem(MenuItemId.Tools_ClearAutoFitAcousticMeasure, "ClearAutoFitAcousticMeasure", new Commands.Menu.Tools.ClearAutoFitAcousticMeasureCommand(UIActionCategory.View_TOOLS_Menu)),
                CreateMenuItem(MenuItemId.Tools_ExportParameterSnapshotData, "ExportCustomSnapshot", new Commands.Menu.ExportCustomProgramSnapshotParametersCommand(UIActionCategory.View_TOOLS_Menu))
            }
        );
    }
    #endregion

    #region DISPLAY
    /// <summary>
    /// The menu's own caption uses the View string key although its automation id is "Display";
    /// entry captions come from each command's Caption binding instead.
    /// </summary>
    private MenuItem CreateDisplayMenu()
    {
        return CreateMenu
        (
            UIActionCategory.View_DISPLAY_Menu,
            "Display",
            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ViewG),
            new Control[]
            {
                CreateMenuItem(MenuItemId.Display_GV_2CG, "2CouplerGain", new Commands.Menu.ChangeGraphDisplayMode_2CG_Command(UIActionCategory.View_DISPLAY_Menu)),
                CreateMenuItem(MenuItemId.Display_GV_2CSPL, "2CouplerSPL", new Commands.Menu.ChangeGraphDisplayMode_2CSPL_Command(UIActionCategory.View_DISPLAY_Menu)),
                CreateMenuItem(MenuItemId.Display_GV_SIG, "SimulatedInsertionGain", new Commands.Menu.ChangeGraphDisplayMode_SIG_Command(UIActionCategory.View_DISPLAY_Menu)),
                CreateMenuItem(MenuItemId.Display_GV_SRESPL, "SimulatedRealEar", new Commands.Menu.ChangeGraphDisplayMode_SRESPL_Command(UIActionCategory.View_DISPLAY_Menu)),
                new Separator(),
                CreateMenuItem(MenuItemId.Display_GV_Multicurve, "MultiCurve", new Commands.Menu.ChangeGraphDisplayMode_Multicurve_Command(UIActionCategory.View_DISPLAY_Menu)),
                new Separator(),
                CreateMenuItem(MenuItemId.Display_Speech, "Speech", new Commands.Menu.ChangeGraphDisplayMode_InputStimulusSpeech_Command(UIActionCategory.View_DISPLAY_Menu)),
                CreateMenuItem(MenuItemId.Display_Sinusoid, "Sinusoid", new Commands.Menu.ChangeGraphDisplayMode_InputStimulusSinusoid_Command(UIActionCategory.View_DISPLAY_Menu)),
                new Separator(),
                CreateMenuItem(MenuItemId.Display_Input, "Input", new Commands.Menu.ChangeGraphDisplayMode_ShowInput_Command(UIActionCategory.View_DISPLAY_Menu)),
                CreateMenuItem(MenuItemId.Display_DeviceGain, "DeviceGain", new Commands.Menu.ChangeGraphDisplayMode_ShowDeviceGain_Command(UIActionCategory.View_DISPLAY_Menu)),
                CreateMenuItem(MenuItemId.Display_TechnicalToolbox, "NextGenTechnicalToolbox", new Commands.Menu.OpenTechnicalToolboxCommand(UIActionCategory.View_DISPLAY_Menu)),
                CreateMenuItem(MenuItemId.Display_MemoryDiagnostics, "MemoryDiagnostics", new Commands.Menu.OpenMemoryDiagnosticsCommand()),
                CreateMenuItem(MenuItemId.Display_TestUIBlocking, "TestUIBlocking", new Commands.Menu.OpenTestUIBlockingCommand()),
                CreateMenuItem(MenuItemId.Display_HTTPToolkit, "HTTPToolkit", new Commands.Menu.Display.OpenHTTPToolkitCommand())
            }
        );
    }
    #endregion

    #region HELP
    /// <summary>
    /// Two entries are captured in locals so that a separator can be tied to each one's visibility.
    /// </summary>
    private MenuItem CreateHelpMenu()
    {
        // Array initializer elements are evaluated in order, so each local is assigned before the
        // CreateLinkedVisibilitySeparator call that follows it in the list reads it.
        MenuItem assistantMenuItem, checkForUpdatesMenuItem;
        // When the assistant or check-for-updates entry collapses because its command is
        // unavailable, the separator linked to it collapses too, so no orphan separator is left
        // behind.
        return CreateMenu
        (
            UIActionCategory.View_HELP_Menu,
            "Help",
            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HelpG),
            new Control[]
            {
                assistantMenuItem = CreateMenuItem(MenuItemId.Help_GenAIProFitAssistant, "GenAIProFitAssistant", new Commands.Menu.NavigateToGenAIProFitAssistantCommand(UIActionCategory.View_HELP_Menu)),
                CreateLinkedVisibilitySeparator(assistantMenuItem),
                CreateMenuItem(MenuItemId.Help_ReportAProblem, "ReportAProblem", new Commands.Menu.OpenReportAProblemCommand(UIActionCategory.View_HELP_Menu)),
                CreateMenuItem(MenuItemId.Help_PreviousProblemSubmissions, "PreviousProblemSubmissions", new Commands.Menu.OpenPreviousProblemSubmissionsCommand(UIActionCategory.View_HELP_Menu)),
                new Separator(),
                CreateMenuItem(MenuItemId.Help_ProFit, "HelpProFit", new Commands.Menu.NavigateToHelpCommand(UIActionCategory.View_HELP_Menu)),
                CreateMenuItem(MenuItemId.Help_ManufacturerOnline, "ManufacturerOnline", new Commands.Menu.NavigateToZenrovioOnlineCommand(UIActionCategory.View_HELP_Menu)),
                CreateMenuItem(MenuItemId.Help_AudiologyOnDemand, "AudiologyOnDemand", new Commands.Menu.NavigateToAudiologyOnDemandCommand(UIActionCategory.View_HELP_Menu)),
                CreateMenuItem(MenuItemId.Help_EndUserLicenseAgreement, "EndUserLicenseAgreement", new Commands.Menu.OpenEULACommand(UIActionCategory.View_HELP_Menu)),
                CreateMenuItem(MenuItemId.Help_DSLv5_About, "AboutDSLv5", new Commands.Menu.OpenAboutDSLv5Command(UIActionCategory.View_HELP_Menu)),
                new Separator(),
                CreateMenuItem(MenuItemId.Help_CablesAndConnectors, "CablesAndConnectors", new Commands.Menu.NavigateToCablesAndConnectorsCommand(UIActionCategory.View_HELP_Menu)),
                CreateMenuItem(MenuItemId.Help_SmartphoneCompatibility, "Smartphone Compatibility", new Commands.Menu.NavigateToSmartphoneCompatibilityCommand(UIActionCategory.View_HELP_Menu)),
                new Separator(),
                checkForUpdatesMenuItem = CreateMenuItem(MenuItemId.Help_CheckForUpdates, "UpdaterCheckForUpdates", new Commands.Menu.CheckForUpdatesCommand(UIActionCategory.View_HELP_Menu)),
                CreateLinkedVisibilitySeparator(checkForUpdatesMenuItem),
                CreateMenuItem(MenuItemId.Help_About, "About", new Commands.Menu.OpenAboutCommand(UIActionCategory.View_HELP_Menu))
            }
        );
    }
    #endregion

    #region Menu and menu item creation and linking

    /// <summary>
    /// Creates a menu setting its header and tag
    /// </summary>
    private MenuItem CreateMenu(UIActionCategory menuActionCategory, string automationId, string caption, Control[] items)
    {
        // The header is converted once from a fixed caption rather than bound, because a submenu
        // has no command to bind to; the Tag holds the category that GetMenu compares against.
        MenuItem menu = new()
        {
            Header = _accelleratorConverter.Convert(caption, null, null, null),
            Tag = menuActionCategory
        };
        // The automation id lets UI automation tools find this submenu by a stable name
        // independent of the translated caption.
        menu.SetValue(AutomationProperties.AutomationIdProperty, automationId);

        // Items are added in array order, and Separator instances pass through unchanged because
        // the array is typed as Control.
        foreach (Control menuItem in items)
        {
            menu.Items.Add(menuItem);
        }

        return menu;
    }

    /// <summary>
    /// Creates a menu item
    /// </summary>
    private MenuItem CreateMenuItem(MenuItemId? menuItemId, string automationId, Zenrovio.Shared.Framework.MVVM.IButtonCommand menuCommand, bool? showTooltipOnDisabled = null)
    {
        // The Tag is the nullable MenuItemId; when it is null, GetCommand's type check fails, so
        // such entries are never returned by it, and no click tracking is attached.
        MenuItem menuItem = new()
        {
            Tag = menuItemId,
            DataContext = menuCommand
        };

        // Create data binding from MenuItem to menu button command
        menuItem.SetBinding(MenuItem.CommandProperty, new Binding());
        // A Binding with no path binds Command to the DataContext itself, i.e. the command object;
        // here IsAvailable true maps to Visible and false to Collapsed through
        // BooleanToVisibilityConverter, so unavailable commands take up no space.
        menuItem.SetBinding(MenuItem.VisibilityProperty, new Binding(nameof(Zenrovio.Shared.Framework.MVVM.IButtonCommand.IsAvailable)) { Converter = _visibilityConverter });

        // Use converter to insert underbar for alt + key command to work
        menuItem.SetBinding(MenuItem.HeaderProperty, new Binding(nameof(Zenrovio.Shared.Framework.MVVM.IButtonCommand.Caption)) { Converter = _accelleratorConverter });

        // Create data binding from MenuItem to menu button Tooltip
        menuItem.SetBinding(MenuItem.ToolTipProperty, nameof(Zenrovio.Shared.Framework.MVVM.IButtonCommand.ToolTip));

        // Automation ids are fixed strings, so they stay the same whatever language the bound
        // caption is shown in.
        menuItem.SetValue(AutomationProperties.AutomationIdProperty, automationId);

        // Setting the ShowOnDisabled property to true will cause the tooltip to show even if the menu item is disabled
        if (menuCommand is Commands.NavigateToWebCommandBase)
        {
            // Only commands deriving from NavigateToWebCommandBase get this, so their tooltip
            // still shows when the entry is disabled.
            menuItem.SetValue(ToolTipService.ShowOnDisabledProperty, true);
        }

        // Checkable commands get a check mark whose state follows the command's IsChecked; the
        // binding is OneWay, so clicking the item does not write the check state back to the
        // command.
        if (menuCommand is Zenrovio.Shared.Framework.MVVM.ICheckableButtonCommand)
        {
            menuItem.SetValue(MenuItem.IsCheckableProperty, true);

            menuItem.SetBinding(MenuItem.IsCheckedProperty, new Binding(nameof(Zenrovio.Shared.Framework.MVVM.ICheckableButtonCommand.IsChecked)) { Mode = BindingMode.OneWay });
        }

        // Entries built with a null id, such as the Noah registration entries, skip tracking
        // entirely.
        if (menuItemId.HasValue)
        {
            // The lambda captures the parameter, and Value.ToString() reports the enum member
            // name, for example "File_Save", each time the item is clicked.
            menuItem.Click += (s, e) => DataTracking.TrackData.MenuItemClicked(menuItemId.Value.ToString());
        }

        return menuItem;
    }

    /// <summary>
    /// Creates a separator and sets its data context to the menu item and then ties the
    /// visibility of the item to the visibility of the menu item.
    /// </summary>
    private Separator CreateLinkedVisibilitySeparator(MenuItem menuItem)
    {
        // The separator's DataContext is the menu item itself, not a command, so the binding path
        // below is resolved against that MenuItem.
        Separator s = new() { DataContext = menuItem };
        // Binds the separator's Visibility to the menu item's Visibility, which in turn follows
        // the command's IsAvailable through the binding set in CreateMenuItem.
        s.SetBinding(Separator.VisibilityProperty, nameof(System.Windows.UIElement.Visibility));
        return s;
    }

    #endregion

    #region Private helper methods


    /// <summary>
    /// Gets the menu from the top level menu that matches the menu category specified.
    /// </summary>
    private MenuItem GetMenu(UIActionCategory menuCategory)
    {
        // Only direct children of the top-level menu are checked, so nested submenus that happen
        // to carry the same category tag, such as the Noah ones, are never returned.
        foreach (object o in TopLevelMenu.Items)
        {
            MenuItem m = o as MenuItem;
            // The first submenu whose Tag equals the category wins; if none matches, the loop ends
            // and null is returned.
            if (m != null && (UIActionCategory)m.Tag == menuCategory)
            {
                return m;
            }
        }
        return null;
    }
    #endregion

    #region Menu item commands
    /// <summary>
    /// Gets the command that is currently associated with the specified menu item ID. Returns null if no matching command can be found. 
    /// </summary>
    /// <param name="itemId">The ID to find</param>
    /// <returns>The command that is currently associated with itemID or null</returns>
    public Zenrovio.Shared.Framework.MVVM.IButtonCommand GetCommand(MenuItemId itemId)
    {
        // Searches two levels only: each top-level submenu and its direct MenuItem children;
        // separators fail the "as MenuItem" test and are skipped.
        foreach (object o in TopLevelMenu.Items)
        {
            MenuItem menu = o as MenuItem;
            if (menu != null)
            {
                // Entries inside deeper submenus, such as the Noah register and unregister lists,
                // are not visited.
                foreach (object childItem in menu.Items)
                {
                    MenuItem menuItem = childItem as MenuItem;
                    if (menuItem != null)
                    {
                        MenuItemId id;
                        object tag = menuItem.Tag;
                        // The type check skips entries whose Tag is null or not a MenuItemId.
                        if (tag is MenuItemId)
                        {
                            id = (MenuItemId)tag;
                            if (id == itemId)
                            {
                                // Reads the item's bound Command property rather than its
                                // DataContext; the cast yields null if that command does not
                                // implement IButtonCommand.
                                return menuItem.Command as Zenrovio.Shared.Framework.MVVM.IButtonCommand;
                            }
                        }
                    }
                }
            }
        }
        // Reached when no visited entry carries the requested id, for example before
        // InitializeTopLevelMenu has run or for ids only present in deeper submenus.
        return null;
    }
    #endregion

    #region Noah registration menu items

    /// <summary>
    /// Modify the Tools menu to add menu items to run the Noah Button registration and
    /// Noah Button unregistration commands.
    /// </summary>
    public void CreateNoahRegistrationMenuItems()
    {
        // Two parallel lists build the contents of the register and unregister submenus, each
        // starting with an entry that has no manufacturer info.
        List<Control> registerControls = new();
        List<Control> unregisterControls = new();
        // The null manufacturer-info argument marks the "_ALL" entry, and the final boolean is
        // false for register entries and true for unregister entries; the MenuItemId is null, so
        // no click tracking is attached.
        registerControls.Add(CreateMenuItem(null, "MenuItem_Tools_RegisterNoahButton_ALL", new Commands.Menu.NoahRegistrationCommand(ProFit.Framework.Components.UIActionCategory.View_TOOLS_Menu, null, false)));
        unregisterControls.Add(CreateMenuItem(null, "MenuItem_Tools_UnregisterNoahButton_ALL", new Commands.Menu.NoahRegistrationCommand(ProFit.Framework.Components.UIActionCategory.View_TOOLS_Menu, null, true)));
        // One register and one unregister entry are added per manufacturer in the Noah_Bixmed
        // category; if none match, each submenu holds only its "_ALL" entry.
        foreach (ProFit.OfficeSystem.Interfaces.IManufacturerInfo manufacturerInfo 
            in ProFit.OfficeSystem.ManufacturerInfos.Instance.Where(m => m.Noah4ModuleCategory == OfficeSystem.Noah4ModuleCategory.Noah_Bixmed))
        {
            // The automation id is suffixed with the manufacturer's ToString() value, so each
            // entry's id differs per manufacturer.
            registerControls.Add(CreateMenuItem(null, "MenuItem_Tools_RegisterNoahButton_" + manufacturerInfo.Manufacturer.ToString(), 
                new Commands.Menu.NoahRegistrationCommand(ProFit.Framework.Components.UIActionCategory.View_TOOLS_Menu, manufacturerInfo, false)));
            unregisterControls.Add(CreateMenuItem(null, "MenuItem_Tools_UnregisterNoahButton_" + manufacturerInfo.Manufacturer.ToString(), 
                new Commands.Menu.NoahRegistrationCommand(ProFit.Framework.Components.UIActionCategory.View_TOOLS_Menu, manufacturerInfo, true)));
        }

        // Add menu items to the Tools main menu to run the register and unregister commands.
        MenuItem miRegisterNoah = CreateMenu(UIActionCategory.View_TOOLS_Menu, "MenuItem_Tools_RegisterNoahButton", "Register Noah Button", registerControls.ToArray());
        // Both submenus are tagged View_TOOLS_Menu like the Tools menu itself, but GetMenu only
        // scans top-level items, so they cannot be returned in its place.
        MenuItem miUnregisterNoah = CreateMenu(UIActionCategory.View_TOOLS_Menu, "MenuItem_Tools_UnregisterNoahButton", "Unregister Noah Button", unregisterControls.ToArray());
        // Depends on InitializeTopLevelMenu having already added the Tools submenu to
        // TopLevelMenu.
        MenuItem vm = GetMenu(UIActionCategory.View_TOOLS_Menu);
        // Separator first, then the two new submenus, so they appear at the end of Tools, after
        // its last existing entry; calling this method again would append another separator and
        // pair.
        vm.Items.Add(new Separator());
        vm.Items.Add(miRegisterNoah);
        vm.Items.Add(miUnregisterNoah);
    }
    #endregion

    #endregion

    #region private fields

    /// <summary>
    /// Converter to set the appropriate accelerator
    /// </summary>
    private readonly Zenrovio.Shared.Controls.WPF.MenuItemAccelleratorConverter _accelleratorConverter = new();

    /// <summary>
    /// Converter to set the visibility
    /// </summary>
    private readonly System.Windows.Controls.BooleanToVisibilityConverter _visibilityConverter = new();

    #endregion
}
