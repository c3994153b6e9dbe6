/*
 * Registers or unregisters manufacturer entries through Noah4Root, either for one given
 * manufacturer or for all of them. The constructor fixes the mode: a non-null manufacturerInfo
 * selects that single entry, null selects the entries of ManufacturerInfos.Instance, and
 * unregister chooses the direction. Any exception is caught and shown as a warning with its
 * message and stack trace.
 */
using ProFit.Controls.CustomMessageCore;
using Shared.Framework.MVVM;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interfaces;
using ProFit.OfficeSystem.Noah4;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Globalization;

namespace ProFit.Application.Main.Commands.Menu
{
    internal class NoahRegistrationCommand : ButtonCommandBase
    {
        private bool _unregister;
        private IManufacturerInfo _manufacturerInfo;

        public NoahRegistrationCommand(Framework.Components.UIActionCategory uiActionCategory, IManufacturerInfo manufacturerInfo = null, bool unregister = false)
            : base(uiActionCategory)
        {
            _unregister = unregister;
            _manufacturerInfo = manufacturerInfo;
        }

        /// <summary>
        /// With no manufacturer the caption is ALL, and otherwise it is the text of the
        /// Manufacturer value. The same caption also appears in the error title.
        /// </summary>
        public override string Caption => _manufacturerInfo?.Manufacturer.ToString() ?? "ALL";

        public override void Execute(object parameter)
        {
            try
            {
                if (_manufacturerInfo != null)
                {
                    if (_unregister)
                    {
                        Noah4Root.Instance.Unregister(_manufacturerInfo);
                    }
                    else
                    {
                        // A single registration passes false as the second argument, while the
                        // all-manufacturers loop passes true.
                        Noah4Root.Instance.RegisterWithNoah(_manufacturerInfo, false);
                    }
                }
                else
                {
                    foreach (IManufacturerInfo info in ManufacturerInfos.Instance)
                    {
                        // In the all-manufacturers case only entries whose Noah4ModuleCategory is
                        // None are processed, in either direction, and the rest are skipped.
                        if (info.Noah4ModuleCategory == Noah4ModuleCategory.None)
                        {
                            if (_unregister)
                            {
                                Noah4Root.Instance.Unregister(info);
                            }
                            else
                            {
                                Noah4Root.Instance.RegisterWithNoah(info, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop at the failing entry, so the entries before it stay
                // processed. The title reads, for example, Register ALL or Unregister followed by
                // the caption.
                _ = SimpleCustomWpfMessageBox.Show(string.Format(CultureInfo.CurrentCulture, "Message: {0}\nStack Trace: {1}", ex.Message, ex.StackTrace),
                    (_unregister ? "Unregister " : "Register ") + Caption, MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);
            }
        }
    }
}
