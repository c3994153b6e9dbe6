/*
 * Adds what a button binds to on top of a blockable command: a caption, availability, a tooltip
 * and property-change notification. Subclasses raise "IsAvailable" through OnPropertyChanged when
 * availability may have changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Commands
{
    /// <summary>
    /// An abstract class that exposes button-specific commands needed for binding to ButtonBase-derived controls.
    /// </summary>
    public abstract class ButtonCommandBase : BlockableCommandBase, Zenrovio.Shared.Framework.MVVM.IButtonCommand
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument, CallerMemberName supplies the calling member's name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract string Caption { get; }

        public ButtonCommandBase(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        /// <summary>
        /// By default a command is always available and has no tooltip.
        /// </summary>
        public virtual bool IsAvailable => true;

        public virtual string ToolTip { get { return null; } }

    }
}
