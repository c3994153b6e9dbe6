/*
 * Supplies message UI by building a WPF custom message box and wrapping it in an adapter that
 * implements IMessageUI. The requested icon is mapped to the custom box's icon set first, so an
 * unsupported icon fails before any box is created. The adapter passes show, close, force close
 * and text updates straight to the wrapped box.
 */
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications;
using Shared.Framework.MVVM;
using System;

namespace ProFit.Application.Main
{
    public class SimpleCustomMessageProvider : IMessageUIProvider
    {
        #region IMessageUIProvider Members

        public IMessageUI GetUIObject(string text, string caption = "", MessageBoxButtons buttons = MessageBoxButtons.OK,
            MessageIcon icon = MessageIcon.Warning)
        {
            // When callers omit them, the defaults apply: an empty caption, an OK button and a
            // warning icon. For example, GetUIObject("Saved") maps Warning to
            // CustomMessageBoxIcon.Warning.
            CustomMessageBoxIcon messageIcon = ToCustomMessageBoxIcon( icon );
            return new CustomMessageBoxAdapter( new SimpleCustomWpfMessageBox( text, caption, buttons, messageIcon ) );
        }

        #endregion

        private static CustomMessageBoxIcon ToCustomMessageBoxIcon( MessageIcon icon )
        {
            switch (icon)
            {
                case MessageIcon.Error:
                    // Error is the only value whose name changes: it becomes Critical.
                    return CustomMessageBoxIcon.Critical;
                case MessageIcon.None:
                    return CustomMessageBoxIcon.None;
                case MessageIcon.Information:
                    return CustomMessageBoxIcon.Information;
                case MessageIcon.Warning:
                    return CustomMessageBoxIcon.Warning;
                default:
                    // Any MessageIcon value outside the four cases handled here throws instead of
                    // falling back to a default icon.
                    throw new ArgumentException( "Unable to convert to CustomMessageBoxIcon: " + icon.ToString() );
            }
        }

        /// <summary>
        /// Adapt a SimpleCustomWpfMessageBox to the DORMEREX IMessageUI interface.
        /// </summary>
        class CustomMessageBoxAdapter : IMessageUI
        {
            private readonly SimpleCustomWpfMessageBox _messageBox;

            public CustomMessageBoxAdapter( SimpleCustomWpfMessageBox messageBox )
            {
                // Rejecting null here ensures that every forwarding member below has a box to
                // delegate to.
                if( messageBox == null )
                    throw new ArgumentNullException( "messageBox" );

                _messageBox = messageBox;
            }

            public string Show()
            {
                // The box's string result is returned to the caller unchanged.
                return _messageBox.Show();
            }

            public void Close()
            {
                _messageBox.Close();
            }

            public void ForceClose()
            {
                _messageBox.ForceClose();
            }

            public string Text
            {
                set { _messageBox.Text = value; }
            }
        }
    }
}
